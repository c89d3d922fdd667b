/*
 * Maps one D11T row onto eight private fields and generates the INSERT, UPDATE and DELETE
 * statements for it. The update-count column D11903 serves as an optimistic concurrency check.
 * Each constructor registers InsertSQL, UpdateSQL, DeleteSQL, ClearRecord and RecoverMethod as
 * callbacks with the DBTableSQL base, then fills the fields from defaults, a reader row or an
 * encoded string. Every SQL builder first calls GetValue so a subclass can push its own state into
 * the base fields. It then saves the update count and both timestamps into the m_Recover fields
 * before changing them, and RecoverMethod copies those saved values back. SetValue, GetValue and
 * ClearValue are empty hooks for subclasses to override.
 */
namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    ///		TBLMemoStore_Base の概要の説明です
    /// </summary>
    public class TBLMemoStore_Base : lorrevia.com.Bridge.DB.DBTableSQL
    {
        /// <summary>
        /// These three fields hold the update count and timestamps as they were before the last SQL
        /// builder ran. Only RecoverMethod reads them, to undo the in-memory changes after a
        /// rollback.
        /// </summary>
        private int m_RecoverUpCount;
        private UTCDateTime m_RecoverCreateDate;
        private UTCDateTime m_RecoverUpDateDate;

        private string m_MemoID;
        private string m_OwnerID;
        private UseTypeCode m_UseType;
        private UTCDateTime m_ExpireTime;
        private string m_MemoData;
        private UTCDateTime m_CreateTime;
        private UTCDateTime m_UpdateTime;
        /// <summary>
        /// Row version: written to D11903 and compared in the WHERE clause of every UPDATE and
        /// DELETE.
        /// </summary>
        private int m_UpdateCount;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TBLMemoStore_Base()
            : base()
        {
            // Registers the five callbacks with the DBTableSQL base. Each constructor repeats this
            // registration, so any new constructor must do the same.
            SetInterface(new lorrevia.com.Bridge.DB.DBTableBase.DBCallBackDelegate(this.InsertSQL),
                new lorrevia.com.Bridge.DB.DBTableBase.DBCallBackDelegate(this.UpdateSQL),
                new lorrevia.com.Bridge.DB.DBTableBase.DBCallBackDelegate(this.DeleteSQL),
                new lorrevia.com.Bridge.DB.DBTableBase.ClearCallBackDelegate(this.ClearRecord),
                new lorrevia.com.Bridge.DB.DBTableBase.RecoverCallBackDelegate(this.RecoverMethod));

            this.Clear();
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TBLMemoStore_Base(lorrevia.com.Bridge.DB.DBReaderBase inReader)
            : base(inReader)
        {
            SetInterface(new lorrevia.com.Bridge.DB.DBTableBase.DBCallBackDelegate(this.InsertSQL),
                new lorrevia.com.Bridge.DB.DBTableBase.DBCallBackDelegate(this.UpdateSQL),
                new lorrevia.com.Bridge.DB.DBTableBase.DBCallBackDelegate(this.DeleteSQL),
                new lorrevia.com.Bridge.DB.DBTableBase.ClearCallBackDelegate(this.ClearRecord),
                new lorrevia.com.Bridge.DB.DBTableBase.RecoverCallBackDelegate(this.RecoverMethod));

            // The fields are cleared first, and SetRecord then overwrites all eight from the
            // reader's columns.
            this.Clear();

            SetRecord(inReader);
        }

        #region ClearRecord
        /// <summary>
        /// Recordのクリア
        /// </summary>
        protected virtual void ClearRecord()
        {
            // Defaults for a new record are empty strings, use type DIRMemoStore, an expiry of
            // MaxDateTime, initial timestamps and an update count of 0. That count of 0 is what a
            // later INSERT writes.
            m_MemoID = string.Empty;
            m_OwnerID = string.Empty;
            m_UseType = UseTypeCode.DIRMemoStore;
            m_ExpireTime = UTCDateTime.MaxDateTime;
            m_MemoData = string.Empty;
            m_CreateTime = UTCDateTime.InitialDateTime;
            m_UpdateTime = UTCDateTime.InitialDateTime;
            m_UpdateCount = 0;

            // Runs last so a subclass clears its own fields after the base fields are reset.
            ClearValue();
        }
        #endregion

        #region InsertSQL
        /// <summary>
        /// Recordを-INSERT-して成功した場合の内部項目変更
        /// </summary>
        protected virtual string InsertSQL()
        {
            // GetValue runs first so that subclass state is copied into the base fields before
            // they are written out.
            GetValue();

            // Saves the pre-insert values so RecoverMethod can put them back if the insert is
            // rolled back.
            m_RecoverUpCount = m_UpdateCount; // 更新回数
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
            // Both timestamps get the same instant. The update count is not incremented, so a
            // fresh record goes in with D11903 = 0.
            m_CreateTime = UTCDateTime.NowDateTime;
            m_UpdateTime = new UTCDateTime(m_CreateTime.DateTime);

            // The column list and the VALUES list must stay in the same order. Each column matches
            // the field SetRecord reads it into.
            return "INSERT INTO D11T (D11000,D11001,D11101,D11201,D11301,D11901,D11902,D11903) VALUES (" + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(m_MemoID) + "," + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(m_OwnerID) + "," + ((int)m_UseType).ToString() + "," + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBUTCDateTime(m_ExpireTime) + "," + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(m_MemoData) + "," + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBUTCDateTime(m_CreateTime) + "," + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBUTCDateTime(m_UpdateTime) + "," + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBInt(m_UpdateCount) + ")";
        }
        #endregion

        #region UpdateSQL
        /// <summary>
        /// Recordを-UPDATE-して成功した場合の内部項目変更
        /// </summary>
        protected virtual string UpdateSQL()
        {
            GetValue();

            m_RecoverUpCount = m_UpdateCount; // 更新回数
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
            // Increments the count. For a record loaded with count 3, the statement sets D11903=4
            // and only matches WHERE D11903=3. If another writer has already moved the row to 4,
            // no row is updated.
            m_UpdateCount = ++m_UpdateCount;
            // CreateTime is written back unchanged; only UpdateTime moves to now.
            m_UpdateTime = UTCDateTime.NowDateTime;

            // D11000 is the row key and is not in the SET list, so changing MemoID makes this
            // statement target a different row.
            return "UPDATE D11T SET D11001=" + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(m_OwnerID) + ",D11101=" + ((int)m_UseType).ToString() + ",D11201=" + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBUTCDateTime(m_ExpireTime) + ",D11301=" + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(m_MemoData) + ",D11901=" + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBUTCDateTime(m_CreateTime) + ",D11902=" + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBUTCDateTime(m_UpdateTime) + ",D11903=" + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBInt(m_UpdateCount) + " WHERE " + "D11000" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(m_MemoID) + " AND " + "D11903" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBInt(m_RecoverUpCount);
        }
        #endregion

        #region DeleteSQL
        /// <summary>
        /// Recordを-DELETE-して成功した場合の内部項目変更
        /// </summary>
        protected virtual string DeleteSQL()
        {
            GetValue();

            m_RecoverUpCount = m_UpdateCount; // 更新回数
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
            // The count is incremented in memory even though the row is removed. The WHERE clause
            // still uses the saved pre-delete count, so a record at count 5 deletes only WHERE
            // D11903=5.
            m_UpdateCount = ++m_UpdateCount;

            return "DELETE FROM D11T  WHERE " + "D11000" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(m_MemoID) + " AND " + "D11903" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBInt(m_RecoverUpCount);
        }
        #endregion

        #region SetRecord
        /// <summary>
        /// DBReaderのレコードから情報を取得
        /// </summary>
        protected virtual void SetRecord(lorrevia.com.Bridge.DB.DBReaderBase inReader)
        {
            // This column-to-field mapping must stay in step with InsertSQL, UpdateSQL and the
            // encoded GetRecord/SetRecord pair.
            m_MemoID = inReader.GetDBString("D11000");
            m_OwnerID = inReader.GetDBString("D11001");
            // The stored integer is cast straight to UseTypeCode without checking that it is a
            // defined member.
            m_UseType = (UseTypeCode)(inReader.GetDBInt("D11101"));
            m_ExpireTime = inReader.GetDBUTCDateTime("D11201");
            m_MemoData = inReader.GetDBString("D11301");
            m_CreateTime = inReader.GetDBUTCDateTime("D11901");
            m_UpdateTime = inReader.GetDBUTCDateTime("D11902");
            m_UpdateCount = inReader.GetDBInt("D11903");

            // Runs last so a subclass derives its own fields from the freshly read base fields.
            SetValue();
        }
        #endregion

        #region SetValue
        /// <summary>
        /// Baseからの情報をChip環境にセットする。
        /// </summary>
        protected virtual void SetValue()
        {
            // 呼び出し元のためにあるので特にしない
        }
        #endregion

        #region GetValue
        /// <summary>
        /// Chip環境からの情報をBaseにセットする。
        /// </summary>
        protected virtual void GetValue()
        {
            // 呼び出し元のためにあるので特にしない
        }
        #endregion

        #region ClearValue
        /// <summary>
        /// Chip環境の情報をすべてクリアーする。
        /// </summary>
        protected virtual void ClearValue()
        {
            // 呼び出し元のためにあるので特にしない
        }
        #endregion

        #region RecoverMethod
        /// <summary>
        /// 内部項目クリア(rollback時に呼ばれる)
        /// 本メソッドでの項目復元は現在のところ必須である。
        /// </summary>
        protected virtual void RecoverMethod()
        {
            // Only the update count and the two timestamps are restored. ID, owner, use type,
            // expiry and memo data keep whatever values the caller set before the failed
            // statement.
            m_UpdateCount = m_RecoverUpCount; // 更新回数
            m_UpdateTime = new UTCDateTime(m_RecoverUpDateDate.DateTime);
            m_CreateTime = new UTCDateTime(m_RecoverCreateDate.DateTime);
        }
        #endregion

        #region "TBLMemoStore ReFresh"
        /// <summary>
        /// ReFresh
        /// </summary>
        public virtual void Refresh(lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            // Reloads by the current MemoID. If that key has no row, or more than one,
            // GetTBLMemoStore returns null and this throws.
            TBLMemoStore tTBLMemoStore = TBLMemoStore.GetTBLMemoStore(m_MemoID, inConnection);
            if (tTBLMemoStore == null)
            {
                throw new UserException("Refresh Error -- Data Not Found");
            }
            SetRefresh(tTBLMemoStore);
        }
        /// <summary>
        /// ReFreshWithLock
		/// 呼び出し元内でTransactionが必要
        /// </summary>
        public virtual void RefreshWithLock(lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            // GetTBLMemoStoreWithLock throws UserException unless a transaction is open, and the
            // UPDLOCK it takes stays held until that transaction ends.
            TBLMemoStore tTBLMemoStore = TBLMemoStore.GetTBLMemoStoreWithLock(m_MemoID, inConnection);
            if (tTBLMemoStore == null)
            {
                throw new UserException("Refresh Error -- Data Not Found");
            }
            SetRefresh(tTBLMemoStore);
        }
        /// <summary>
        /// ReFreshWithCheck
        /// </summary>
        public virtual bool RefreshWithCheck(lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            TBLMemoStore tTBLMemoStore = TBLMemoStore.GetTBLMemoStore(m_MemoID, inConnection);
            if (tTBLMemoStore == null)
            {
                return false;
            }

            // A different update count means the row changed since this instance was loaded. The
            // method then returns false and leaves every field as it was.
            if (m_UpdateCount != tTBLMemoStore.UpdateCount)
            {
                return false;
            }

            SetRefresh(tTBLMemoStore);
            return true;
        }
        /// <summary>
        /// RefreshWithLockCheck
		/// 呼び出し元内でTransactionが必要
        /// </summary>
        public virtual bool RefreshWithLockCheck(lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            TBLMemoStore tTBLMemoStore = TBLMemoStore.GetTBLMemoStoreWithLock(m_MemoID, inConnection);
            if (tTBLMemoStore == null)
            {
                return false;
            }

            // Same check as RefreshWithCheck, but the row is read with UPDLOCK, which stays held
            // for the rest of the transaction.
            if (m_UpdateCount != tTBLMemoStore.UpdateCount)
            {
                return false;
            }

            SetRefresh(tTBLMemoStore);
            return true;
        }

        /// <summary>
        /// Copies all eight fields from the freshly read instance, then calls SetValue so subclass
        /// fields are rebuilt from them.
        /// </summary>
        private void SetRefresh(TBLMemoStore inTBLMemoStore)
        {
            m_MemoID = inTBLMemoStore.MemoID;
            m_OwnerID = inTBLMemoStore.OwnerID;
            m_UseType = inTBLMemoStore.UseType;
            m_ExpireTime = inTBLMemoStore.ExpireTime;
            m_MemoData = inTBLMemoStore.MemoData;
            m_CreateTime = inTBLMemoStore.CreateTime;
            m_UpdateTime = inTBLMemoStore.UpdateTime;
            m_UpdateCount = inTBLMemoStore.UpdateCount;
            SetValue();
        }
        #endregion
        ///<summary>
        /// コンストラクタ
        /// </summary>
        public TBLMemoStore_Base(string inEncodedObject)
            : base()
        {
            // Uses the parameterless base constructor, then decodes the string through the private
            // SetRecord(string), not the reader overload.
            SetInterface(new lorrevia.com.Bridge.DB.DBTableBase.DBCallBackDelegate(this.InsertSQL),
                new lorrevia.com.Bridge.DB.DBTableBase.DBCallBackDelegate(this.UpdateSQL),
                new lorrevia.com.Bridge.DB.DBTableBase.DBCallBackDelegate(this.DeleteSQL),
                new lorrevia.com.Bridge.DB.DBTableBase.ClearCallBackDelegate(this.ClearRecord),
                new lorrevia.com.Bridge.DB.DBTableBase.RecoverCallBackDelegate(this.RecoverMethod));

            this.Clear();

            this.SetRecord(inEncodedObject);
        }

        #region EncodedObject
        /// <summary>
        /// エンコードされたオブジェクトの取得
        /// インスタンスの取得が可能
        /// </summary>
        public virtual string EncodedObject
        {
            get
            {
                // Reading this property calls GetValue first, so subclass state is included in the
                // encoded text.
                return GetRecord();
            }
            set
            {
                SetRecord(value);
            }
        }

        private string GetRecord()
        {
            GetValue();

            // Eight slots in fixed order: ID, owner, use type as integer text, expiry, data,
            // create time, update time and count. SetRecord(string) reads the same positions, so
            // both methods must change together.
            BSTRX tBSTRX = new BSTRX(8);
            tBSTRX[0] = m_MemoID;
            tBSTRX[1] = m_OwnerID;
            tBSTRX[2] = System.Convert.ToString((int)(m_UseType));
            // Timestamps are saved with milliseconds, so they round-trip without losing sub-second
            // precision.
            tBSTRX[3] = m_ExpireTime.SaveDateTimeWithMillisec;
            tBSTRX[4] = m_MemoData;
            tBSTRX[5] = m_CreateTime.SaveDateTimeWithMillisec;
            tBSTRX[6] = m_UpdateTime.SaveDateTimeWithMillisec;
            tBSTRX[7] = m_UpdateCount.ToString();
            return tBSTRX.Base64Extension;
        }
        private void SetRecord(string inBase64)
        {
            // Expects text in the Base64Extension style that GetRecord produces.
            BSTRX tBSTRX = new BSTRX(inBase64, BSTRX.StringStyle.Base64Extension);
            m_MemoID = tBSTRX[0];
            m_OwnerID = tBSTRX[1];
            // int.Parse throws a FormatException if slot 2 or slot 7 does not hold an integer
            // string.
            m_UseType = (UseTypeCode)(int.Parse(tBSTRX[2]));
            m_ExpireTime = new UTCDateTime(tBSTRX[3]);
            m_MemoData = tBSTRX[4];
            m_CreateTime = new UTCDateTime(tBSTRX[5]);
            m_UpdateTime = new UTCDateTime(tBSTRX[6]);
            m_UpdateCount = int.Parse(tBSTRX[7]);

            SetValue();
        }
        #endregion

        #region Property Fields
        /// <summary>
        /// METHOD DESCRIPTION - MemoID
        /// </summary>
        public virtual string MemoID
        {
            // MemoID is the key used by the refresh methods and in the WHERE clause of UPDATE and
            // DELETE.
            set
            {
                m_MemoID = value;
            }
            get
            {
                return m_MemoID;
            }
        }
        /// <summary>
        /// METHOD DESCRIPTION - OwnerID
        /// </summary>
        public virtual string OwnerID
        {
            set
            {
                m_OwnerID = value;
            }
            get
            {
                return m_OwnerID;
            }
        }
        /// <summary>
        /// METHOD DESCRIPTION - UseType(PRIVATE)
        /// </summary>
        public virtual UseTypeCode UseType
        {
            set
            {
                m_UseType = value;
            }
            get
            {
                return m_UseType;
            }
        }
        /// <summary>
        /// METHOD DESCRIPTION - ExpireTime(PRIVATE)
        /// </summary>
        public virtual UTCDateTime ExpireTime
        {
            set
            {
                m_ExpireTime = value;
            }
            get
            {
                return m_ExpireTime;
            }
        }
        /// <summary>
        /// METHOD DESCRIPTION - MemoData(PRIVATE)
        /// </summary>
        public virtual string MemoData
        {
            set
            {
                m_MemoData = value;
            }
            get
            {
                return m_MemoData;
            }
        }
        /// <summary>
        /// METHOD DESCRIPTION - CreateTime(READONLY)
        /// </summary>
        public virtual UTCDateTime CreateTime
        {
            // There is no setter here. CreateTime, UpdateTime and UpdateCount change only through
            // record loading, the SQL builders, RecoverMethod and the refresh methods.
            get
            {
                return m_CreateTime;
            }
        }
        /// <summary>
        /// METHOD DESCRIPTION - UpdateTime(READONLY)
        /// </summary>
        public virtual UTCDateTime UpdateTime
        {
            get
            {
                return m_UpdateTime;
            }
        }
        /// <summary>
        /// METHOD DESCRIPTION - UpdateCount(READONLY)
        /// </summary>
        public virtual int UpdateCount
        {
            get
            {
                return m_UpdateCount;
            }
        }
        #endregion
    }
}
