/*
 * Maps one row of table B02T to an object and builds its INSERT, UPDATE and DELETE text, with
 * optimistic locking on the update count in column B02903. DisplayName is written through
 * ConvertMethod.String2Base64Extension_UTF8_Sort and read back with Base64Extension2String. The
 * Information column is produced and decoded by a subclass through the GetValue, SetValue and
 * ClearValue hooks. Each SQL builder calls GetValue, copies the count and both times into the
 * Recover fields and then changes them, so RecoverMethod can restore them. Records load from a
 * DBReaderBase, a Base64Extension string or a copy fetched through TBLAzureApplication by the
 * Refresh methods, and every load ends in SetValue.
 */
using System;

using lorrevia.com.Bridge.DB;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// T_AzureApplicationテーブルへのアクセスクラス Baseはコードジェネレーターによって自動生成されます。
    /// 独自の実装はTBLAzureApplicationクラスにて行います。
    /// </summary>
    public class TBLAzureApplication_Base : DBTableSQL
    {
        #region Recover
        /// <summary>
        /// Snapshot of the count and both times taken by each SQL builder before it changes them;
        /// RecoverMethod copies these values back.
        /// </summary>
        private int m_RecoverUpCount;
        private UTCDateTime m_RecoverCreateDate;
        private UTCDateTime m_RecoverUpDateDate;
        #endregion

        #region Field
        /// <summary>
        /// Primary key in column B02000. ClearRecord sets it to a new GUID, and there is no public
        /// setter. TBLAzureApplication also uses it in both encryption keys.
        /// </summary>
        private string m_AzureApplicationID;
        /// <summary>
        /// Held in memory as plain text. Only the B02001 column holds the converted form.
        /// </summary>
        private string m_DisplayName;
        private string m_OwnerID;
        private string m_Information;
        private UTCDateTime m_CreateTime;
        private UTCDateTime m_UpdateTime;
        private int m_UpdateCount;
        #endregion

        #region Creator
        /// <summary>
        /// 新規にインスタンスを生成する時に使用
        /// </summary>
        public TBLAzureApplication_Base()
        {
            // Delegates are registered before Clear in each constructor.
            SetInterface(InsertSQL, UpdateSQL, DeleteSQL, ClearRecord, RecoverMethod);
            Clear();
        }

        /// <summary>
        /// DBReaderから読み込んだ値からインスタンスを生成する時に使用
        /// </summary>
        /// <param name="inReader">DB読み込みクラスのインスタンス</param>
        public TBLAzureApplication_Base(DBReaderBase inReader)
            : base(inReader)
        {
            SetInterface(InsertSQL, UpdateSQL, DeleteSQL, ClearRecord, RecoverMethod);
            Clear();
            // Loading after Clear means each column read here replaces a default. The SetValue
            // call at the end decodes Information through the subclass override.
            SetRecord(inReader);
        }
        #endregion

        #region Method
        /// <summary>
        /// 規定値
        /// </summary>
        protected virtual void ClearRecord()
        {
            // A new GUID on every clear gives a new record its key before insert. Because the
            // subclass encryption keys use this ID, they differ per record.
            m_AzureApplicationID = GUID.GetGUID();
            m_DisplayName = string.Empty;
            m_OwnerID = string.Empty;
            m_Information = string.Empty;

            m_CreateTime = UTCDateTime.InitialDateTime;
            m_UpdateTime = UTCDateTime.InitialDateTime;
            m_UpdateCount = 0;

            // The subclass ClearValue runs last and empties its decoded values.
            ClearValue();
        }

        /// <summary>
        /// SQLの生成
        /// </summary>
        /// <returns>SQL文</returns>
        protected virtual string InsertSQL()
        {
            // GetValue packs the subclass values into Information before the INSERT text reads
            // m_Information.
            GetValue();
            m_RecoverUpCount = m_UpdateCount;
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
            
            // Both times are set to the same moment on insert, and the count is written as it
            // stands, 0 for a cleared record.
            m_CreateTime = UTCDateTime.NowDateTime;
            m_UpdateTime = new UTCDateTime(m_CreateTime.DateTime);
            
            return "INSERT INTO B02T " +
                "(B02000" +
                ",B02001" +
                ",B02101" +
                ",B02801" +
                ",B02901" +
                ",B02902" +
                ",B02903" +
                ") VALUES (" +
                SetDBString(m_AzureApplicationID) + "," +
                SetDBString(ConvertMethod.String2Base64Extension_UTF8_Sort(m_DisplayName)) + "," +
                SetDBString(m_OwnerID) + "," +
                SetDBString(m_Information) + "," +
                SetDBUTCDateTime(m_CreateTime) + "," +                
                SetDBUTCDateTime(m_UpdateTime) + "," +
                SetDBInt(m_UpdateCount) + ")";
        }

        /// <summary>
        /// SQLの生成
        /// </summary>
        /// <returns>SQL文</returns>
        protected virtual string UpdateSQL()
        {
            GetValue();
            // The pre-update count is kept for the WHERE clause. Example: a record loaded at count
            // 0 writes B02903=1 WHERE B02903 = 0, so a second writer that still holds count 0
            // matches no row after the first succeeds.
            m_RecoverUpCount = m_UpdateCount;
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);

            m_UpdateCount++;
            // CreateTime is written back unchanged; only UpdateTime is set to now.
            m_UpdateTime = UTCDateTime.NowDateTime;

            return "UPDATE B02T" + 
                " SET B02001=" + SetDBString(ConvertMethod.String2Base64Extension_UTF8_Sort(m_DisplayName)) +
                ",B02101=" + SetDBString(m_OwnerID) +
                ",B02801=" + SetDBString(m_Information) +
                ",B02901=" + SetDBUTCDateTime(m_CreateTime) +
                ",B02902=" + SetDBUTCDateTime(m_UpdateTime) +
                ",B02903=" + SetDBInt(m_UpdateCount) +                
                " WHERE B02000 = " + SetDBString(m_AzureApplicationID) +
                " AND B02903 = " + SetDBInt(m_RecoverUpCount);
        }

        /// <summary>
        /// SQLの生成
        /// </summary>
        /// <returns>SQL文</returns>
        protected virtual string DeleteSQL()
        {
            // The DELETE matches both the key and the count held before this call, so it does not
            // remove a row that someone else has changed since it was loaded.
            GetValue();
            m_RecoverUpCount = m_UpdateCount;
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);

            // The raised count is not part of the DELETE text; the earlier value stays in
            // m_RecoverUpCount for RecoverMethod.
            m_UpdateCount++;

            return "DELETE FROM B02T " + 
                " WHERE B02000 = " + SetDBString(m_AzureApplicationID) +
                " AND B02903 = " + SetDBInt(m_RecoverUpCount);
        }

        /// <summary>
        /// Valueを取り出す
        /// </summary>
        /// <param name="inReader">DB読み込みクラスのインスタンス</param>
        protected virtual void SetRecord(DBReaderBase inReader)
        {
            // Column names here must match those in InsertSQL and UpdateSQL.
            m_AzureApplicationID = inReader.GetDBString("B02000");
            // Reverses the conversion applied to DisplayName in InsertSQL and UpdateSQL.
            m_DisplayName = ConvertMethod.Base64Extension2String(inReader.GetDBString("B02001"));
            m_OwnerID = inReader.GetDBString("B02101");
            m_Information = inReader.GetDBString("B02801");
            m_CreateTime = inReader.GetDBUTCDateTime("B02901");
            m_UpdateTime = inReader.GetDBUTCDateTime("B02902");
            m_UpdateCount = inReader.GetDBInt("B02903");
            
            // Runs after Information is set so the subclass can unpack it.
            SetValue();
        }

        /// <summary>
        /// InformationからValue等の変更
        /// </summary>
        protected virtual void SetValue() { }

        /// <summary>
        /// ValueからInformation等の変更
        /// </summary>
        /// <remarks>SQLの生成・エンコードの前に実行されます。</remarks>
        protected virtual void GetValue() { }

        /// <summary>
        /// Valueを解釈した変数を初期化
        /// </summary>
        protected virtual void ClearValue() { }

        /// <summary>
        /// 参照設定を戻す
        /// </summary>
        protected virtual void RecoverMethod()
        {
            // Only the count and the two times are put back. DisplayName, OwnerID and Information
            // keep any changes made since.
            m_UpdateCount = m_RecoverUpCount;
            m_UpdateTime = new UTCDateTime(m_RecoverUpDateDate.DateTime);
            m_CreateTime = new UTCDateTime(m_RecoverCreateDate.DateTime);
        }

        /// <summary>
        /// DBから再度instanceの状態を取得
        /// </summary>
        /// <param name="inConnection">コネクション</param>
        public virtual void Refresh(DBConnectionBase inConnection)
        {
            TBLAzureApplication tTBLAzureApplication;
            // Fetches a fresh copy by key through TBLAzureApplication. A missing row throws a
            // UserException rather than returning.
            tTBLAzureApplication = TBLAzureApplication.GetTBLAzureApplication(m_AzureApplicationID, inConnection);
            if (tTBLAzureApplication == null)
            {
                throw new UserException("Refresh Error -- Data Not Found");
            }
            SetRefresh(tTBLAzureApplication);
        }

        /// <summary>
        /// DBから再度instanceの状態を取得　レコードをロックして取得
        /// </summary>
        /// <param name="inConnection">コネクション</param>
        public virtual void RefreshWithLock(DBConnectionBase inConnection)
        {
            TBLAzureApplication tTBLAzureApplication;
            // Fetches through GetTBLAzureApplicationWithLock, which throws a UserException outside
            // a transaction and locks the row with UPDLOCK.
            tTBLAzureApplication = TBLAzureApplication.GetTBLAzureApplicationWithLock(m_AzureApplicationID, inConnection);
            if (tTBLAzureApplication == null)
            {
                throw new UserException("Refresh Error -- Data Not Found");
            }
            SetRefresh(tTBLAzureApplication);
        }

        /// <summary>
        /// DBから再度instanceの状態を取得　楽観的ロックで更新回数を比較
        /// </summary>
        /// <param name="inConnection">コネクション</param>
        /// <returns>リフレッシュの成否</returns>
        public virtual bool RefreshWithCheck(DBConnectionBase inConnection)
        {
            TBLAzureApplication tTBLAzureApplication;
            // Returns false both when the row is gone and when its count differs, and this
            // instance is then left untouched. Example: this instance holds count 1 and the row
            // holds 2, so the method returns false.
            tTBLAzureApplication = TBLAzureApplication.GetTBLAzureApplication(m_AzureApplicationID, inConnection);
            if (tTBLAzureApplication == null)
            {
                return false;
            }

            if (m_UpdateCount != tTBLAzureApplication.UpdateCount)
            {
                return false;
            }
            SetRefresh(tTBLAzureApplication);
            return true;
        }

        /// <summary>
        /// DBから再度instanceの状態を取得　レコードをロックして取得　楽観ロック
        /// </summary>
        /// <param name="inConnection">コネクション</param>
        /// <returns>リフレッシュの成否</returns>
        public virtual bool RefreshWithLockCheck(DBConnectionBase inConnection)
        {
            TBLAzureApplication tTBLAzureApplication;
            // Locked fetch plus count check, so outside a transaction this also throws rather than
            // returning false.
            tTBLAzureApplication = TBLAzureApplication.GetTBLAzureApplicationWithLock(m_AzureApplicationID, inConnection);
            if (tTBLAzureApplication == null)
            {
                return false;
            }

            if (m_UpdateCount != tTBLAzureApplication.UpdateCount)
            {
                return false;
            }
            SetRefresh(tTBLAzureApplication);
            return true;
        }

        /// <summary>
        /// リフレッシュ時の値のセット
        /// </summary>
        /// <param name="inTBLAzureApplication">値の取得元</param>
        private void SetRefresh(TBLAzureApplication inTBLAzureApplication)
        {
            // Copies each column from the fetched instance through its properties. DisplayName is
            // already plain text there, having been converted when that instance was read.
            m_AzureApplicationID = inTBLAzureApplication.AzureApplicationID;
            m_DisplayName = inTBLAzureApplication.DisplayName;
            m_OwnerID = inTBLAzureApplication.OwnerID;
            // Information is protected, but this code can read it through the TBLAzureApplication
            // reference, which is a subclass of this class.
            m_Information = inTBLAzureApplication.Information;
            m_CreateTime = inTBLAzureApplication.CreateTime;
            m_UpdateTime = inTBLAzureApplication.UpdateTime;
            m_UpdateCount = inTBLAzureApplication.UpdateCount;
            SetValue();
        }

        #endregion

        #region EncodedObject
        /// <summary>
        /// エンコードされた文字列からインスタンスを生成する時に使用
        /// </summary>
        /// <param name="inEncodedObject">エンコードされた文字列</param>
        public TBLAzureApplication_Base(string inEncodedObject)
        {
            // Same SetInterface and Clear calls as the other constructors, then the string
            // replaces every field.
            SetInterface(InsertSQL, UpdateSQL, DeleteSQL, ClearRecord, RecoverMethod);
            Clear();
            SetRecord(inEncodedObject);
        }

        /// <summary>
        /// The getter runs GetValue and serializes the record; the setter overwrites each field,
        /// including the key, and then runs SetValue.
        /// </summary>
        public virtual string EncodedObject
        {
            set
            {
                SetRecord(value);
            }
            get
            {
                return GetRecord();
            }
        }

        private string GetRecord()
        {
            GetValue();

            // Seven items by index, which SetRecord reads back in the same order. Adding a field
            // means changing both methods.
            BSTRX content = new BSTRX(7);
            content[0] = m_AzureApplicationID;
            // DisplayName goes in as plain text. Only the SQL columns use the converted form.
            content[1] = m_DisplayName;
            content[2] = m_OwnerID;
            content[3] = m_Information;
            content[4] = m_CreateTime.SaveDateTimeWithMillisec;
            content[5] = m_UpdateTime.SaveDateTimeWithMillisec;
            content[6] = m_UpdateCount.ToString();
            return content.Base64Extension;
        }

        private void SetRecord(string inBase64)
        {
            BSTRX content = new BSTRX(inBase64, BSTRX.StringStyle.Base64Extension);
            m_AzureApplicationID = content[0];
            // Taken as stored, with no conversion, matching GetRecord.
            m_DisplayName = content[1];
            m_OwnerID = content[2];
            m_Information = content[3];
            m_CreateTime = new UTCDateTime(content[4]);
            m_UpdateTime = new UTCDateTime(content[5]);
            // A non-integer item 6 makes int.Parse throw after the earlier fields are already
            // replaced.
            m_UpdateCount = int.Parse(content[6]);
            SetValue();
        }
        #endregion

        #region "プロパティー"
        /// <summary>
        /// AzureApplicationID
        /// </summary>
        public virtual string AzureApplicationID
        {
            get
            {
                return m_AzureApplicationID;
            }
        }

        /// <summary>
        /// DisplayName
        /// </summary>
        public virtual string DisplayName
        {
            // DisplayName can be set freely; the conversion happens only when SQL is built.
            get
            {
                return m_DisplayName;
            }
            set
            {
                m_DisplayName = value;
            }
        }

        /// <summary>
        /// OwnerID
        /// </summary>
        public virtual string OwnerID
        {
            get
            {
                return m_OwnerID;
            }
            set
            {
                m_OwnerID = value;
            }
        }

        /// <summary>
        /// Information
        /// </summary>
        protected virtual string Information
        {
            // Protected, so only the class hierarchy reads or writes the packed text.
            // TBLAzureApplication sets it in GetValue and reads it in SetValue.
            get
            {
                return m_Information;
            }
            set
            {
                m_Information = value;
            }
        }

        /// <summary>
        /// CreateTime
        /// </summary>
        public virtual UTCDateTime CreateTime
        {
            // CreateTime, UpdateTime and UpdateCount are read-only. They change only through the
            // SQL builders, RecoverMethod and the load paths.
            get
            {
                return m_CreateTime;
            }
        }

        /// <summary>
        /// UpdateTime
        /// </summary>
        public virtual UTCDateTime UpdateTime
        {
            get
            {
                return m_UpdateTime;
            }
        }

        /// <summary>
        /// UpdateCount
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
