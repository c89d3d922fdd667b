/*
 * Gives SQL table classes a loader that turns reader rows into objects, plus builders for SQL
 * literals. GetTBL runs a SELECT on the connection, inside its transaction if one is open, and
 * hands each wanted row to a creator delegate. The SetDB methods turn values into literals that
 * derived classes join into INSERT, UPDATE and DELETE text.
 */
using System.Collections.Generic;
using System.Data.Common;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.Bridge.DB
{
    /// <summary>
    /// SQLで読み書きするテーブルクラスの基底クラスです。
    /// </summary>
    public abstract class DBTableSQLBase : DBTableBase
    {
        protected DBTableSQLBase()
        {
        }

        protected DBTableSQLBase(DBReaderBase inReader)
            : base(inReader)
        {
        }

        /// <summary>
        /// SELECT文の全行をオブジェクトの配列で取得します。
        /// </summary>
        public static DBTableBase[] GetTBL(string inSelect, DBConnectionBase inConnection, NewObjectDelegate inCreator)
        {
            // Overloads without a row limit pass int.MaxValue and offset 0, and overloads without
            // a timeout use the connection's CommandTimeout.
            return GetTBL(inSelect, int.MaxValue, 0, inConnection, inCreator, inConnection.CommandTimeout);
        }

        public static DBTableBase[] GetTBL(string inSelect, DBConnectionBase inConnection, NewObjectDelegate inCreator, int inCommandTimeout)
        {
            return GetTBL(inSelect, int.MaxValue, 0, inConnection, inCreator, inCommandTimeout);
        }

        /// <summary>
        /// SELECT文の行をinOffset行読み飛ばし、最大inRowNumber行をオブジェクトの配列で取得します。
        /// </summary>
        public static DBTableBase[] GetTBL(string inSelect, int inRowNumber, int inOffset, DBConnectionBase inConnection, NewObjectDelegate inCreator)
        {
            return GetTBL(inSelect, inRowNumber, inOffset, inConnection, inCreator, inConnection.CommandTimeout);
        }

        public static DBTableBase[] GetTBL(string inSelect, int inRowNumber, int inOffset, DBConnectionBase inConnection, NewObjectDelegate inCreator, int inCommandTimeout)
        {
            List<DBTableBase> tList = new List<DBTableBase>();
            using (DbCommand tCommand = inConnection.CreateCommand(inSelect, inCommandTimeout))
            using (DbDataReader tReader = tCommand.ExecuteReader())
            {
                DBReaderBase tDBReader = new DBReaderBase(tReader);
                int tRow = 0;
                // Paging happens on the client: rows before inOffset are read and dropped, and
                // reading stops once inRowNumber objects are kept. Example: offset 2 and limit 3
                // over ten rows keep rows 2, 3 and 4 and never read row 5, and a limit of 0 reads
                // nothing.
                while (tList.Count < inRowNumber && tReader.Read())
                {
                    if (tRow >= inOffset)
                    {
                        // The same DBReaderBase is passed for every row, so the creator must copy
                        // its values out before returning.
                        tList.Add(inCreator(tDBReader));
                    }
                    tRow++;
                }
            }
            return tList.ToArray();
        }

        /// <summary>
        /// 文字列のリテラルを作成します。
        /// </summary>
        public static string SetDBString(string inValue)
        {
            // The N prefix makes a Unicode literal, and quotes are escaped by doubling them, so
            // it's becomes N'it''s'.
            return "N'" + inValue.Replace("'", "''") + "'";
        }

        /// <summary>
        /// 数値のリテラルを作成します。
        /// </summary>
        public static string SetDBInt(int inValue)
        {
            // Invariant culture keeps the digits and the minus sign independent of locale
            // settings.
            return inValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 日時のリテラル(SaveDateTimeWithMillisecの文字列)を作成します。
        /// </summary>
        public static string SetDBUTCDateTime(UTCDateTime inValue)
        {
            // Dates are stored as the SaveDateTimeWithMillisec string, which GetDBUTCDateTime
            // parses back.
            return "'" + inValue.SaveDateTimeWithMillisec + "'";
        }

        /// <summary>
        /// バイナリのリテラルを作成します。
        /// </summary>
        public static string SetDBBinary(byte[] inValue)
        {
            // Builds a hex literal with a 0x prefix, the form SQL Server reads as binary.
            return "0x" + ConvertMethod.Byte2HexString(inValue);
        }

        /// <summary>
        /// 文字列をBase64Extensionに変換したリテラルを作成します。
        /// </summary>
        public static string SetDBBase64ExtensionString(string inValue)
        {
            // This has no N prefix, unlike the _UNICODE variant, which also escapes quotes through
            // SetDBString.
            return "'" + ConvertMethod.String2Base64Extension(inValue) + "'";
        }

        /// <summary>
        /// 文字列をBase64Extensionに変換したUNICODEのリテラルを作成します。
        /// </summary>
        public static string SetDBBase64ExtensionString_UNICODE(string inValue)
        {
            return SetDBString(ConvertMethod.String2Base64Extension(inValue));
        }
    }
}
