/*
 * Loads memo rows from table D11T as TBLMemoStore objects; the column mapping and the write SQL
 * come from TBLMemoStore_Base. Each static reader builds or accepts a SELECT and runs it through
 * DBTableSQLBase.GetTBL with Creator as the row factory. It then hands the resulting DBTableBase
 * array to one of two helpers that cast it to TBLMemoStore. FindTBLMemoStore looks a row up by
 * memo ID, owner ID and use type, and it also hides expired rows. The WithLock readers require the
 * connection to be in a transaction before they issue an UPDLOCK select.
 */
namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// TBLMemoStore の概要の説明です
    /// </summary>
    public class TBLMemoStore : TBLMemoStore_Base
    {
        /// <summary>
        /// Starts from the cleared default values and reads nothing from the database.
        /// </summary>
        public TBLMemoStore()
        {
        }

        /// <summary>
        /// Builds an instance from the current row of a reader; GetTBL reaches this constructor
        /// through Creator.
        /// </summary>
        public TBLMemoStore(lorrevia.com.Bridge.DB.DBReaderBase inReader)
            : base(inReader)
        {
        }

        /// <summary>
        /// Rebuilds an instance from text produced by the EncodedObject property.
        /// </summary>
        public TBLMemoStore(string inEncodedObject)
            : base(inEncodedObject)
        {
        }

        /// <summary>
        /// TBLMemoStoreを取得する。
        /// </summary>
        /// <param name="inStoreDBConnect"></param>
        /// <returns></returns>
        public static TBLMemoStore FindTBLMemoStore(StoreDBConnect inStoreDBConnect, string inMemoID, string inOwnerID, UseTypeCode inUseType)
        {
            // Both IDs pass through SetDBString before they go into the WHERE clause, while the
            // use type goes in as its integer enum value.
            string sql = string.Format("Select * From D11T Where D11000 = {0} and D11001 = {1} and D11101 = {2}", lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(inMemoID), lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(inOwnerID), ((int)inUseType).ToString());
            TBLMemoStore[] store = GetTBLMemoStores(sql, inStoreDBConnect);

            // When no row matches all three conditions, the caller gets null.
            if (store.Length == 0)
            {
                return null;
            }

            // Only the first row is examined, and any further matches are ignored.
            TBLMemoStore retval = store[0];
            // The comparison is strict, so a memo whose ExpireTime equals the current time is
            // still returned. One that expired a millisecond earlier yields null, just like a
            // missing row. A record inserted without setting ExpireTime keeps the cleared default
            // UTCDateTime.MaxDateTime, so it never expires here.
            if (retval.ExpireTime.DateTime < UTCDateTime.NowDateTime.DateTime)
            {
                return null;
            }

            return retval;
        }

        #region Static

        /// <summary>
        /// TBLMemoStoreの配列を取得する
        /// </summary>
        public static TBLMemoStore[] GetTBLMemoStores(string inSelect, lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            // The caller supplies the whole SELECT, and each returned row is cast to TBLMemoStore
            // by doGetTBLMemoStores.
            return doGetTBLMemoStores(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL(inSelect, inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLMemoStore.Creator)));
        }
        /// <summary>
        /// Same as the overload above, but it also passes a command timeout to GetTBL.
        /// </summary>
        public static TBLMemoStore[] GetTBLMemoStores(string inSelect, lorrevia.com.Bridge.DB.DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLMemoStores(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL(inSelect, inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLMemoStore.Creator), inCommandTimeout));
        }

        /// <summary>
        /// TBLMemoStoreの１件を取得する
		/// PrimaryKeyの指定が必要
        /// </summary>
        public static TBLMemoStore GetTBLMemoStore(string inPrimaryKey, lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            // Looks the row up by D11000 only. If zero rows or more than one row match,
            // doGetTBLMemoStore returns null rather than throwing.
            return doGetTBLMemoStore(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL("Select * From " + "D11T" + " Where " + "D11000" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLMemoStore.Creator)));
        }
        public static TBLMemoStore GetTBLMemoStore(string inPrimaryKey, lorrevia.com.Bridge.DB.DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLMemoStore(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL("Select * From " + "D11T" + " Where " + "D11000" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLMemoStore.Creator), inCommandTimeout));
        }
        public static TBLMemoStore GetTBLMemoStoreWithLock(string inPrimaryKey, lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            // SQL Server holds an UPDLOCK until the surrounding transaction ends, so the lock
            // needs a transaction. Without one, this throws UserException before any query runs.
            if (!inConnection.InTransaction)
            {
                throw new UserException("Transaction Error");
            }

            return doGetTBLMemoStore(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL("Select * From " + "D11T" + " with (UPDLOCK) Where " + "D11000" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLMemoStore.Creator)));
        }
        public static TBLMemoStore GetTBLMemoStoreWithLock(string inPrimaryKey, lorrevia.com.Bridge.DB.DBConnectionBase inConnection, int inCommandTimeout)
        {
            if (!inConnection.InTransaction)
            {
                throw new UserException("Transaction Error");
            }

            return doGetTBLMemoStore(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL("Select * From " + "D11T" + " with (UPDLOCK) Where " + "D11000" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLMemoStore.Creator), inCommandTimeout));
        }

        /// <summary>
        /// TBLMemoStoreの配列を取得する
        /// </summary>
        public static TBLMemoStore[] GetTBLMemoStoresPage(string inSelect, int inRowNumber, int inOffset, lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            // inRowNumber and inOffset are forwarded unchanged to GetTBL's paging overload.
            return doGetTBLMemoStores(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLMemoStore.Creator)));
        }
        public static TBLMemoStore[] GetTBLMemoStoresPage(string inSelect, int inRowNumber, int inOffset, lorrevia.com.Bridge.DB.DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLMemoStores(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLMemoStore.Creator), inCommandTimeout));
        }
        /// <summary>
        /// GetTBLMemoStoresの共通処理
        /// </summary>
        private static TBLMemoStore[] doGetTBLMemoStores(lorrevia.com.Bridge.DB.DBTableBase[] inTableBases)
        {
            // An empty input array yields an empty array, not null.
            System.Collections.Generic.List<TBLMemoStore> retval = new System.Collections.Generic.List<TBLMemoStore>();

            foreach (lorrevia.com.Bridge.DB.DBTableBase @base in inTableBases)
            {
                retval.Add((TBLMemoStore)@base);
            }

            return retval.ToArray();
        }

        /// <summary>
        /// GetTBLMemoStoreの共通処理
        /// </summary>
        private static TBLMemoStore doGetTBLMemoStore(lorrevia.com.Bridge.DB.DBTableBase[] inTableBases)
        {
            // Exactly one row is required, so two matches for a primary key also produce null.
            if (inTableBases.Length == 1)
            {
                return (TBLMemoStore)inTableBases[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Row factory handed to GetTBL as a NewObjectDelegate, so that each row read becomes a
        /// TBLMemoStore and not a plain DBTableBase.
        /// </summary>
        private static TBLMemoStore Creator(lorrevia.com.Bridge.DB.DBReaderBase inReader)
        {
            return new TBLMemoStore(inReader);
        }
        #endregion
    }
}
