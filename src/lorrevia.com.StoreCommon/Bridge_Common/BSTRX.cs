/*
 * Packs a list of strings into one string by writing each item as its length, a colon and the
 * text, and can wrap the result in Base64Extension. The string constructor parses the same layout
 * back, and because each item is read by its length, items may contain colons.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 文字列のリストを1つの文字列で表します。
    /// Plainは各項目を「文字数:文字列」で並べたもの、Base64ExtensionはPlainをBase64Extensionにしたものです。
    /// 空文字列は項目なしを表します。
    /// </summary>
    public class BSTRX
    {
        /// <summary>
        /// 文字列の形式
        /// </summary>
        public enum StringStyle
        {
            /// <summary>Plain</summary>
            Process,
            /// <summary>Base64Extension</summary>
            Base64Extension,
            /// <summary>Base64Extension</summary>
            Ext
        }

        private string[] m_Items; //項目

        /// <summary>
        /// 空文字列の項目をinCount個持つリストを作成します。
        /// </summary>
        public BSTRX(int inCount)
        {
            m_Items = new string[inCount];
            for (int tIndex = 0; tIndex < inCount; tIndex++)
            {
                m_Items[tIndex] = string.Empty;
            }
        }

        /// <summary>
        /// inStyleの形式の文字列から作成します。
        /// </summary>
        public BSTRX(string inString, StringStyle inStyle)
        {
            // Any style other than Process, Ext included, is decoded from Base64Extension first.
            string tPlain = inStyle == StringStyle.Process ? inString : ConvertMethod.Base64Extension2String(inString);
            List<string> tItems = new List<string>();
            int tPosition = 0;
            // Example: "2:ab0:" reads length 2 up to the first colon and takes "ab", then moves to
            // position 4. There it reads length 0 and takes an empty item. An empty string yields
            // no items.
            while (tPosition < tPlain.Length)
            {
                int tColon = tPlain.IndexOf(':', tPosition);
                int tLength = int.Parse(tPlain.Substring(tPosition, tColon - tPosition), CultureInfo.InvariantCulture);
                tItems.Add(tPlain.Substring(tColon + 1, tLength));
                tPosition = tColon + 1 + tLength;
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
                // Null is stored as an empty string, so Plain can take the length of any item set
                // through this indexer.
                m_Items[inIndex] = value ?? string.Empty;
            }
        }

        public string[] Items
        {
            get
            {
                // Returns the internal array itself, so changes made through it change this list.
                return m_Items;
            }
        }

        /// <summary>
        /// StringStyle.Processの文字列を取得します。
        /// </summary>
        public string Plain
        {
            get
            {
                StringBuilder tPlain = new StringBuilder();
                foreach (string tItem in m_Items)
                {
                    tPlain.Append(tItem.Length.ToString(CultureInfo.InvariantCulture)).Append(':').Append(tItem);
                }
                return tPlain.ToString();
            }
        }

        /// <summary>
        /// StringStyle.Base64Extensionの文字列を取得します。
        /// </summary>
        public string Base64Extension
        {
            get
            {
                return ConvertMethod.String2Base64Extension(Plain);
            }
        }
    }
}
