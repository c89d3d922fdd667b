/*
 * Holds a list of strings joined by commas, with no quoting or escaping: splitting and joining are
 * the whole format.
 */
namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// カンマ区切りの文字列のリストです。空文字列は項目なしを表します。
    /// </summary>
    public class CSV
    {
        /// <summary>
        /// 文字列の形式
        /// </summary>
        public enum StringStyle
        {
            /// <summary>カンマ区切り</summary>
            Plain
        }

        private string[] m_Items; //項目

        /// <summary>
        /// 空文字列の項目をinCount個持つリストを作成します。
        /// </summary>
        public CSV(int inCount)
        {
            m_Items = new string[inCount];
            for (int tIndex = 0; tIndex < inCount; tIndex++)
            {
                m_Items[tIndex] = string.Empty;
            }
        }

        /// <summary>
        /// カンマ区切りの文字列から作成します。
        /// </summary>
        public CSV(string inString, StringStyle inStyle)
        {
            // An empty string gives zero items rather than one empty item, and "a,,b" gives three
            // items with an empty one in the middle.
            m_Items = inString.Length == 0 ? new string[0] : inString.Split(',');
        }

        public string this[int inIndex]
        {
            get
            {
                return m_Items[inIndex];
            }
            set
            {
                m_Items[inIndex] = value;
            }
        }

        public string[] Items
        {
            get
            {
                return m_Items;
            }
        }

        /// <summary>
        /// カンマ区切りの文字列を取得します。
        /// </summary>
        public string Plain
        {
            get
            {
                // A list holding a single empty item also prints as an empty string, which reads
                // back as zero items.
                return string.Join(",", m_Items);
            }
        }
    }
}
