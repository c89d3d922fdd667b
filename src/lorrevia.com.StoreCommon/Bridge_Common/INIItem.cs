/*
 * One key's view of an INIFile's dictionary. Getters fall back to the caller's default, and
 * setters write into the dictionary that Save later stores.
 */
using System.Collections.Generic;
using System.Globalization;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// INIFileの1つのキーの値です。
    /// </summary>
    public class INIItem
    {
        private Dictionary<string, string> m_Values; //INIFileのキーと値
        private string m_Key; //キー

        internal INIItem(Dictionary<string, string> inValues, string inKey)
        {
            m_Values = inValues;
            m_Key = inKey;
        }

        /// <summary>
        /// 値を取得します。記述がない場合はinDefaultを返します。
        /// </summary>
        public string GetStringSingleValue(string inDefault)
        {
            string tValue;
            return m_Values.TryGetValue(m_Key, out tValue) ? tValue : inDefault;
        }

        /// <summary>
        /// 数値を取得します。記述がないか数値でない場合はinDefaultを返します。
        /// </summary>
        public int GetIntSingleValue(int inDefault)
        {
            int tValue;
            // A missing key gives null, which TryParse rejects, so the default is returned. "abc"
            // also gives the default, while "-5" parses to -5.
            return int.TryParse(GetStringSingleValue(null), NumberStyles.Integer, CultureInfo.InvariantCulture, out tValue) ? tValue : inDefault;
        }

        public void SetStringSingleValue(string inValue)
        {
            m_Values[m_Key] = inValue;
        }

        public void SetIntSingleValue(int inValue)
        {
            // The invariant culture keeps the written number readable by GetIntSingleValue.
            m_Values[m_Key] = inValue.ToString(CultureInfo.InvariantCulture);
        }
    }
}
