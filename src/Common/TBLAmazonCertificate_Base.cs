/*
 * Maps one row of table B01T to an object and builds the INSERT, UPDATE and DELETE text for it.
 * The Information column is left to a subclass, which fills it through the empty GetValue,
 * SetValue and ClearValue hooks. Every constructor first hands the three SQL builders, ClearRecord
 * and RecoverMethod to SetInterface from DBTableSQL. Each SQL builder calls GetValue, then copies
 * the update count and both times into the Recover fields before changing them, so RecoverMethod
 * can put them back. A record is loaded from a DBReaderBase, from a Base64Extension string or from
 * a copy fetched by the Refresh methods, and every one of these paths ends in SetValue.
 */
using System;

using lorrevia.com.Bridge.DB;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// T_AmazonCertificateテーブルへのアクセスクラス Baseはコードジェネレーターによって自動生成されます。
    /// 独自の実装はTBLAmazonCertificateクラスにて行います。
    /// </summary>
    public class TBLAmazonCertificate_Base : DBTableSQL
    {
        #region Recover
        /// <summary>
        /// The Recover fields hold the update count and the two times as they were just before the
        /// last InsertSQL, UpdateSQL or DeleteSQL call, and RecoverMethod copies them back.
        /// </summary>
        private int m_RecoverUpCount;
        private UTCDateTime m_RecoverCreateDate;
        private UTCDateTime m_RecoverUpDateDate;
        #endregion

        #region Field
        /// <summary>
        /// Primary key in column B01000. ClearRecord sets it to a new GUID, and it has no public
        /// setter, so it changes only through SetRecord, SetRefresh or the EncodedObject setter.
        /// </summary>
        private string m_AmazonCertificateID;
        private string m_AccessKeyID;
        private string m_SecretAccessKey;
        private string m_OwnerID;
        /// <summary>
        /// Packed text of the subclass values. The subclass writes it through the protected
        /// Information property in GetValue and reads it back in SetValue.
        /// </summary>
        private string m_Information;
        private UTCDateTime m_CreateTime;
        private UTCDateTime m_UpdateTime;
        /// <summary>
        /// Row version used for optimistic locking. UpdateSQL and DeleteSQL match the stored value
        /// in their WHERE clause.
        /// </summary>
        private int m_UpdateCount;
        #endregion

        #region Creator
        /// <summary>
        /// 新規にインスタンスを生成する時に使用
        /// </summary>
        public TBLAmazonCertificate_Base()
        {
            // SetInterface runs before Clear so the delegates are registered first. The same two
            // calls open each constructor.
            SetInterface(InsertSQL, UpdateSQL, DeleteSQL, ClearRecord, RecoverMethod);
            Clear();
        }

        /// <summary>
        /// DBReaderから読み込んだ値からインスタンスを生成する時に使用
        /// </summary>
        /// <param name="inReader">DB読み込みクラスのインスタンス</param>
        public TBLAmazonCertificate_Base(DBReaderBase inReader)
            : base(inReader)
        {
            SetInterface(InsertSQL, UpdateSQL, DeleteSQL, ClearRecord, RecoverMethod);
            Clear();
            // SetRecord runs after Clear, so each value read from the reader replaces a default,
            // and the SetValue call at its end sees the loaded Information.
            SetRecord(inReader);
        }
        #endregion

        #region Method
        /// <summary>
        /// 規定値
        /// </summary>
        protected virtual void ClearRecord()
        {
            // Each call draws a new GUID, so a new instance already has its primary key before
            // InsertSQL writes it.
            m_AmazonCertificateID = GUID.GetGUID();
            m_AccessKeyID = string.Empty;
            m_SecretAccessKey = string.Empty;
            m_OwnerID = string.Empty;
            m_Information = string.Empty;

            // InsertSQL overwrites both of these times with the current time.
            m_CreateTime = UTCDateTime.InitialDateTime;
            m_UpdateTime = UTCDateTime.InitialDateTime;
            m_UpdateCount = 0;

            // ClearValue runs last so that a subclass resets its decoded values together with the
            // base fields.
            ClearValue();
        }

        /// <summary>
        /// SQLの生成
        /// </summary>
        /// <returns>SQL文</returns>
        protected virtual string InsertSQL()
        {
            // GetValue runs first so the Information column holds the subclass values as they are
            // when the SQL is built.
            GetValue();
            // This snapshot is what RecoverMethod restores, which takes the count and both times
            // back to their pre-insert values.
            m_RecoverUpCount = m_UpdateCount;
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
            
            m_CreateTime = UTCDateTime.NowDateTime;
            // UpdateTime is a separate copy of CreateTime, so a new row starts with equal times.
            // The update count is inserted unchanged, which is 0 for a cleared instance.
            m_UpdateTime = new UTCDateTime(m_CreateTime.DateTime);
            
            return "INSERT INTO B01T " +
                "(B01000" +
                ",B01001" +
                ",B01002" +
                ",B01101" +
                ",B01801" +
                ",B01901" +
                ",B01902" +
                ",B01903" +
                ") VALUES (" +
                SetDBString(m_AmazonCertificateID) + "," +
                SetDBString(m_AccessKeyID) + "," +
                SetDBString(m_SecretAccessKey) + "," +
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
            // The old count is kept before it is raised. Example: for a row read at count 3, the
            // SQL sets B01903=4 WHERE B01903 = 3. If another writer has already moved the row to
            // 4, no row matches.
            m_RecoverUpCount = m_UpdateCount;
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);

            m_UpdateCount++;
            // Only UpdateTime moves here; CreateTime is written back as it was loaded.
            m_UpdateTime = UTCDateTime.NowDateTime;

            return "UPDATE B01T" + 
                " SET B01001=" + SetDBString(m_AccessKeyID) +
                ",B01002=" + SetDBString(m_SecretAccessKey) +
                ",B01101=" + SetDBString(m_OwnerID) +
                ",B01801=" + SetDBString(m_Information) +
                ",B01901=" + SetDBUTCDateTime(m_CreateTime) +
                ",B01902=" + SetDBUTCDateTime(m_UpdateTime) +
                ",B01903=" + SetDBInt(m_UpdateCount) +                
                " WHERE B01000 = " + SetDBString(m_AmazonCertificateID) +
                " AND B01903 = " + SetDBInt(m_RecoverUpCount);
        }

        /// <summary>
        /// SQLの生成
        /// </summary>
        /// <returns>SQL文</returns>
        protected virtual string DeleteSQL()
        {
            // Takes the same snapshot as the other builders. The WHERE clause matches the count
            // held before this call, so a row that was changed elsewhere is not deleted.
            GetValue();
            m_RecoverUpCount = m_UpdateCount;
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);

            // The raised count is not part of the DELETE text and only changes the in-memory
            // value; m_RecoverUpCount still holds the earlier one.
            m_UpdateCount++;

            return "DELETE FROM B01T " + 
                " WHERE B01000 = " + SetDBString(m_AmazonCertificateID) +
                " AND B01903 = " + SetDBInt(m_RecoverUpCount);
        }

        /// <summary>
        /// Valueを取り出す
        /// </summary>
        /// <param name="inReader">DB読み込みクラスのインスタンス</param>
        protected virtual void SetRecord(DBReaderBase inReader)
        {
            // Columns are read by name, so the order of the reads does not matter. The names must
            // match those used in InsertSQL and UpdateSQL.
            m_AmazonCertificateID = inReader.GetDBString("B01000");
            m_AccessKeyID = inReader.GetDBString("B01001");
            m_SecretAccessKey = inReader.GetDBString("B01002");
            m_OwnerID = inReader.GetDBString("B01101");
            m_Information = inReader.GetDBString("B01801");
            m_CreateTime = inReader.GetDBUTCDateTime("B01901");
            m_UpdateTime = inReader.GetDBUTCDateTime("B01902");
            m_UpdateCount = inReader.GetDBInt("B01903");
            
            // SetValue runs after Information is loaded so the subclass can decode it.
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
            // Only the count and the two times are restored. The key, the other columns and
            // Information keep any changes made since.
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
            TBLAmazonCertificate tTBLAmazonCertificate;
            // The fresh copy is fetched by primary key through TBLAmazonCertificate. A missing row
            // throws here, unlike in RefreshWithCheck, which returns false.
            tTBLAmazonCertificate = TBLAmazonCertificate.GetTBLAmazonCertificate(m_AmazonCertificateID, inConnection);
            if (tTBLAmazonCertificate == null)
            {
                throw new UserException("Refresh Error -- Data Not Found");
            }
            SetRefresh(tTBLAmazonCertificate);
        }

        /// <summary>
        /// DBから再度instanceの状態を取得　レコードをロックして取得
        /// </summary>
        /// <param name="inConnection">コネクション</param>
        public virtual void RefreshWithLock(DBConnectionBase inConnection)
        {
            TBLAmazonCertificate tTBLAmazonCertificate;
            // Works like Refresh, but fetches through GetTBLAmazonCertificateWithLock.
            tTBLAmazonCertificate = TBLAmazonCertificate.GetTBLAmazonCertificateWithLock(m_AmazonCertificateID, inConnection);
            if (tTBLAmazonCertificate == null)
            {
                throw new UserException("Refresh Error -- Data Not Found");
            }
            SetRefresh(tTBLAmazonCertificate);
        }

        /// <summary>
        /// DBから再度instanceの状態を取得　楽観的ロックで更新回数を比較
        /// </summary>
        /// <param name="inConnection">コネクション</param>
        /// <returns>リフレッシュの成否</returns>
        public virtual bool RefreshWithCheck(DBConnectionBase inConnection)
        {
            TBLAmazonCertificate tTBLAmazonCertificate;
            // Returns false both when the row is gone and when its count differs, and in either
            // case leaves this instance unchanged. Example: this instance holds count 2 and the
            // row now holds 3, so the method returns false and the local edits stay.
            tTBLAmazonCertificate = TBLAmazonCertificate.GetTBLAmazonCertificate(m_AmazonCertificateID, inConnection);
            if (tTBLAmazonCertificate == null)
            {
                return false;
            }

            if (m_UpdateCount != tTBLAmazonCertificate.UpdateCount)
            {
                return false;
            }
            SetRefresh(tTBLAmazonCertificate);
            return true;
        }

        /// <summary>
        /// DBから再度instanceの状態を取得　レコードをロックして取得　楽観ロック
        /// </summary>
        /// <param name="inConnection">コネクション</param>
        /// <returns>リフレッシュの成否</returns>
        public virtual bool RefreshWithLockCheck(DBConnectionBase inConnection)
        {
            TBLAmazonCertificate tTBLAmazonCertificate;
            // Combines the locked fetch of RefreshWithLock with the count check of
            // RefreshWithCheck.
            tTBLAmazonCertificate = TBLAmazonCertificate.GetTBLAmazonCertificateWithLock(m_AmazonCertificateID, inConnection);
            if (tTBLAmazonCertificate == null)
            {
                return false;
            }

            if (m_UpdateCount != tTBLAmazonCertificate.UpdateCount)
            {
                return false;
            }
            SetRefresh(tTBLAmazonCertificate);
            return true;
        }

        /// <summary>
        /// リフレッシュ時の値のセット
        /// </summary>
        /// <param name="inTBLAmazonCertificate">値の取得元</param>
        private void SetRefresh(TBLAmazonCertificate inTBLAmazonCertificate)
        {
            // Each stored column is copied from the fetched instance through its properties.
            // SetValue then decodes Information again for this instance.
            m_AmazonCertificateID = inTBLAmazonCertificate.AmazonCertificateID;
            m_AccessKeyID = inTBLAmazonCertificate.AccessKeyID;
            // The secret key comes through the SecretAccessKey_OldVersion property of the fetched
            // instance.
            m_SecretAccessKey = inTBLAmazonCertificate.SecretAccessKey_OldVersion;
            m_OwnerID = inTBLAmazonCertificate.OwnerID;
            m_Information = inTBLAmazonCertificate.Information;
            m_CreateTime = inTBLAmazonCertificate.CreateTime;
            m_UpdateTime = inTBLAmazonCertificate.UpdateTime;
            m_UpdateCount = inTBLAmazonCertificate.UpdateCount;
            SetValue();
        }

        #endregion

        #region EncodedObject
        /// <summary>
        /// エンコードされた文字列からインスタンスを生成する時に使用
        /// </summary>
        /// <param name="inEncodedObject">エンコードされた文字列</param>
        public TBLAmazonCertificate_Base(string inEncodedObject)
        {
            SetInterface(InsertSQL, UpdateSQL, DeleteSQL, ClearRecord, RecoverMethod);
            Clear();
            // The same SetInterface and Clear calls run first as in the other constructors. The
            // string is expected in the form the EncodedObject getter returns.
            SetRecord(inEncodedObject);
        }

        /// <summary>
        /// Reading the property serializes the whole record, including Information after GetValue.
        /// Assigning it overwrites each field, the key too.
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

            // Eight items sit in fixed positions, and SetRecord reads them back by the same
            // indexes, so the two lists must change together.
            BSTRX content = new BSTRX(8);
            content[0] = m_AmazonCertificateID;
            content[1] = m_AccessKeyID;
            content[2] = m_SecretAccessKey;
            content[3] = m_OwnerID;
            content[4] = m_Information;
            // Times are stored as the SaveDateTimeWithMillisec text and parsed back by the
            // UTCDateTime string constructor in SetRecord.
            content[5] = m_CreateTime.SaveDateTimeWithMillisec;
            content[6] = m_UpdateTime.SaveDateTimeWithMillisec;
            content[7] = m_UpdateCount.ToString();
            return content.Base64Extension;
        }

        private void SetRecord(string inBase64)
        {
            // The input must be in Base64Extension form, the same style GetRecord returns.
            BSTRX content = new BSTRX(inBase64, BSTRX.StringStyle.Base64Extension);
            m_AmazonCertificateID = content[0];
            m_AccessKeyID = content[1];
            m_SecretAccessKey = content[2];
            m_OwnerID = content[3];
            m_Information = content[4];
            m_CreateTime = new UTCDateTime(content[5]);
            m_UpdateTime = new UTCDateTime(content[6]);
            // int.Parse throws a FormatException if item 7 is not an integer. By then the earlier
            // fields have already been overwritten.
            m_UpdateCount = int.Parse(content[7]);
            // SetValue runs last, as on the reader path, so the subclass decodes the Information
            // just restored.
            SetValue();
        }
        #endregion

        #region "プロパティー"
        /// <summary>
        /// AmazonCertificateID
        /// </summary>
        public virtual string AmazonCertificateID
        {
            get
            {
                return m_AmazonCertificateID;
            }
        }

        /// <summary>
        /// AccessKeyID
        /// </summary>
        public virtual string AccessKeyID
        {
            get
            {
                return m_AccessKeyID;
            }
            set
            {
                m_AccessKeyID = value;
            }
        }

        /// <summary>
        /// SecretAccessKey
        /// </summary>
        public virtual string SecretAccessKey_OldVersion
        {
            get
            {
                return m_SecretAccessKey;
            }
            set
            {
                m_SecretAccessKey = value;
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
            // Protected, so only the class hierarchy reads or writes the packed text. SetRefresh
            // also reads it from the fetched instance.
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
            // CreateTime, UpdateTime and UpdateCount have no setters. They change only through the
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
