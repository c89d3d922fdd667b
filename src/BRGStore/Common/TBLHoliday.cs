/*
 * Adds a list of day numbers to the holiday record of TBLHoliday_Base and provides static lookups
 * against table T02T, keyed by T02000. The days live in m_Days as ints and are converted to and
 * from the inherited DaysString through CSV in the SetValue, GetValue and ClearValue overrides:
 * SetValue parses and sorts, GetValue writes back and ClearValue empties. The lookups each hand a
 * query and Creator to DB.DBTableSQLBase.GetTBL and then cast the results. Key lookups return null
 * unless exactly one row matched, and locking lookups need a transaction.
 */
using System;
using System.Collections.Generic;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// Every constructor forwards to TBLHoliday_Base; only the day list and the lookups are defined
    /// here.
    /// </summary>
    public class TBLHoliday : TBLHoliday_Base
    {
        public TBLHoliday()
            : base()
        {
        }

        /// <summary>
        /// Used by Creator for each row that GetTBL returns.
        /// </summary>
        public TBLHoliday(DB.DBReaderBase inReader)
            : base(inReader)
        {
        }

        /// <summary>
        /// Restores an instance from an encoded string handled by TBLHoliday_Base.
        /// </summary>
        public TBLHoliday(string inEncodedObject)
            : base(inEncodedObject)
        {
        }

        /// <summary>
        /// Holds days in ascending order after SetValue, and an empty array, not null, after
        /// ClearValue.
        /// </summary>
        int[] m_Days;

        protected override void ClearValue()
        {
            // An empty array rather than null keeps GetValue working, since GetValue reads
            // m_Days.Length.
            m_Days = new int[0];
        }

        /// <summary>
        /// Writes the in-memory day list into DaysString so the inherited string property matches
        /// Days.
        /// </summary>
        protected override void GetValue()
        {
            // One CSV item per day; an empty list gives a CSV with no items.
            var csv = new CSV(m_Days.Length);

            for (int cnt = 0; cnt < m_Days.Length; cnt++)
            {
                // Example: m_Days = {15, 3} writes items "15" and "3" in that order; GetValue does
                // not sort, and sorting happens only in SetValue.
                csv[cnt] = m_Days[cnt].ToString();
            }

            // csv.Plain is the same style that SetValue parses with CSV.StringStyle.Plain, so the
            // two conversions round-trip.
            this.DaysString = csv.Plain;
        }

        /// <summary>
        /// Rebuilds m_Days from DaysString, the reverse of GetValue.
        /// </summary>
        protected override void SetValue()
        {
            var setCsv = new CSV(this.DaysString, CSV.StringStyle.Plain);
            var list = new List<int>();

            foreach (var item in setCsv.Items)
            {
                // int.Parse throws for any item that is not a valid integer; m_Days then keeps its
                // old array, because it is replaced only at the end.
                list.Add(int.Parse(item));
            }

            // Sorts ascending, so items "15" and "3" become {3, 15}; duplicates are kept.
            list.Sort();

            // m_Days is replaced only after every item has parsed.
            m_Days = list.ToArray();
        }

        /// <summary>
        /// The getter returns the stored array itself, so changing its elements changes this
        /// record's days. The setter takes the caller's array as it is, unsorted, and the array
        /// reaches DaysString only when GetValue runs.
        /// </summary>
        public int[] Days
        {
            get
            {
                return m_Days;
            }
            set
            {
                m_Days = value;
            }
        }

        #region "取得メソッド"
        /// <summary>
        /// SELECT文で指定されたすべてのTBLHolidayオブジェクトをを含むTBLHolidayオブジェクトの配列を返す
        /// </summary>
        /// <param name="inSelect">SELLECT文</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <returns>検索された全ページのレコードからなるTBLHolidayオブジェクトの配列</returns>
        public static TBLHoliday[] GetTBLHolidays(
                                        string inSelect
                                        , DB.DBConnectionBase inConnection
        )
        {
            // The caller's SELECT is passed on unchanged; each row becomes a TBLHoliday through
            // Creator.
            return doGetTBLHolidays(DB.DBTableSQLBase.GetTBL(
                                        inSelect
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                    ));
        }

        /// <summary>
        /// SELECT文で指定されたすべてのTBLHolidayオブジェクトをを含むTBLHolidayオブジェクトの配列を返す
        /// </summary>
        /// <param name="inSelect">SELLECT文</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <param name="inCommandTimeout">DBコマンドのタイムアウト値</param>
        /// <returns>検索された全ページのレコードからなるTBLHolidayオブジェクトの配列</returns>
        public static TBLHoliday[] GetTBLHolidays(
                                        string inSelect
                                        , DB.DBConnectionBase inConnection
                                        , int inCommandTimeout
        )
        {
            // Same as above, with inCommandTimeout passed on to GetTBL.
            return doGetTBLHolidays(DB.DBTableSQLBase.GetTBL(
                                        inSelect
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                        , inCommandTimeout
                                    ));
        }

        /// <summary>
        /// 主キーに該当するTBLHolidayオブジェクトを返す
        /// </summary>
        /// <param name="inPrimaryKey">主キー</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <returns>主キー検索でヒットしたTBLHolidayオブジェクト</returns>
        public static TBLHoliday GetTBLHoliday(
                                            string inPrimaryKey
                                            , DB.DBConnectionBase inConnection
        )
        {
            // Key lookup on T02000 in T02T after SetDBString formats the key; returns null unless
            // exactly one row comes back.
            return doGetTBLHoliday(DB.DBTableSQLBase.GetTBL(
                                        string.Format("Select * From {0} Where {1} = {2}"
                                                        , "T02T"
                                                        , "T02000"
                                                        , DB.DBTableSQLBase.SetDBString(inPrimaryKey))
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                    ));
        }

        /// <summary>
        /// 主キーに該当するTBLHolidayオブジェクトを返す
        /// </summary>
        /// <param name="inPrimaryKey">主キー</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <param name="inCommandTimeout">DBコマンドのタイムアウト値</param>
        /// <returns>主キー検索でヒットしたTBLHolidayオブジェクト</returns>
        public static TBLHoliday GetTBLHoliday(
                                            string inPrimaryKey
                                            , DB.DBConnectionBase inConnection
                                            , int inCommandTimeout
        )
        {
            // Timeout variant of the key lookup, with the same null-unless-one-row rule.
            return doGetTBLHoliday(DB.DBTableSQLBase.GetTBL(
                                        string.Format("Select * From {0} Where {1} = {2}"
                                                        , "T02T"
                                                        , "T02000"
                                                        , DB.DBTableSQLBase.SetDBString(inPrimaryKey))
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                        , inCommandTimeout
                                    ));
        }

        /// <summary>
        /// 排他的にTBLHolidayのレコードを取得するメソッド。
        /// </summary>
        /// <param name="inPrimaryKey">主キー</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <returns>TBLHolidayオブジェクト</returns>
        public static TBLHoliday GetTBLHolidayWithLock(
                                                    string inPrimaryKey
                                                    , DB.DBConnectionBase inConnection
        )
        {
            // UPDLOCK holds only for the life of a transaction, so the call throws UserException
            // before querying when the connection has none.
            if (inConnection.InTransaction == false)
            {
                throw new UserException("Transaction Error");
            }

            // The UPDLOCK hint keeps other sessions from taking an update lock on the row until
            // this transaction ends; returns null when no single row matches.
            return doGetTBLHoliday(
                    DB.DBTableSQLBase.GetTBL(
                        string.Format("Select * From {0} with (UPDLOCK) Where {1} = {2}"
                                        , "T02T"
                                        , "T02000"
                                        , DB.DBTableSQLBase.SetDBString(inPrimaryKey))
                        , inConnection
                        , new DB.DBTableBase.NewObjectDelegate(Creator)
            ));
        }

        /// <summary>
        /// 排他的にTBLHolidayのレコードを取得するメソッド。
        /// </summary>
        /// <param name="inPrimaryKey">主キー</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <param name="inCommandTimeout">DBコマンドのタイムアウト値</param>
        /// <returns>TBLHolidayオブジェクト</returns>
        public static TBLHoliday GetTBLHolidayWithLock(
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
            return doGetTBLHoliday(
                    DB.DBTableSQLBase.GetTBL(
                        string.Format("Select * From {0} with (UPDLOCK) Where {1} = {2}"
                                        , "T02T"
                                        , "T02000"
                                        , DB.DBTableSQLBase.SetDBString(inPrimaryKey))
                        , inConnection
                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                        , inCommandTimeout
            ));
        }

        /// <summary>
        /// SELECT文で指定されたページのTBLHolidayオブジェクトを含むTBLHolidayオブジェクトの配列を返す
        /// </summary>
        /// <param name="inSelect">SELLECT文</param>
        /// <param name="inRowNumber">1ページ当たりの行数</param>
        /// <param name="inOffset">ページ番号</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <returns>検索された指定ページのレコードからなるTBLHolidayオブジェクトの配列</returns>
        public static TBLHoliday[] GetTBLHolidaysPage(
                                    string inSelect
                                    , int inRowNumber
                                    , int inOffset
                                    , DB.DBConnectionBase inConnection
        )
        {
            // GetTBL does the paging from inRowNumber rows per page and page inOffset; the result
            // is only cast here.
            return doGetTBLHolidays(DB.DBTableSQLBase.GetTBL(
                                        inSelect
                                        , inRowNumber
                                        , inOffset
                                        , inConnection
                                        , new DB.DBTableBase.NewObjectDelegate(Creator)
                                    ));
        }

        /// <summary>
        /// SELECT文で指定されたページのTBLHolidayオブジェクトを含むTBLHolidayオブジェクトの配列を返す
        /// </summary>
        /// <param name="inSelect">SELLECT文</param>
        /// <param name="inRowNumber">1ページ当たりの行数</param>
        /// <param name="inOffset">ページ番号</param>
        /// <param name="inConnection">DBConnectionインスタンス</param>
        /// <param name="inCommandTimeout">DBコマンドのタイムアウト値</param>
        /// <returns>検索された指定ページのレコードからなるTBLHolidayオブジェクトの配列</returns>
        public static TBLHoliday[] GetTBLHolidaysPage(
                            string inSelect
                            , int inRowNumber
                            , int inOffset
                            , DB.DBConnectionBase inConnection
                            , int inCommandTimeout
        )
        {
            // Paged lookup with a command timeout; otherwise identical to the overload above.
            return doGetTBLHolidays(DB.DBTableSQLBase.GetTBL(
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
        /// Casts each element in the order returned; this holds because Creator built every one as
        /// a TBLHoliday. An empty input gives an empty array.
        /// </summary>
        private static TBLHoliday[] doGetTBLHolidays(DB.DBTableBase[] inTableBases)
        {
            var list = new List<TBLHoliday>();

            foreach (DB.DBTableBase table in inTableBases)
            {
                list.Add((TBLHoliday)table);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Exactly one element returns that record; zero or several return null, so a missing key
        /// and a duplicated key look the same to callers.
        /// </summary>
        private static TBLHoliday doGetTBLHoliday(DB.DBTableBase[] inTableBases)
        {

            if (1 == inTableBases.Length)
            {
                return (TBLHoliday)inTableBases[0];
            }

            return null;
        }

        /// <summary>
        /// Factory delegate for GetTBL; the reader constructor loads the row through
        /// TBLHoliday_Base.
        /// </summary>
        private static TBLHoliday Creator(DB.DBReaderBase inReader)
        {
            return new TBLHoliday(inReader);
        }
        #endregion
    }
}
