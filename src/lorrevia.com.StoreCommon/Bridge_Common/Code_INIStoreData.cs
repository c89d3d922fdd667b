/*
 * Validates INI text before it is stored: it walks the lines once and stops at the first bad one,
 * returning its code and reporting the line's 1-based number and trimmed text through outErrMsg;
 * when every line passes it returns OK with an empty message.
 */
namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// INIストアに登録するINIデータの検査を行います。
    /// </summary>
    public static class Code_INIStoreData
    {
        /// <summary>
        /// 検査結果
        /// </summary>
        public enum CheckResultCode
        {
            /// <summary>正常</summary>
            OK,
            /// <summary>セクション名の行が「[名前]」でない</summary>
            InvalidSection,
            /// <summary>コメント、セクション、「キー=値」のどれでもない行がある</summary>
            InvalidLine
        }

        /// <summary>
        /// INIデータを検査します。空白でない各行はコメント(;か#で始まる)、[セクション]、キー=値のどれかであること。
        /// </summary>
        /// <param name="inINIData">INIデータ</param>
        /// <param name="outErrMsg">エラーの行の説明(正常な場合は空文字列)</param>
        public static CheckResultCode Check(string inINIData, out string outErrMsg)
        {
            string[] tLines = inINIData.Replace("\r\n", "\n").Split('\n');
            for (int tIndex = 0; tIndex < tLines.Length; tIndex++)
            {
                string tLine = tLines[tIndex].Trim();
                if (tLine.Length == 0 || tLine.StartsWith(";") || tLine.StartsWith("#"))
                {
                    continue;
                }
                if (tLine.StartsWith("["))
                {
                    // A header must start with '[' and end with ']', with at least one character
                    // between them. "[]" has length 2 and fails, "[a]" passes, and the name itself
                    // is not checked further.
                    if (!tLine.EndsWith("]") || tLine.Length < 3)
                    {
                        outErrMsg = "line " + (tIndex + 1).ToString() + ": " + tLine;
                        return CheckResultCode.InvalidSection;
                    }
                    continue;
                }
                // IndexOf <= 0 rejects a line with no '=' (-1) and one with an empty key such as
                // "=x" (0). The value after '=' may be empty.
                if (tLine.IndexOf('=') <= 0)
                {
                    outErrMsg = "line " + (tIndex + 1).ToString() + ": " + tLine;
                    return CheckResultCode.InvalidLine;
                }
            }
            outErrMsg = string.Empty;
            return CheckResultCode.OK;
        }
    }
}
