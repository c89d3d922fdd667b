/*
 * Represents one row of D01T, an INI store identified by owner plus store code, and manages that
 * store's INI data rows in D02T through TBLINIData. The static finders build SQL with quotes
 * doubled by EscapeSQL and return the first match or null, optionally holding a TABLOCKX lock. The
 * three save methods require an open transaction. Saving or promoting a generation calls GetGenCD
 * to lock D02T, prune old generations and derive a rising time-based code, then points
 * CurrentINIDataID at the new row. doINIStoreUpdate then inserts or updates the store row
 * according to IsNewRecord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lorrevia.com.Bridge.DB;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// INI Store Table
    /// </summary>
    public class TBLINIStore : TBLINIStore_Base
    {
        /// <summary>
        /// DBからl所得し、データがあるか
        /// </summary>
        public static TBLINIStore FindTBLINIStore(StoreDBConnect inStoreDBConnect, string inOwnerID, string inINIStoreCD)
        {
            // Cでは小文字に扱わない方がいいかもしれない。
            inINIStoreCD = inINIStoreCD.ToUpper();

            // The code was uppercased above, matching what GetValue writes on every save, so a
            // lookup for "ab" finds a stored "AB". EscapeSQL doubles any quote in either value, so
            // the quote stays inside the literal.
            TBLINIStore[] tTBLs = GetTBLINIStores(
                string.Format("Select * From D01T Where D01001 = '{0}' and D01101 = '{1}'",
                                    EscapeSQL(inOwnerID), EscapeSQL(inINIStoreCD)), inStoreDBConnect);

            // Only the first row is used; any further matches are ignored.
            if (tTBLs.Length == 0)
                return null;

            return tTBLs[0];
        }

        /// <summary>
        /// DBからl所得し、データがあるか tablock付き
        /// </summary>
        public static TBLINIStore FindTBLINIStore_With_Tablockx(StoreDBConnect inStoreDBConnect, string inOwnerID, string inINIStoreCD)
        {
            // Cでは小文字に扱わない方がいいかもしれない。
            inINIStoreCD = inINIStoreCD.ToUpper();

            // TABLOCKX takes an exclusive lock on all of D01T that lasts to the end of the
            // caller's transaction, so other sessions reading or writing D01T wait until then.
            TBLINIStore[] tTBLs = GetTBLINIStores(
                string.Format("Select * From D01T with (TABLOCKX) Where D01001 = '{0}' and D01101 = '{1}'",
                                    EscapeSQL(inOwnerID), EscapeSQL(inINIStoreCD)), inStoreDBConnect);

            if (tTBLs.Length == 0)
                return null;

            return tTBLs[0];
        }
        /// <summary>
        /// DBからl所得し、データがあるか
        /// </summary>
        public static TBLINIStore FindTBLINIStore_INIStoreID(StoreDBConnect inStoreDBConnect, string inOwnerID, string inINIStoreID)
        {
            // The ID is matched exactly as given and is not uppercased, unlike the code-based
            // lookups.
            TBLINIStore[] tTBLs = GetTBLINIStores(
                string.Format("Select * From D01T Where D01000 = '{0}' and D01001 = '{1}'",
                                    EscapeSQL(inINIStoreID), EscapeSQL(inOwnerID)), inStoreDBConnect);

            if (tTBLs.Length == 0)
                return null;

            return tTBLs[0];
        }

        /// <summary>
        /// DBからl所得し、データがあるか Tabl-lock付き
        /// </summary>
        public static TBLINIStore FindTBLINIStore_INIStoreID_With_Tablockx(StoreDBConnect inStoreDBConnect, string inOwnerID, string inINIStoreID)
        {
            // Same lookup by ID, but holding an exclusive lock on all of D01T.
            TBLINIStore[] tTBLs = GetTBLINIStores(
                string.Format("Select * From D01T with (TABLOCKX) Where D01000 = '{0}' and D01001 = '{1}'",
                                    EscapeSQL(inINIStoreID), EscapeSQL(inOwnerID)), inStoreDBConnect);

            if (tTBLs.Length == 0)
                return null;

            return tTBLs[0];
        }

        /// <summary>
        /// INIデータを世代管理つき新規登録
        /// </summary>
        public void SaveAsNewGeneration(StoreDBConnect inStoreDBConnect, string inINIData)
        {
            // transaction check
            if (!inStoreDBConnect.InTransaction)
                throw new UserException("Not Transaction");

            TBLINIData tData = new TBLINIData();
            tData.INIStoreID = INIStoreID;
            // GetGenCD must run before the insert. It locks D02T, deletes surplus old generations
            // and returns a code above every existing one.
            tData.GenCD = GetGenCD(inStoreDBConnect);
            tData.INIData = inINIData;
            tData.DeployedTime = UTCDateTime.NowDateTime;
            tData.Insert(inStoreDBConnect);

            // ストアの CurrentID を更新する
            CurrentINIDataID = tData.INIDataID;
            // Writes the new CurrentINIDataID to D01T, or inserts the store row if this object has
            // never been saved.
            doINIStoreUpdate(inStoreDBConnect);
        }

        /// <summary>
        /// The first save inserts and clears IsNewRecord, so later saves on the same object update
        /// instead. The update matches the row's previous UpdateCount.
        /// </summary>
        private void doINIStoreUpdate(StoreDBConnect inStoreDBConnect)
        {
            // ストアの更新処理
            if (IsNewRecord)
            {
                Insert(inStoreDBConnect);
                // The flag is cleared only after Insert returns, so if Insert throws, the next
                // save tries an insert again.
                IsNewRecord = false;
            }
            else
            {
                Update(inStoreDBConnect);
            }
        }

        /// <summary>
        /// Generate CDの取得
        /// </summary>
        private string GetGenCD(StoreDBConnect inStoreDBConnect)
        {
            // 世代管理
            TBLINIData[] tDatas = TBLINIData.GetTBLINIDatas(
                string.Format("Select * From D02T with (TABLOCKX) Where D02001 = '{0}' and D02101 < '{1}' Order by D02101",
                                   INIStoreID, TBLINIData.c_Staging), inStoreDBConnect);

            // The rows read are this store's generations, excluding the staging row because they
            // must sort below c_Staging. They are ordered oldest first, so the loop below deletes
            // from the front. Example: MaxGenCount 5 with 7 rows gives l = 7 - 5 + 1 = 3, deleting
            // the three oldest and leaving 4, so the new generation makes 5. With exactly 5 rows
            // it deletes one.
            long tCD;
            if (tDatas.Length >= MaxGenCount)
            {
                for (int i = 0, l = tDatas.Length - MaxGenCount + 1; i < l; i++)
                {
                    tDatas[i].Delete(inStoreDBConnect);
                }
            }

            // The code is the current UTC time with milliseconds, parsed as a number.
            tCD = long.Parse(UTCDateTime.NowDateTime.SaveDateTimeWithMillisec);

            // 完全同時書き込みの予防。(さらに＋１する）
            if (tDatas.Length > 0 && tDatas[tDatas.Length - 1].GenCD_Long >= tCD)
                tCD = tDatas[tDatas.Length - 1].GenCD_Long + 1;

            // If the newest existing code is already at or past the clock value, as with two saves
            // in the same millisecond, the result is newest + 1. Example: newest N and clock N
            // gives N + 1, so codes keep rising.
            return tCD.ToString();
        }

        /// <summary>
        /// StagingしているんINIデータを世代管理登録に書き換える
        /// </summary>
        public void SaveAsNewGenerationFromStaging(StoreDBConnect inStoreDBConnect, TBLINIData inStagingTBLINIData)
        {
            // transaction check
            if (!inStoreDBConnect.InTransaction)
                throw new UserException("Not Transaction");

            // Only a row still carrying the staging code can be promoted. Promotion rewrites that
            // same row instead of copying it.
            if (!inStagingTBLINIData.IsStagingData)
                throw new UserException("this data is not staging mode!");

            inStagingTBLINIData.GenCD = GetGenCD(inStoreDBConnect);
            // Deployed time is rebuilt from the new code, so both carry the same instant,
            // including any +1 bump.
            inStagingTBLINIData.DeployedTime = new UTCDateTime(inStagingTBLINIData.GenCD);
            inStagingTBLINIData.Update(inStoreDBConnect);

            // ストアの CurrentID を更新する
            CurrentINIDataID = inStagingTBLINIData.INIDataID;
            // The promoted row becomes the store's current data.
            doINIStoreUpdate(inStoreDBConnect);
        }
        
        /// <summary>
        /// INIデータをstagingに登録
        /// </summary>
        public void SaveAsStaging(StoreDBConnect inStoreDBConnect, string inINIData)
        {
            // transaction check
            if (!inStoreDBConnect.InTransaction)
                throw new UserException("Not Transaction");

            // Reads the staging row under an exclusive lock on D02T, so two concurrent staging
            // saves cannot both see no row and insert.
            TBLINIData[] tDatas =TBLINIData.GetTBLINIDatas(
                string.Format("Select * From D02T with (TABLOCKX) Where D02001 = '{0}' and D02101 = '{1}'",
                                   INIStoreID, TBLINIData.c_Staging), inStoreDBConnect);

            // With no staging row, one is inserted. Otherwise the first one found is overwritten
            // below.
            if (tDatas.Length == 0)
            {
                // Staging Data 新規作成の場合
                TBLINIData tStagingData = new TBLINIData();
                tStagingData.INIStoreID = INIStoreID;
                tStagingData.GenCD = TBLINIData.c_Staging;
                tStagingData.INIData = inINIData;
                tStagingData.Insert(inStoreDBConnect);
            }
            else
            {
                // Staging dataを書き換える場合
                tDatas[0].GenCD = TBLINIData.c_Staging;
                // Staging data is not deployed, so its deployed time is reset to the initial
                // value.
                tDatas[0].DeployedTime = UTCDateTime.InitialDateTime;
                tDatas[0].INIData = inINIData;
                tDatas[0].Update(inStoreDBConnect);
            }

            // Staging leaves CurrentINIDataID untouched. The store row is still written: inserted
            // if new, otherwise updated, which raises UpdateCount.
            doINIStoreUpdate(inStoreDBConnect);
        }

        /// <summary>
        /// Reads the staging row without a lock; returns the first one found, or null when none
        /// exists.
        /// </summary>
        public TBLINIData GetStagingTBLINIData(StoreDBConnect inStoreDBConnect)
        {
            TBLINIData[] tDatas = TBLINIData.GetTBLINIDatas(
                        string.Format("Select * From D02T Where D02001 = '{0}' and D02101 = '{1}'",
                                            INIStoreID, TBLINIData.c_Staging), inStoreDBConnect);

            if (tDatas.Length == 0)
                return null;

            return tDatas[0];
        }

        /// <summary>
        /// Generationデータたちの取得
        /// </summary>
        /// <param name="inStoreDBConnect"></param>
        /// <returns></returns>
        public TBLINIData[] GetGenerationINIDatas(StoreDBConnect inStoreDBConnect)
        {
            // 最新世代まで含む
            return TBLINIData.GetTBLINIDatas(
                    string.Format("Select * From D02T with (TABLOCKX) Where D02001 = '{0}' and D02101 < '{1}' Order by D02101 DESC",
                                   INIStoreID, TBLINIData.c_Staging), inStoreDBConnect);
        }

        /// <summary>
        /// 新規登録かどうか
        /// </summary>
        public bool IsNewRecord { get; private set; }

        /// <summary>
        /// 新規作成
        /// </summary>
        public TBLINIStore(string inOwnerID, string inINIStoreCD)
        {
            // The base constructor has already run Clear, so the store has a fresh GUID ID and
            // MaxGenCount from INIStoreCentral. The code is uppercased later, at save time.
            OwnerID = inOwnerID;
            INIStoreCD = inINIStoreCD;
            IsNewRecord = true;
        }

        /// <summary>
        /// DBReaderから作成
        /// </summary>
        public TBLINIStore(DBReaderBase inReader)
            : base(inReader)
        {
            // A store loaded from the database is saved with Update, not Insert.
            IsNewRecord = false;
        }

        /// <summary>
        /// Encoded Objectから作成
        /// </summary>
        public TBLINIStore(string inEncodedObject)
            : base(inEncodedObject)
        {
            // A store rebuilt from an encoded string is also treated as existing.
            IsNewRecord = false;
        }

        protected override void ClearValue()
        {
            // Called at the end of ClearRecord, so fresh objects take the central limit instead of
            // 0. Reader-built and decoded objects then overwrite it with the stored value.
            MaxGenCount = INIStoreCentral.MaxGenCount;
        }

        protected override void GetValue()
        {
            // Runs before every insert, update and delete SQL and before encoding, so the code
            // written out is always uppercase.
            INIStoreCD = INIStoreCD.ToUpper();
        }

        /// <summary>
        /// 表示用 CD:Name
        /// </summary>
        public string EditedINIStoreCD
        {
            // For example, code "AB" and name "Main" display as "AB:Main".
            get { return INIStoreCD + ":" + INIStoreName; }
        }

        /// <summary>
        /// Creator turns each result row into a TBLINIStore.
        /// </summary>
        public static TBLINIStore[] GetTBLINIStores(string inSelect, DBConnectionBase inConnection)
        {
            return doGetTBLINIStores(DBTableSQLBase.GetTBL(inSelect, inConnection, Creator));
        }

        public static TBLINIStore[] GetTBLINIStores(string inSelect, DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLINIStores(DBTableSQLBase.GetTBL(inSelect, inConnection, Creator, inCommandTimeout));
        }

        public static TBLINIStore GetTBLINIStore(string inPrimaryKey, DBConnectionBase inConnection)
        {
            // Returns null unless exactly one row matches the primary key.
            return doGetTBLINIStore(DBTableSQLBase.GetTBL(
                string.Format("Select * From {0} Where {1} = {2}", "D01T", "D01000", DBTableSQLBase.SetDBString(inPrimaryKey)),
                inConnection, Creator));
        }

        public static TBLINIStore GetTBLINIStore(string inPrimaryKey, DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLINIStore(DBTableSQLBase.GetTBL(
                string.Format("Select * From {0} Where {1} = {2}", "D01T", "D01000", DBTableSQLBase.SetDBString(inPrimaryKey)),
                inConnection, Creator, inCommandTimeout));
        }

        public static TBLINIStore GetTBLINIStoreWithLock(string inPrimaryKey, DBConnectionBase inConnection)
        {
            if (!inConnection.InTransaction)
                throw new UserException("Transaction Error");

            // UPDLOCK holds the row until the transaction ends, which is why a transaction is
            // required above.
            return doGetTBLINIStore(DBTableSQLBase.GetTBL(
                string.Format("Select * From {0} with (UPDLOCK) Where {1} = {2}", "D01T", "D01000", DBTableSQLBase.SetDBString(inPrimaryKey)),
                inConnection, Creator));
        }

        public static TBLINIStore GetTBLINIStoreWithLock(string inPrimaryKey, DBConnectionBase inConnection, int inCommandTimeout)
        {
            if (!inConnection.InTransaction)
                throw new UserException("Transaction Error");

            return doGetTBLINIStore(DBTableSQLBase.GetTBL(
                string.Format("Select * From {0} with (UPDLOCK) Where {1} = {2}", "D01T", "D01000", DBTableSQLBase.SetDBString(inPrimaryKey)),
                inConnection, Creator, inCommandTimeout));
        }

        /// <summary>
        /// The row number and offset are passed through to GetTBL for paging.
        /// </summary>
        public static TBLINIStore[] GetTBLINIStoresPage(string inSelect, int inRowNumber, int inOffset, DBConnectionBase inConnection)
        {
            return doGetTBLINIStores(DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, Creator));
        }

        public static TBLINIStore[] GetTBLINIStoresPage(string inSelect, int inRowNumber, int inOffset, DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLINIStores(DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, Creator, inCommandTimeout));
        }

        private static TBLINIStore[] doGetTBLINIStores(DBTableBase[] inTableBases)
        {
            List<TBLINIStore> tList = new List<TBLINIStore>();
            foreach (DBTableBase tTable in inTableBases)
            {
                tList.Add((TBLINIStore)tTable);
            }
            return tList.ToArray();
        }

        private static TBLINIStore doGetTBLINIStore(DBTableBase[] inTableBases)
        {
            // Zero rows or more than one row both give null.
            if (inTableBases.Length == 1)
                return (TBLINIStore)inTableBases[0];

            return null;
        }

        private static TBLINIStore Creator(DBReaderBase inReader)
        {
            return new TBLINIStore(inReader);
        }

        private static string EscapeSQL(string inValue)
        {
            // A null value stays null, and string.Format renders null as empty, so the query
            // compares against ''.
            return inValue == null ? null : inValue.Replace("'", "''");
        }
    }
}
