namespace lorrevia.com.Bridge.Common {
	/// <summary>
	/// 登録前処理デリゲート
	/// </summary>
	/// <param name="sender">このメモストアのオブジェクト</param>
	/// <param name="e">イベント構造体</param>
	public delegate void MemoStoreBeforeSaveEventHandler(object sender, MemoStoreBeforeSaveEventArgs e);

	/// <summary>
	/// 識別子を列挙します
	/// </summary>
	public enum UseTypeCode {

		#region 100 - 200「メモストア」

		/// <summary>100 - 「DIR用メモ」</summary>
		DIRMemoStore = 100,

		/// <summary>200 - 「LBB用メモ」</summary>
		LBBJobStore = 200,

		#endregion

	}
}
