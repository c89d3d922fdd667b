/*
 * Wraps the data reader that GetTBL is walking and reads columns of its current row by name.
 * Database NULL becomes an empty string, 0 or an empty array, so table classes never see DBNull.
 */
using System;
using System.Data.Common;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.Bridge.DB
{
    /// <summary>
    /// 読み込み中の行の値を列名で取得します。
    /// </summary>
    public class DBReaderBase
    {
        private DbDataReader m_Reader; //読み込み中のReader

        internal DBReaderBase(DbDataReader inReader)
        {
            m_Reader = inReader;
        }

        /// <summary>
        /// 文字列を取得します。NULLは空文字列です。
        /// </summary>
        public string GetDBString(string inColumn)
        {
            // The ordinal is looked up by name on every call, and an unknown column name throws
            // from GetOrdinal.
            int tIndex = m_Reader.GetOrdinal(inColumn);
            if (m_Reader.IsDBNull(tIndex))
            {
                return string.Empty;
            }
            return m_Reader.GetString(tIndex);
        }

        /// <summary>
        /// 数値を取得します。NULLは0です。
        /// </summary>
        public int GetDBInt(string inColumn)
        {
            int tIndex = m_Reader.GetOrdinal(inColumn);
            if (m_Reader.IsDBNull(tIndex))
            {
                return 0;
            }
            // Convert.ToInt32 also accepts other numeric column types, and a value outside the int
            // range throws OverflowException.
            return Convert.ToInt32(m_Reader.GetValue(tIndex));
        }

        /// <summary>
        /// SaveDateTimeWithMillisecの文字列で保存された日時を取得します。
        /// </summary>
        public UTCDateTime GetDBUTCDateTime(string inColumn)
        {
            // A NULL column reaches UTCDateTime as an empty string.
            return new UTCDateTime(GetDBString(inColumn));
        }

        /// <summary>
        /// バイナリを取得します。NULLは空の配列です。
        /// </summary>
        public byte[] GetDBBinary(string inColumn)
        {
            int tIndex = m_Reader.GetOrdinal(inColumn);
            if (m_Reader.IsDBNull(tIndex))
            {
                return new byte[0];
            }
            // A non-NULL column that is not binary fails this cast.
            return (byte[])m_Reader.GetValue(tIndex);
        }

        /// <summary>
        /// SetDBBase64ExtensionStringで保存された文字列を復号して取得します。
        /// </summary>
        public string GetDBBase64ExtensionString(string inColumn)
        {
            return ConvertMethod.Base64Extension2String(GetDBString(inColumn));
        }

        /// <summary>
        /// SetDBBase64ExtensionStringで保存された文字列を復号して取得します。NULLの場合はinDefaultを返します。
        /// </summary>
        public string GetDBBase64ExtensionString_Null(string inColumn, string inDefault)
        {
            // NULL is checked here because GetDBBase64ExtensionString would turn it into an empty
            // string before decoding, and the caller could then not tell NULL from an empty value.
            if (m_Reader.IsDBNull(m_Reader.GetOrdinal(inColumn)))
            {
                return inDefault;
            }
            return GetDBBase64ExtensionString(inColumn);
        }
    }
}
