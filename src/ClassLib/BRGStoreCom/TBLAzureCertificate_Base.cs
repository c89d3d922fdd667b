/*
 * Maps one row of table A01T onto fields and builds the INSERT, UPDATE and DELETE text that the
 * DBTableBase callbacks run. The row holds an ID, two binary blobs, an owner ID, an information
 * string, creation and update times and an update count. The update count gives optimistic
 * locking: each UPDATE or DELETE matches only the row that still carries the count this object
 * last saw. When a statement fails or changes other than one row, the base class calls
 * RecoverMethod to undo the in-memory count and time changes. Rows arrive through a reader, a
 * Refresh lookup or a Base64Extension string, and each of these paths ends in the SetValue hook.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace lorrevia.com.Bridge.Common {
	/// <summary>
	/// TBLAzureCertificate_Base の概要の説明です。
	/// </summary>
	public class TBLAzureCertificate_Base
		:	DB.DBTableSQL
		{
		/// <summary>
		/// 復旧用更新数値情報
		/// </summary>
		private int m_RecoverUpCount;
		/// <summary>
		/// 復旧用作成日付情報
		/// </summary>
		private UTCDateTime m_RecoverCreateDate;
		/// <summary>
		/// 復旧用更新日付情報
		/// </summary>
		private UTCDateTime m_RecoverUpDateDate;
		/// <summary>
		/// Primary key column A01000. ClearRecord sets it from GUID.GetGUID, and it never appears
		/// in an UPDATE's SET list.
		/// </summary>
		private string m_AzureCertificateID;
		private byte[] m_AzureCertificateData;
		private byte[] m_AzurePfxData;
		private string m_OwnerID;
		private string m_Information;
		/// <summary>
		/// Creation time is stamped by InsertSQL; otherwise it is only carried over from the loaded
		/// row.
		/// </summary>
		private UTCDateTime m_CreateTime;
		private UTCDateTime m_UpdateTime;
		/// <summary>
		/// Optimistic-lock counter in column A01903. It starts at 0 and is raised by UpdateSQL and
		/// DeleteSQL, and the WHERE clause matches its value from before the raise.
		/// </summary>
		private int m_UpdateCount;
		/// <summary>
		/// TBLAzureCertificate_Base の新しいインスタンスを初期化します
		/// </summary>
		public TBLAzureCertificate_Base() {
			// SetInterface must come before Clear, because Clear calls the registered clear
			// callback and would otherwise find none.
			SetInterface(new DB.DBTableBase.DBCallBackDelegate(InsertSQL),
						 new DB.DBTableBase.DBCallBackDelegate(UpdateSQL),
						 new DB.DBTableBase.DBCallBackDelegate(DeleteSQL),
						 new DB.DBTableBase.ClearCallBackDelegate(ClearRecord),
						 new DB.DBTableBase.RecoverCallBackDelegate(RecoverMethod));
			Clear();
		}
		/// <summary>
		/// TBLAzureCertificate_Base の新しいインスタンスを初期化します
		/// </summary>
		public TBLAzureCertificate_Base(DB.DBReaderBase inReader)
			: base(inReader) {
			SetInterface(new DB.DBTableBase.DBCallBackDelegate(InsertSQL),
						 new DB.DBTableBase.DBCallBackDelegate(UpdateSQL),
						 new DB.DBTableBase.DBCallBackDelegate(DeleteSQL),
						 new DB.DBTableBase.ClearCallBackDelegate(ClearRecord),
						 new DB.DBTableBase.RecoverCallBackDelegate(RecoverMethod));
			Clear();
			// Clear runs first so that ClearValue's defaults exist before the reader's current row
			// replaces every mapped column.
			SetRecord(inReader);
		}
		/// <summary>
		/// クリア処理
		/// </summary>
		protected virtual void ClearRecord() {
			// Each cleared record gets a new key from GUID.GetGUID, so a fresh object can be
			// inserted without setting an ID. The empty arrays and strings keep the SQL builders
			// from meeting null.
			m_AzureCertificateID = GUID.GetGUID();
			m_AzureCertificateData = new byte[0];
			m_AzurePfxData = new byte[0];
			m_OwnerID = string.Empty;
			m_Information = string.Empty;
			// InitialDateTime marks times that have not been stamped yet; InsertSQL replaces both
			// of them.
			m_CreateTime = UTCDateTime.InitialDateTime;
			m_UpdateTime = UTCDateTime.InitialDateTime;
			m_UpdateCount = 0;
			ClearValue();
		}
		/// <summary>
		/// Insert処理とSQLの作成
		/// </summary>
		protected virtual string InsertSQL() {
			// GetValue lets a subclass copy its own members into these fields before the SQL text
			// is built from them.
			GetValue();
			// Takes a snapshot of the count and times before they change, so RecoverMethod can
			// restore them if the insert fails or does not add exactly one row.
			m_RecoverUpCount = m_UpdateCount;
			m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
			m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
			// Creation and update times are set to the same instant. The update count is written
			// unchanged, which is 0 for a cleared record.
			m_CreateTime = UTCDateTime.NowDateTime;
			m_UpdateTime = new UTCDateTime(m_CreateTime.DateTime);
			return "INSERT INTO " +
				   "A01T " +
				   "(" +
				   "A01000" +
				   ",A01101" +
				   ",A01102" +
				   ",A01201" +
				   ",A01301" +
				   ",A01901" +
				   ",A01902" +
				   ",A01903" +
				   ") VALUES (" +
				   SetDBString(m_AzureCertificateID) + "," +
				   SetDBBinary(m_AzureCertificateData) + "," +
				   SetDBBinary(m_AzurePfxData) + "," +
				   SetDBString(m_OwnerID) + "," +
				   SetDBString(m_Information) + "," +
				   SetDBUTCDateTime(m_CreateTime) + "," +
				   SetDBUTCDateTime(m_UpdateTime) + "," +
				   SetDBInt(m_UpdateCount) +
				   ")";
		}
		/// <summary>
		/// Update処理とSQLの作成
		/// </summary>
		protected virtual string UpdateSQL() {
			GetValue();
			m_RecoverUpCount = m_UpdateCount;
			m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
			m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
			// The count is raised in memory and written, while the WHERE clause keeps the old
			// value. Example: loaded with 3, the SQL sets A01903=4 where A01903=3. If another
			// writer has already moved the row to 4, no row matches and the base class restores 3.
			m_UpdateCount++;
			m_UpdateTime = UTCDateTime.NowDateTime;
			return "UPDATE " +
				   "A01T " +
				   "SET " +
				   "A01101" + "=" + SetDBBinary(m_AzureCertificateData) + "," +
				   "A01102" + "=" + SetDBBinary(m_AzurePfxData) + "," +
				   "A01201" + "=" + SetDBString(m_OwnerID) + "," +
				   "A01301" + "=" + SetDBString(m_Information) + "," +
				   "A01901" + "=" + SetDBUTCDateTime(m_CreateTime) + "," +
				   "A01902" + "=" + SetDBUTCDateTime(m_UpdateTime) + "," +
				   "A01903" + "=" + SetDBInt(m_UpdateCount) + " " +
				   "WHERE " +
				   "A01000" + " = " + SetDBString(m_AzureCertificateID) + " AND " +
				   "A01903" + " = " + SetDBInt(m_RecoverUpCount);
		}
		/// <summary>
		/// Delete処理とSQLの作成
		/// </summary>
		protected virtual string DeleteSQL() {
			GetValue();
			m_RecoverUpCount = m_UpdateCount;
			m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
			m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
			// The in-memory count is raised, but the WHERE clause matches the count as loaded. A
			// row changed by another writer is therefore not deleted, and RecoverMethod restores
			// the count.
			m_UpdateCount++;
			return "DELETE FROM " +
				   "A01T " +
				   " WHERE " +
				   "A01000" + " = " + SetDBString(m_AzureCertificateID) + " AND " +
				   "A01903" + " = " + SetDBInt(m_RecoverUpCount);
		}
		/// <summary>
		/// Reader情報をクラスへセットする
		/// </summary>
		protected virtual void SetRecord(DB.DBReaderBase inReader) {
			// Column names must match those written by InsertSQL and UpdateSQL. The reader returns
			// NULL columns as empty strings, empty arrays or 0.
			m_AzureCertificateID = inReader.GetDBString("A01000");
			m_AzureCertificateData = inReader.GetDBBinary("A01101");
			m_AzurePfxData = inReader.GetDBBinary("A01102");
			m_OwnerID = inReader.GetDBString("A01201");
			m_Information = inReader.GetDBString("A01301");
			m_CreateTime = inReader.GetDBUTCDateTime("A01901");
			m_UpdateTime = inReader.GetDBUTCDateTime("A01902");
			m_UpdateCount = inReader.GetDBInt("A01903");
			SetValue();
		}
		/// <summary>
		/// クラスの値をクラスのメンバーへセットする
		/// </summary>
		protected virtual void SetValue() {
		}
		/// <summary>
		/// クラスのメンバーの値の自身の値へセットする
		/// </summary>
		protected virtual void GetValue() {
		}
		/// <summary>
		/// クリアアップ用
		/// </summary>
		protected virtual void ClearValue() {
		}
		/// <summary>
		/// 復旧処理用
		/// </summary>
		protected virtual void RecoverMethod() {
			// Undo step for the SQL builders: it puts back the count and times they saved and
			// leaves the other fields as the caller set them.
			m_UpdateCount = m_RecoverUpCount;
			m_UpdateTime = new UTCDateTime(m_RecoverUpDateDate.DateTime);
			m_CreateTime = new UTCDateTime(m_RecoverCreateDate.DateTime);
		}
		/// <summary>
		/// 再取得
		/// </summary>
		/// <param name="inConnection">DBConnection</param>
		public virtual void Refresh(DB.DBConnectionBase inConnection) {
			// Reloads the row by ID through TBLAzureCertificate and throws UserException when no
			// row is found. Unsaved changes to any mapped field are overwritten.
			TBLAzureCertificate tBLAzureCertificate = TBLAzureCertificate.GetTBLAzureCertificate(
																			m_AzureCertificateID,
																			inConnection);
			if (tBLAzureCertificate == null) {
				throw new UserException("Refresh Error -- Data Not Found");
			}
			SetRefresh(tBLAzureCertificate);
		}
		/// <summary>
		/// ロックを行ない再取得
		/// </summary>
		/// <param name="inConnection">DBConnection</param>
		public virtual void RefreshWithLock(DB.DBConnectionBase inConnection) {
			// Works the same as Refresh, but the lookup goes through
			// GetTBLAzureCertificateWithLock.
			TBLAzureCertificate tBLAzureCertificate = TBLAzureCertificate.GetTBLAzureCertificateWithLock(
																			m_AzureCertificateID,
																			inConnection);
			if (tBLAzureCertificate == null) {
				throw new UserException("Refresh Error -- Data Not Found");
			}
			SetRefresh(tBLAzureCertificate);
		}
		/// <summary>
		/// 再取得をチェックを行ない再取得
		/// </summary>
		/// <param name="inConnection">DBConnection</param>
		/// <returns>正常時 true</returns>
		public virtual bool RefreshWithCheck(DB.DBConnectionBase inConnection) {
			// Returns false and changes nothing when the row is gone or its update count differs
			// from the one held here, meaning the row was written after this object read it.
			TBLAzureCertificate tBLAzureCertificate = TBLAzureCertificate.GetTBLAzureCertificate(
																				m_AzureCertificateID,
																				inConnection);
			if (tBLAzureCertificate == null) {
				return false;
			}
			if (m_UpdateCount != tBLAzureCertificate.UpdateCount) {
				return false;
			}
			SetRefresh(tBLAzureCertificate);
			return true;
		}
		/// <summary>
		/// ロックを行ない再取得をチェックを行ない再取得
		/// </summary>
		/// <param name="inConnection">DBConnection</param>
		/// <returns>正常時 true</returns>
		public virtual bool RefreshWithLockCheck(DB.DBConnectionBase inConnection) {
			// Makes the same check as RefreshWithCheck, but the lookup goes through
			// GetTBLAzureCertificateWithLock.
			TBLAzureCertificate tBLAzureCertificate = TBLAzureCertificate.GetTBLAzureCertificateWithLock(
																				m_AzureCertificateID,
																				inConnection);
			if (tBLAzureCertificate == null) {
				return false;
			}
			if (m_UpdateCount != tBLAzureCertificate.UpdateCount) {
				return false;
			}
			SetRefresh(tBLAzureCertificate);
			return true;
		}
		/// <summary>
		/// TBLAzureCertificate情報をクラスへセットする
		/// </summary>
		private void SetRefresh(TBLAzureCertificate inTBLAzureCertificate) {
			m_AzureCertificateID = inTBLAzureCertificate.AzureCertificateID;
			m_AzureCertificateData = inTBLAzureCertificate.AzureCertificateData;
			m_AzurePfxData = inTBLAzureCertificate.AzurePfxData;
			m_OwnerID = inTBLAzureCertificate.OwnerID;
			m_Information = inTBLAzureCertificate.Information;
			m_CreateTime = inTBLAzureCertificate.CreateTime;
			m_UpdateTime = inTBLAzureCertificate.UpdateTime;
			m_UpdateCount = inTBLAzureCertificate.UpdateCount;
			SetValue();
		}
		/// <summary>
		/// TBLAzureCertificate_Base の新しいインスタンスを初期化します
		/// </summary>
		public TBLAzureCertificate_Base(string inEncodedObject) {
			SetInterface(new DB.DBTableBase.DBCallBackDelegate(InsertSQL),
						 new DB.DBTableBase.DBCallBackDelegate(UpdateSQL),
						 new DB.DBTableBase.DBCallBackDelegate(DeleteSQL),
						 new DB.DBTableBase.ClearCallBackDelegate(ClearRecord),
						 new DB.DBTableBase.RecoverCallBackDelegate(RecoverMethod));
			Clear();
			// Clear runs first, then the encoded string sets all eight fields.
			SetRecord(inEncodedObject);
		}
		/// <summary>
		/// StringクラスのBase64Extensionに格納された値をクラスのメンバにセットする。
		/// 本プロパティはクリッピングボード等の取引で使用する。
		/// </summary>
		public virtual string EncodedObject {
			// The getter encodes the fields. The setter decodes and overwrites them without
			// running Clear, so the string must carry all eight items.
			get {
				return GetRecord();
			}
			set {
				SetRecord(value);
			}
		}
		/// <summary>
		/// クラスのメンバに格納された値をStringクラスのBase64Extensionへセットし、
		/// 取得する。
		/// 本メソッドはクリッピングボード等の取引で使用する。
		/// </summary>
		/// <returns>取得した値</returns>
		private string GetRecord() {
			GetValue();
			// The item order is the format: 0 ID, 1 and 2 binary data as hex, 3 owner, 4
			// information, 5 and 6 times as SaveDateTimeWithMillisec strings, 7 count in decimal.
			// SetRecord reads the same positions.
			BSTRX bstrx = new BSTRX(8);
			bstrx[0] = m_AzureCertificateID;
			bstrx[1] = ConvertMethod.Byte2HexString(m_AzureCertificateData);
			bstrx[2] = ConvertMethod.Byte2HexString(m_AzurePfxData);
			bstrx[3] = m_OwnerID;
			bstrx[4] = m_Information;
			bstrx[5] = m_CreateTime.SaveDateTimeWithMillisec;
			bstrx[6] = m_UpdateTime.SaveDateTimeWithMillisec;
			bstrx[7] = m_UpdateCount.ToString();
			return bstrx.Base64Extension;
		}
		/// <summary>
		/// StringクラスのBase64Extensionに格納された値をクラスのメンバにセットする。
		/// </summary>
		private void SetRecord(string inBase64) {
			// A missing item throws from the BSTRX indexer, and a non-numeric count throws from
			// Int32.Parse.
			BSTRX bstrx = new BSTRX(inBase64, BSTRX.StringStyle.Base64Extension);
			m_AzureCertificateID = bstrx[0];
			m_AzureCertificateData = ConvertMethod.HexString2Byte(bstrx[1]);
			m_AzurePfxData = ConvertMethod.HexString2Byte(bstrx[2]);
			m_OwnerID = bstrx[3];
			m_Information = bstrx[4];
			m_CreateTime = new UTCDateTime(bstrx[5]);
			m_UpdateTime = new UTCDateTime(bstrx[6]);
			m_UpdateCount = Int32.Parse(bstrx[7]);
			SetValue();
		}
		/// <summary>
		/// AzureCertificateID の取得
		/// </summary>
		public virtual string AzureCertificateID {
			// Read-only, because the ID changes only through Clear, loading or decoding.
			get { return m_AzureCertificateID; }
		}
		/// <summary>
		/// AzureCertificateData の取得と設定
		/// </summary>
		protected virtual byte[] AzureCertificateData {
			get { return m_AzureCertificateData; }
			set { m_AzureCertificateData = value; }
		}
		/// <summary>
		/// AzurePfxData の取得と設定
		/// </summary>
		public virtual byte[] AzurePfxData {
			get { return m_AzurePfxData; }
			set { m_AzurePfxData = value; }
		}
		/// <summary>
		/// OwnerID の取得と設定
		/// </summary>
		public virtual string OwnerID {
			get { return m_OwnerID; }
			set { m_OwnerID = value; }
		}
		/// <summary>
		/// Information の取得と設定
		/// </summary>
		protected virtual string Information {
			get { return m_Information; }
			set { m_Information = value; }
		}
		/// <summary>
		/// CreateTime の取得
		/// </summary>
		public virtual UTCDateTime CreateTime {
			// Times and count are read-only because only the SQL builders, RecoverMethod and the
			// loaders change them.
			get { return m_CreateTime; }
		}
		/// <summary>
		/// UpdateTime の取得
		/// </summary>
		public virtual UTCDateTime UpdateTime {
			get { return m_UpdateTime; }
		}
		/// <summary>
		/// UpdateCount の取得
		/// </summary>
		public virtual int UpdateCount {
			get { return m_UpdateCount; }
		}
	}
}
