/*
 * Loads calendar rows from table T01T into TBLCalendar objects. Every public lookup passes a
 * SELECT string, a connection, the Creator delegate and, in some overloads, a command timeout to
 * DB.DBTableSQLBase.GetTBL, which returns DB.DBTableBase objects built through Creator.
 * doGetTBLCalendars or doGetTBLCalendar then casts those objects to TBLCalendar. Primary-key
 * lookups build their own query on key column T01000, and the locking variants add the UPDLOCK
 * hint and need the connection to already be in a transaction. Row data, SQL generation and
 * refresh logic live in TBLCalendar_Base.
 */
using System.Collections.Generic;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// Concrete calendar type that the lookups create; each constructor only forwards to the
    /// matching TBLCalendar_Base constructor, so a blank record, a record read from a reader and
    /// one restored from an encoded string are all filled by the base class.
    /// </summary>
    public class TBLCalendar : TBLCalendar_Base
    {
        public TBLCalendar()
            : base()
        {
        }

        /// <summary>
        /// Used by Creator for every row that GetTBL reads.
        /// </summary>
        public TBLCalendar(DB.DBReaderBase inReader)
            : base(inReader)
        {
        }

        /// <summary>
        /// Rebuilds an instance from the string produced by the EncodedObject getter of
        /// TBLCalendar_Base.
        /// </summary>
        public TBLCalendar(string inEncodedObject)
            : base(inEncodedObject)
        {
        }

        #region "取得メソッド"
        /// <summary>
        /// SELECT文で指定されたすべてのTBLCalendarオブジェクトをを含むTBLCalendarオブジェクトの配列を返す
        /// </summary>
        /// <param name="inSelect">SELLECT文</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <returns>検索された全ページのレコードからなるTBLCalendarオブジェクトの配列</returns>
        public static TBLCalendar[] GetTBLCalendars(
                                        string inSelect
                                        , DB.DBConnectionBase inConnection
        )
        {
            // The caller's SELECT is passed on unchanged; since Creator reads columns T01000,
            // T01001, T01002, T01100 and T01901 to T01903 by name, the query has to return those
            // columns.
            return doGetTBLCalendars(DB.DBTableSQLBase.GetTBL(
                                        inSelect
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                    ));
        }

        /// <summary>
        /// SELECT文で指定されたすべてのTBLCalendarオブジェクトをを含むTBLCalendarオブジェクトの配列を返す
        /// </summary>
        /// <param name="inSelect">SELLECT文</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <param name="inCommandTimeout">DBコマンドのタイムアウト値</param>
        /// <returns>検索された全ページのレコードからなるTBLCalendarオブジェクトの配列</returns>
        public static TBLCalendar[] GetTBLCalendars(
                                        string inSelect
                                        , DB.DBConnectionBase inConnection
                                        , int inCommandTimeout
        )
        {
            // Same as the two-argument overload, except that inCommandTimeout is also handed to
            // GetTBL.
            return doGetTBLCalendars(DB.DBTableSQLBase.GetTBL(
                                        inSelect
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                        , inCommandTimeout
                                    ));
        }

        /// <summary>
        /// 主キーに該当するTBLCalendarオブジェクトを返す
        /// </summary>
        /// <param name="inPrimaryKey">主キー</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <returns>主キー検索でヒットしたTBLCalendarオブジェクト</returns>
        public static TBLCalendar GetTBLCalendar(
                                            string inPrimaryKey
                                            , DB.DBConnectionBase inConnection
        )
        {
            // The key goes through SetDBString before it is placed in the WHERE clause on T01000;
            // doGetTBLCalendar then yields the object only when exactly one row came back, and
            // null otherwise.
            return doGetTBLCalendar(DB.DBTableSQLBase.GetTBL(
                                        string.Format("Select * From {0} Where {1} = {2}"
                                                        , "T01T"
                                                        , "T01000"
                                                        , DB.DBTableSQLBase.SetDBString(inPrimaryKey))
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                    ));
        }

        /// <summary>
        /// 主キーに該当するTBLCalendarオブジェクトを返す
        /// </summary>
        /// <param name="inPrimaryKey">主キー</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <param name="inCommandTimeout">DBコマンドのタイムアウト値</param>
        /// <returns>主キー検索でヒットしたTBLCalendarオブジェクト</returns>
        public static TBLCalendar GetTBLCalendar(
                                            string inPrimaryKey
                                            , DB.DBConnectionBase inConnection
                                            , int inCommandTimeout
        )
        {
            // Timeout variant of the key lookup; the query and the null-unless-one-row rule are
            // the same.
            return doGetTBLCalendar(DB.DBTableSQLBase.GetTBL(
                                        string.Format("Select * From {0} Where {1} = {2}"
                                                        , "T01T"
                                                        , "T01000"
                                                        , DB.DBTableSQLBase.SetDBString(inPrimaryKey))
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                        , inCommandTimeout
                                    ));
        }

        /// <summary>
        /// 排他的にTBLCalendarのレコードを取得するメソッド。
        /// </summary>
        /// <param name="inPrimaryKey">主キー</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <returns>TBLCalendarオブジェクト</returns>
        public static TBLCalendar GetTBLCalendarWithLock(
                                                    string inPrimaryKey
                                                    , DB.DBConnectionBase inConnection
        )
        {
            // The UPDLOCK hint holds the row only until the surrounding transaction ends, so
            // without a transaction the method throws UserException before any query runs.
            if (inConnection.InTransaction == false)
            {
                throw new UserException("Transaction Error");
            }

            // with (UPDLOCK) is a SQL Server table hint: other sessions can still read the row but
            // cannot take an update lock on it, so a read-then-update inside this transaction is
            // not interleaved with another writer doing the same. Returns null when the key
            // matches no single row.
            return doGetTBLCalendar(
                    DB.DBTableSQLBase.GetTBL(
                        string.Format("Select * From {0} with (UPDLOCK) Where {1} = {2}"
                                        , "T01T"
                                        , "T01000"
                                        , DB.DBTableSQLBase.SetDBString(inPrimaryKey))
                        , inConnection
                        , new DB.DBTableBase.NewObjectDelegate(Creator)
            ));
        }

        /// <summary>
        /// 排他的にTBLCalendarのレコードを取得するメソッド。
        /// </summary>
        /// <param name="inPrimaryKey">主キー</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <param name="inCommandTimeout">DBコマンドのタイムアウト値</param>
        /// <returns>TBLCalendarオブジェクト</returns>
        public static TBLCalendar GetTBLCalendarWithLock(
                                                    string inPrimaryKey
                                                    , DB.DBConnectionBase inConnection
                                                    , int inCommandTimeout
        )
        {
            // Same transaction requirement as the overload without a timeout.
            if (inConnection.InTransaction == false)
            {
                throw new UserException("Transaction Error");
            }

            // Locked key lookup that also passes inCommandTimeout to GetTBL.
            return doGetTBLCalendar(
                    DB.DBTableSQLBase.GetTBL(
                        string.Format("Select * From {0} with (UPDLOCK) Where {1} = {2}"
                                        , "T01T"
                                        , "T01000"
                                        , DB.DBTableSQLBase.SetDBString(inPrimaryKey))
                        , inConnection
                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                        , inCommandTimeout
            ));
        }

        /// <summary>
        /// SELECT文で指定されたページのTBLCalendarオブジェクトを含むTBLCalendarオブジェクトの配列を返す
        /// </summary>
        /// <param name="inSelect">SELLECT文</param>
        /// <param name="inRowNumber">1ページ当たりの行数</param>
        /// <param name="inOffset">ページ番号</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <returns>検索された指定ページのレコードからなるTBLCalendarオブジェクトの配列</returns>
        public static TBLCalendar[] GetTBLCalendarsPage(
                                    string inSelect
                                    , int inRowNumber
                                    , int inOffset
                                    , DB.DBConnectionBase inConnection
        )
        {
            // The GetTBL overload that takes inRowNumber (rows per page) and inOffset (page
            // number, per the parameter docs) does the paging; this method only converts the
            // result.
            return doGetTBLCalendars(DB.DBTableSQLBase.GetTBL(
                                        inSelect
                                        , inRowNumber
                                        , inOffset
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                    ));
        }

        /// <summary>
        /// SELECT文で指定されたページのTBLCalendarオブジェクトを含むTBLCalendarオブジェクトの配列を返す
        /// </summary>
        /// <param name="inSelect">SELLECT文</param>
        /// <param name="inRowNumber">1ページ当たりの行数</param>
        /// <param name="inOffset">ページ番号</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <param name="inCommandTimeout">DBコマンドのタイムアウト値</param>
        /// <returns>検索された指定ページのレコードからなるTBLCalendarオブジェクトの配列</returns>
        public static TBLCalendar[] GetTBLCalendarsPage(
                            string inSelect
                            , int inRowNumber
                            , int inOffset
                            , DB.DBConnectionBase inConnection
                            , int inCommandTimeout
        )
        {
            // Paged lookup with a command timeout; otherwise identical to the overload above.
            return doGetTBLCalendars(DB.DBTableSQLBase.GetTBL(
                                        inSelect
                                        , inRowNumber
                                        , inOffset
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                        , inCommandTimeout
                                    ));
        }
        #endregion

        #region "内部メソッド"
        /// <summary>
        /// Casts each returned DB.DBTableBase to TBLCalendar and keeps the order GetTBL returned;
        /// the casts hold because Creator built every element. An empty input gives an empty array,
        /// not null.
        /// </summary>
        private static TBLCalendar[] doGetTBLCalendars(DB.DBTableBase[] inTableBases)
        {
            var list = new List<TBLCalendar>();

            foreach (DB.DBTableBase table in inTableBases)
            {
                list.Add((TBLCalendar)table);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Single-record helper for the key lookups. Exactly one element returns that element. Zero
        /// elements, or two or more, return null, so callers cannot tell "not found" from
        /// "duplicate key".
        /// </summary>
        private static TBLCalendar doGetTBLCalendar(DB.DBTableBase[] inTableBases)
        {

            if (1 == inTableBases.Length)
            {
                // Example: a key lookup yielding [row] returns that row, while one yielding []
                // falls through to null below.
                return (TBLCalendar)inTableBases[0];
            }

            return null;
        }

        /// <summary>
        /// Factory passed to GetTBL as NewObjectDelegate; building through the reader constructor
        /// makes TBLCalendar_Base fill all fields from the current row.
        /// </summary>
        private static TBLCalendar Creator(DB.DBReaderBase inReader)
        {
            return new TBLCalendar(inReader);
        }
        #endregion
    }
}
