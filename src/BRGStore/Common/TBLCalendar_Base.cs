/*
 * Holds one T01T calendar record in memory and builds the SQL that writes it back. The
 * constructors register InsertSQL, UpdateSQL, DeleteSQL, ClearRecord and RecoverMethod with the
 * DB.DBTableSQL base via SetInterface, clear the fields, then optionally load them from a reader
 * or an encoded string. Each SQL builder calls the GetValue hook, backs up the update count and
 * both timestamps, then stamps new values, and RecoverMethod restores those backups. Updates and
 * deletes match the old update count in their WHERE clause, and the Refresh methods reload the row
 * by key through TBLCalendar. Derived classes plug in extra data through the SetValue, GetValue
 * and ClearValue hooks.
 */
namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// Field-to-column map: m_CalendarID is T01000 (the key), m_CalendarCD is T01001,
    /// m_CalendarName is T01002, m_OwnerID is T01100, m_CreateTime is T01901, m_UpdateTime is
    /// T01902 and m_UpdateCount is T01903. The three m_Recover fields are in-memory backups only
    /// and are never written to a column.
    /// </summary>
    public class TBLCalendar_Base : DB.DBTableSQL
    {
        /// <summary>
        /// 1つ前の更新回数
        /// </summary>
        int m_RecoverUpCount;

        /// <summary>
        /// 1つ前のデータ作成日時
        /// </summary>
        UTCDateTime m_RecoverCreateDate;

        /// <summary>
        /// 1つ前のデータ更新日時
        /// </summary>
        UTCDateTime m_RecoverUpDateDate;

        /// <summary>
        /// T01000 : カレンダーID
        /// </summary>
        string m_CalendarID;

        /// <summary>
        /// T01001 : カレンダーコード
        /// </summary>
        string m_CalendarCD;

        /// <summary>
        /// T01002 : カレンダー名称
        /// </summary>
        string m_CalendarName;

        /// <summary>
        /// T01100 : オーナーID
        /// </summary>
        string m_OwnerID;

        /// <summary>
        /// T01901 : データ作成日時
        /// </summary>
        UTCDateTime m_CreateTime;

        /// <summary>
        /// T01902 : データ更新日時
        /// </summary>
        UTCDateTime m_UpdateTime;

        /// <summary>
        /// T01903 : データ更新回数
        /// </summary>
        int m_UpdateCount;
        #region -- Constructor --

        /// <summary>
        /// パラメータがないデフォルトコンストラクタ
        /// </summary>
        public TBLCalendar_Base()
            : base()
        {
            // The five delegates are how the DB.DBTableSQL base reaches this class's SQL builders
            // and its clear and recover logic; they are registered before Clear runs.
            SetInterface(
                    new DB.DBTableBase.DBCallBackDelegate(this.InsertSQL),
                    new DB.DBTableBase.DBCallBackDelegate(this.UpdateSQL),
                    new DB.DBTableBase.DBCallBackDelegate(this.DeleteSQL),
                    new DB.DBTableBase.ClearCallBackDelegate(this.ClearRecord),
                    new DB.DBTableBase.RecoverCallBackDelegate(this.RecoverMethod)
                    );
            // Clear runs after registration; ClearRecord, the clear callback registered above,
            // sets a key from GUID.GetGUID, empty strings, InitialDateTime for both times and an
            // update count of 0.
            Clear();
        }

        /// <summary>
        /// DataReaderを引数に持つコンストラクタ
        /// </summary>
        /// <param name="inReader">TBLCalendarオブジェクトのデータを保管しているDataReader</param>
        public TBLCalendar_Base(DB.DBReaderBase inReader)
            : base(inReader)
        {
            // Same registration as the default constructor; base(inReader) has already run by this
            // point, and the callbacks are in place before any field is loaded below.
            SetInterface(
                    new DB.DBTableBase.DBCallBackDelegate(this.InsertSQL),
                    new DB.DBTableBase.DBCallBackDelegate(this.UpdateSQL),
                    new DB.DBTableBase.DBCallBackDelegate(this.DeleteSQL),
                    new DB.DBTableBase.ClearCallBackDelegate(this.ClearRecord),
                    new DB.DBTableBase.RecoverCallBackDelegate(this.RecoverMethod)
                    );
            // Clear runs before SetRecord, so the values from the row, not the cleared defaults,
            // are what remain.
            Clear();
            // Reads the seven columns of the reader's current row, then calls SetValue for derived
            // data.
            SetRecord(inReader);
        }

        #endregion

        #region -- プロパティやメソッドのオーバーライドバーチャル --

        /// <summary>
        /// クリアメソッド
        /// </summary>
        protected virtual void ClearRecord()
        {
            // Each cleared record gets a new key from GUID.GetGUID. CalendarID has no setter, so
            // this method, SetRecord and SetRefresh are the only places it changes.
            m_CalendarID = GUID.GetGUID();
            m_CalendarCD = string.Empty;
            m_CalendarName = string.Empty;
            m_OwnerID = string.Empty;
            // UTCDateTime.InitialDateTime marks both timestamps as not yet set; InsertSQL replaces
            // them with the current time.
            m_CreateTime = UTCDateTime.InitialDateTime;
            m_UpdateTime = UTCDateTime.InitialDateTime;
            // InsertSQL writes the count as it is and does not increment it, so a cleared record
            // is inserted with T01903 = 0.
            m_UpdateCount = 0;


            // Derived classes reset their own extended values here, after the base columns.
            ClearValue();
        }

        /// <summary>
        /// データベースに登録するSQLを作成するメソッド
        /// </summary>
        /// <returns>SQL文</returns>
        protected virtual string InsertSQL()
        {
            // GetValue comes first so that a derived class can copy its extended data into base
            // fields before they are read into the SQL text.
            GetValue();

            // 更新回数のバックアップを保持する
            m_RecoverUpCount = m_UpdateCount;

            // 作成日のバックアップを保持する
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);

            // 更新日のバックアップを保持する
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);

            // 作成日の更新
            m_CreateTime = UTCDateTime.NowDateTime;

            // 更新日の更新
            m_UpdateTime = new UTCDateTime(m_CreateTime.DateTime);

            // Column order matches value order. CalendarName alone is written with
            // SetDBBase64ExtensionString, and SetRecord reads it back with
            // GetDBBase64ExtensionString. UpdateCount is inserted unchanged.
            return "INSERT INTO T01T "
                + "(T01000"
                + ",T01001"
                + ",T01002"
                + ",T01100"
                + ",T01901"
                + ",T01902"
                + ",T01903"
                + ") VALUES ("
                + DB.DBTableSQLBase.SetDBString(m_CalendarID)
                + "," + DB.DBTableSQLBase.SetDBString(m_CalendarCD)
                + "," + DB.DBTableSQLBase.SetDBBase64ExtensionString(m_CalendarName)
                + "," + DB.DBTableSQLBase.SetDBString(m_OwnerID)
                + "," + DB.DBTableSQLBase.SetDBUTCDateTime(m_CreateTime)
                + "," + DB.DBTableSQLBase.SetDBUTCDateTime(m_UpdateTime)
                + "," + DB.DBTableSQLBase.SetDBInt(m_UpdateCount)
                + ")";
        }

        /// <summary>
        /// データベースを更新するSQLを作成するメソッド
        /// </summary>
        /// <returns>SQL文</returns>
        protected virtual string UpdateSQL()
        {
            // Same GetValue-then-backup order as InsertSQL, so RecoverMethod can return the count
            // and timestamps to their values from before this call.
            GetValue();

            // 更新回数のバックアップを保持する
            m_RecoverUpCount = m_UpdateCount;

            // 作成日のバックアップを保持する
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);

            // 更新日のバックアップを保持する
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);

            // Optimistic concurrency: the new count is written while the WHERE clause below
            // matches the old one. Example: a record loaded with T01903 = 3 produces SET T01903 =
            // 4 WHERE T01903 = 3; if another writer already moved it to 4, no row matches and
            // nothing changes.
            m_UpdateCount += 1;
            // Only the update time is restamped; the create time is written back as it was loaded.
            m_UpdateTime = UTCDateTime.NowDateTime;

            // CalendarID is the row key; this statement only uses it in the WHERE clause and never
            // changes it.
            return "UPDATE T01T SET "
                + "T01001=" + DB.DBTableSQLBase.SetDBString(m_CalendarCD)
                + ",T01002=" + DB.DBTableSQLBase.SetDBBase64ExtensionString(m_CalendarName)
                + ",T01100=" + DB.DBTableSQLBase.SetDBString(m_OwnerID)
                + ",T01901=" + DB.DBTableSQLBase.SetDBUTCDateTime(m_CreateTime)
                + ",T01902=" + DB.DBTableSQLBase.SetDBUTCDateTime(m_UpdateTime)
                + ",T01903=" + DB.DBTableSQLBase.SetDBInt(m_UpdateCount)
                + " WHERE T01000 = " + DB.DBTableSQLBase.SetDBString(m_CalendarID)
                + " AND T01903 = " + DB.DBTableSQLBase.SetDBInt(m_RecoverUpCount)
                ;
        }

        /// <summary>
        /// データベースからレコードを削除するSQLを作成するメソッド
        /// </summary>
        /// <returns>SQL文</returns>
        protected virtual string DeleteSQL()
        {
            // Same backup order as the other builders, so RecoverMethod can restore the count and
            // timestamps to their values from before this call.
            GetValue();

            // 更新回数のバックアップを保持する
            m_RecoverUpCount = m_UpdateCount;

            // 作成日のバックアップを保持する
            m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);

            // 更新日のバックアップを保持する
            m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);


            // The count is raised in memory while the WHERE clause uses the earlier value.
            // Example: a loaded count of 7 deletes only WHERE T01903 = 7 and leaves the object at
            // 8.
            m_UpdateCount += 1;

            return "DELETE FROM T01T "
                 + " WHERE T01000 = " + DB.DBTableSQLBase.SetDBString(m_CalendarID)
                 + " AND T01903 = " + DB.DBTableSQLBase.SetDBInt(m_RecoverUpCount)
                ;
        }

        /// <summary>
        /// DataReaderのレコードデータからクラスにデータをセットするメソッド
        /// </summary>
        /// <param name="inReader">DataReader</param>
        protected virtual void SetRecord(DB.DBReaderBase inReader)
        {
            // Column names here have to match the INSERT and UPDATE lists; T01002 is read with the
            // Base64Extension reader to mirror how it is written.
            m_CalendarID = inReader.GetDBString("T01000");
            m_CalendarCD = inReader.GetDBString("T01001");
            m_CalendarName = inReader.GetDBBase64ExtensionString("T01002");
            m_OwnerID = inReader.GetDBString("T01100");
            m_CreateTime = inReader.GetDBUTCDateTime("T01901");
            m_UpdateTime = inReader.GetDBUTCDateTime("T01902");
            m_UpdateCount = inReader.GetDBInt("T01903");
            // SetValue runs after all base fields are set, so a derived class sees the complete
            // row.
            SetValue();
        }

        /// <summary>
        /// 拡張プロパティへの値設定メソッド
        /// </summary>
        protected virtual void SetValue()
        {
        }

        /// <summary>
        /// クラスで拡張したプロパティの値を返却するメソッド
        /// </summary>
        protected virtual void GetValue()
        {
        }

        /// <summary>
        /// 拡張したプロパティのクリアメソッド
        /// </summary>
        protected virtual void ClearValue()
        {
        }

        /// <summary>
        /// リカバリーメソッド
        /// </summary>
        protected virtual void RecoverMethod()
        {
            // 更新回数をロールバックする
            m_UpdateCount = m_RecoverUpCount;
            // 更新時刻をロールバックする
            m_UpdateTime = new UTCDateTime(m_RecoverUpDateDate.DateTime);
            // 作成時刻をロールバックする
            m_CreateTime = new UTCDateTime(m_RecoverCreateDate.DateTime);
        }

        #endregion

        #region -- リフレッシュメソッド --

        /// <summary>
        /// 主キーで指定された当クラスのオブジェクトを検索し、
        /// 指定されたトランザクション上での最新のデータでリフレッシュするメソッド
        /// </summary>
        public virtual void Refresh(DB.DBConnectionBase inConnection)
        {
            // Reloads by the current CalendarID with a plain, unlocked key lookup; a missing row,
            // or a key that matches more than one row, comes back as null.
            var refresh = TBLCalendar.GetTBLCalendar(this.m_CalendarID, inConnection);

            if (null == refresh)
            {
                // Unlike RefreshWithCheck, a missing row is an error here, and the object is left
                // unchanged.
                throw new UserException("Refresh Error -- Data Not Found");
            }

            // Overwrites every column field, UpdateCount included, with the stored values and
            // discards unsaved local edits.
            SetRefresh(refresh);
        }

        /// <summary>
        /// 主キーで指定された当クラスのオブジェクトを検索し、
        /// 指定されたトランザクション上での最新のデータでリフレッシュするメソッド
        /// </summary>
        public virtual void RefreshWithLock(DB.DBConnectionBase inConnection)
        {
            // Goes through GetTBLCalendarWithLock, so it throws UserException when the connection
            // has no transaction, and otherwise keeps the row update-locked until that transaction
            // ends.
            var refresh = TBLCalendar.GetTBLCalendarWithLock(this.m_CalendarID, inConnection);

            if (null == refresh)
            {
                throw new UserException("Refresh Error -- Data Not Found");
            }

            SetRefresh(refresh);
        }

        /// <summary>
        /// 主キーで指定された当クラスのオブジェクトを検索し、
        /// 指定されたトランザクション上での最新のデータでリフレッシュするメソッド
        /// </summary>
        public virtual bool RefreshWithCheck(DB.DBConnectionBase inConnection)
        {
            // Returns false instead of throwing, and copies the stored values only when the stored
            // update count still equals this object's count.
            var refresh = TBLCalendar.GetTBLCalendar(this.m_CalendarID, inConnection);

            if (null == refresh)
            {
                return false;
            }

            // Example: this object holds count 5 and the stored row has 6, so the method returns
            // false and local fields, unsaved edits included, stay as they are; if both are 5, the
            // fields are reloaded and true is returned.
            if (this.m_UpdateCount != refresh.UpdateCount)
            {
                return false;
            }

            SetRefresh(refresh);
            return true;
        }

        /// <summary>
        /// 主キーで指定された当クラスのオブジェクトを検索し、
        /// 指定されたトランザクション上での最新のデータでリフレッシュするメソッド
        /// </summary>
        public virtual bool RefreshWithLockCheck(DB.DBConnectionBase inConnection)
        {
            // Locked form of RefreshWithCheck: it needs an open transaction because
            // GetTBLCalendarWithLock throws without one, and the UPDLOCK is taken even when the
            // count check then returns false.
            var refresh = TBLCalendar.GetTBLCalendarWithLock(this.m_CalendarID, inConnection);

            if (null == refresh)
            {
                return false;
            }

            if (this.m_UpdateCount != refresh.UpdateCount)
            {
                return false;
            }

            SetRefresh(refresh);
            return true;
        }

        /// <summary>
        /// リフレッシュクラス
        /// </summary>
        /// <param name="inTBLCalendar">TBLCalendar型のクラス</param>
        private void SetRefresh(TBLCalendar inTBLCalendar)
        {
            // Copies through the public getters of the reloaded object; SetValue at the end lets a
            // derived class rebuild its extended data from the copied base fields.
            m_CalendarID = inTBLCalendar.CalendarID;
            m_CalendarCD = inTBLCalendar.CalendarCD;
            m_CalendarName = inTBLCalendar.CalendarName;
            m_OwnerID = inTBLCalendar.OwnerID;
            m_CreateTime = inTBLCalendar.CreateTime;
            m_UpdateTime = inTBLCalendar.UpdateTime;
            m_UpdateCount = inTBLCalendar.UpdateCount;
            SetValue();
        }
        #endregion

        #region -- BASE64ENC対応 --

        /// <summary>
        /// BASE64まとめ版のコンストラクタ
        /// </summary>
        /// <param name="inEncodedObject">EncodedObject プロパティを参照してください。</param>
        public TBLCalendar_Base(
                        string inEncodedObject
        )
        {
            // Same registration and clearing as the other constructors, followed by loading from
            // the encoded string instead of a reader.
            SetInterface(
                    new DB.DBTableBase.DBCallBackDelegate(this.InsertSQL),
                    new DB.DBTableBase.DBCallBackDelegate(this.UpdateSQL),
                    new DB.DBTableBase.DBCallBackDelegate(this.DeleteSQL),
                    new DB.DBTableBase.ClearCallBackDelegate(this.ClearRecord),
                    new DB.DBTableBase.RecoverCallBackDelegate(this.RecoverMethod)
                    );
            Clear();
            // Fields are taken by position, so the string has to come from the EncodedObject
            // getter.
            SetRecord(inEncodedObject);
        }

        /// <summary>
        /// EncodedObject プロパティ
        /// </summary>
        public virtual string EncodedObject
        {
            // Assigning overwrites all seven column fields from an encoded string and runs
            // SetValue, just as the string constructor does.
            set
            {
                SetRecord(value);
            }
            get
            {
                // Reading runs GetValue first, so derived data is copied into base fields before
                // encoding.
                return GetRecord();
            }
        }

        /// <summary>
        /// BSTRXオブジェクトから文字列を取得するメソッド
        /// </summary>
        /// <returns>BSTRXオブジェクトから取得した文字列</returns>
        private string GetRecord()
        {
            GetValue();

            // Seven slots in fixed order: ID, code, name, owner, create time, update time and
            // update count. SetRecord(string) reads the same indexes, so changing one side without
            // the other breaks the round trip.
            var strings = new BSTRX(7);
            strings[0] = m_CalendarID;
            strings[1] = m_CalendarCD;
            strings[2] = m_CalendarName;
            strings[3] = m_OwnerID;
            // Timestamps travel as SaveDateTimeWithMillisec strings and are rebuilt with the
            // UTCDateTime string constructor in SetRecord.
            strings[4] = m_CreateTime.SaveDateTimeWithMillisec;
            strings[5] = m_UpdateTime.SaveDateTimeWithMillisec;
            // The count is stored as decimal text and read back with int.Parse.
            strings[6] = m_UpdateCount.ToString();

            return strings.Base64Extension;

        }

        /// <summary>
        /// 指定された文字をBSTRXオブジェクトに設定するメソッド
        /// </summary>
        /// <param name="inBase64">カレンダー情報のBSTRXオブジェクトの設定用文字列</param>
        private void SetRecord(string inBase64)
        {
            // Decodes with the same Base64Extension style that GetRecord encodes with.
            var strings = new BSTRX(inBase64, BSTRX.StringStyle.Base64Extension);


            m_CalendarID = strings[0];
            m_CalendarCD = strings[1];
            m_CalendarName = strings[2];
            m_OwnerID = strings[3];
            m_CreateTime = new UTCDateTime(strings[4]);
            m_UpdateTime = new UTCDateTime(strings[5]);
            // int.Parse throws for text that is not a valid int, and by then the six fields above
            // have already been overwritten.
            m_UpdateCount = int.Parse(strings[6]);
            SetValue();
        }
        #endregion


        /// <summary>
        /// T01000 : カレンダーID
        /// </summary>
        public virtual string CalendarID
        {
            // Read-only from outside: the key comes from ClearRecord, SetRecord or SetRefresh and
            // is used in every UPDATE, DELETE and refresh lookup.
            get
            {
                return m_CalendarID;
            }
        }

        /// <summary>
        /// T01001 : カレンダーコード
        /// </summary>
        public virtual string CalendarCD
        {
            get
            {
                return m_CalendarCD;
            }
            // Setters change memory only; the value is written by the next INSERT or UPDATE
            // statement built from this object.
            set
            {
                m_CalendarCD = value;
            }
        }

        /// <summary>
        /// T01002 : カレンダー名称
        /// </summary>
        public virtual string CalendarName
        {
            get
            {
                return m_CalendarName;
            }
            // Stored in T01002 with Base64Extension encoding, unlike the other string columns.
            set
            {
                m_CalendarName = value;
            }
        }

        /// <summary>
        /// T01100 : オーナーID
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
        /// T01901 : データ作成日時
        /// </summary>
        public virtual UTCDateTime CreateTime
        {
            // CreateTime, UpdateTime and UpdateCount have no setters; only the SQL builders,
            // RecoverMethod and the load paths change them.
            get
            {
                return m_CreateTime;
            }
        }

        /// <summary>
        /// T01902 : データ更新日時
        /// </summary>
        public virtual UTCDateTime UpdateTime
        {
            get
            {
                return m_UpdateTime;
            }
        }

        /// <summary>
        /// T01903 : データ更新回数
        /// </summary>
        public virtual int UpdateCount
        {
            get
            {
                return m_UpdateCount;
            }
        }

    }
}
