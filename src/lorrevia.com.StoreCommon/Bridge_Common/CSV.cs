using System.Collections.Generic;
using System.Text;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// カンマ区切りの文字列のリストです。カンマや「"」を含む項目は「"」で囲みます。空文字列は項目なしを表します。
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
            List<string> tItems = new List<string>();
            if (inString.Length > 0)
            {
                StringBuilder tItem = new StringBuilder();
                bool tQuoted = false;
                for (int tIndex = 0; tIndex < inString.Length; tIndex++)
                {
                    char tChar = inString[tIndex];
                    if (tChar == '"' && tQuoted && tIndex + 1 < inString.Length && inString[tIndex + 1] == '"')
                    {
                        tItem.Append('"');
                        tIndex++;
                    }
                    else if (tChar == '"')
                    {
                        tQuoted = !tQuoted;
                    }
                    else if (tChar == ',' && !tQuoted)
                    {
                        tItems.Add(tItem.ToString());
                        tItem.Clear();
                    }
                    else
                    {
                        tItem.Append(tChar);
                    }
                }
                tItems.Add(tItem.ToString());
            }
            m_Items = tItems.ToArray();
        }

        public string this[int inIndex]
        {
            get
            {
                return m_Items[inIndex];
            }
            set
            {
                m_Items[inIndex] = value ?? string.Empty;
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
                string[] tItems = new string[m_Items.Length];
                for (int tIndex = 0; tIndex < m_Items.Length; tIndex++)
                {
                    tItems[tIndex] = m_Items[tIndex].IndexOfAny(new char[] { ',', '"' }) < 0 ? m_Items[tIndex] : "\"" + m_Items[tIndex].Replace("\"", "\"\"") + "\"";
                }
                return string.Join(",", tItems);
            }
        }
    }
}
