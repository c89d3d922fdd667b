namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// テキストの文字コード
    /// </summary>
    public enum TextEncode
    {
        /// <summary>Shift_JIS(コードページ932)</summary>
        Shift_JIS
    }
}
