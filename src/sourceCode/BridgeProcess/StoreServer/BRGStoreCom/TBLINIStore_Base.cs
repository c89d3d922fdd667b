/*
 * Maps one D01T row onto properties and gives DBTableSQL insert, update, delete, clear and recover
 * callbacks through SetInterface. Each SQL builder first calls the GetValue hook and snapshots
 * UpdateCount and both timestamps into the Recover fields, then advances them. RecoverMethod puts
 * the snapshot back. Update and delete match both the ID and the UpdateCount the object was loaded
 * with, so a row changed elsewhere since loading is not touched. Objects can be built from a
 * reader, refreshed by ID, or round-tripped through a nine-field BSTRX Base64Extension string.
 */
using System;
using System.Linq;
using lorrevia.com.Bridge.DB;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// This class is BRG_Data_Table
    /// </summary>
    public class TBLINIStore_Base : DBTableSQL
    {
        /// <summary>
        /// Snapshot written by each SQL builder before it changes the counter and times;
        /// RecoverMethod restores from it.
        /// </summary>
        private int RecoverUpCount;
        private UTCDateTime RecoverCreateDate;
        private UTCDateTime RecoverUpDateDate;

        /// <summary>
        /// Reset by Refresh
        /// </summary>
        public TBLINIStore_Base()
        {
            // Callbacks are registered before Clear, so Clear can reach ClearRecord and set every
            // field to its default.
            SetInterface(InsertSQL, UpdateSQL, DeleteSQL, ClearRecord, RecoverMethod);
            Clear();
        }
        /// <summary>
        /// Set to Localfield by DBReader
        /// </summary>
        public TBLINIStore_Base(DBReaderBase inReader) 
            : base(inReader)
        {
            SetInterface(InsertSQL, UpdateSQL, DeleteSQL, ClearRecord, RecoverMethod);
            Clear();
            // Defaults, including a freshly generated ID, are set first and then overwritten by
            // the row's values.
            SetRecord(inReader);
        }
        /// <summary>
        /// Clear to local-field appropiate value
        /// </summary>
        protected virtual void ClearRecord()
        {
            // Every clear generates a new ID, so a cleared object no longer refers to its old row.
            INIStoreID = GUID.GetGUID();
            OwnerID = string.Empty;
            INIStoreCD = string.Empty;
            INIStoreName = string.Empty;
            MaxGenCount = 0;
            CurrentINIDataID = string.Empty;
            CreateTime = UTCDateTime.InitialDateTime;
            UpdateTime = UTCDateTime.InitialDateTime;
            UpdateCount = 0;
            // ClearValue runs last so a subclass can replace the defaults above, such as
            // MaxGenCount.
            ClearValue();
        }
        /// <summary>
        /// Insert SQL 
        /// </summary>
        protected virtual string InsertSQL()
        {
            // GetValue runs first so subclass normalization is reflected in the SQL.
            GetValue();
            RecoverUpCount = UpdateCount;
            RecoverCreateDate = new UTCDateTime(CreateTime.DateTime);
            RecoverUpDateDate = new UTCDateTime(UpdateTime.DateTime);
            // On insert, create and update times are set to the same instant. UpdateCount is
            // written unchanged, which is 0 for a freshly cleared object.
            CreateTime = UTCDateTime.NowDateTime ;
            UpdateTime = new UTCDateTime(CreateTime.DateTime);
            return @"INSERT INTO D01T (" +
                      "D01000" +
                      ",D01001"+
                      ",D01101"+
                      ",D01201"+
                      ",D01301"+
                      ",D01302"+
                      ",D01901"+
                      ",D01902"+
                      ",D01903" +
                      ") VALUES (" +
                        SetDBString(INIStoreID) + "," + 
                        SetDBString(OwnerID) + "," + 
                        SetDBString(INIStoreCD) + "," + 
                        SetDBBase64ExtensionString_UNICODE(INIStoreName) + "," + 
                        SetDBInt(MaxGenCount) + "," + 
                        SetDBString(CurrentINIDataID) + "," + 
                        SetDBUTCDateTime(CreateTime) + "," +
                        SetDBUTCDateTime(UpdateTime) + "," + 
                        SetDBInt(UpdateCount) + ")";
        }
        /// <summary>
        /// Update SQL 
        /// </summary>
        protected virtual string UpdateSQL()
        {
            GetValue();
            RecoverUpCount = UpdateCount;
            RecoverCreateDate = new UTCDateTime(CreateTime.DateTime);
            RecoverUpDateDate = new UTCDateTime(UpdateTime.DateTime);
            // Example: loaded with count 3, the SQL sets D01903 = 4 WHERE D01903 = 3. If another
            // writer has already moved the row to 4, no row matches.
            UpdateCount++;
            UpdateTime = UTCDateTime.NowDateTime;
            return @"UPDATE D01T SET D01001=" + SetDBString(OwnerID) + 
                      ",D01101=" + SetDBString(INIStoreCD) + 
                      ",D01201=" + SetDBBase64ExtensionString_UNICODE(INIStoreName) + 
                      ",D01301=" + SetDBInt(MaxGenCount) + 
                      ",D01302=" + SetDBString(CurrentINIDataID) + 
                      ",D01901=" + SetDBUTCDateTime(CreateTime) + 
                      ",D01902=" + SetDBUTCDateTime(UpdateTime) + 
                      ",D01903=" + SetDBInt(UpdateCount) +
                      " WHERE D01000 = " + SetDBString(INIStoreID) +
                      " AND D01903 = " + SetDBInt(RecoverUpCount);
        }
        /// <summary>
        /// Delete SQL 
        /// </summary>
        protected virtual string DeleteSQL()
        {
            GetValue();
            RecoverUpCount = UpdateCount;
            RecoverCreateDate = new UTCDateTime(CreateTime.DateTime);
            RecoverUpDateDate = new UTCDateTime(UpdateTime.DateTime);
            // Delete also matches the previous count, so a row changed since loading is not
            // deleted.
            UpdateCount++;
            return @"DELETE FROM D01T " +
                      " WHERE D01000 = " + SetDBString(INIStoreID) +
                      " AND D01903 = " + SetDBInt(RecoverUpCount);
        }
        /// <summary>
        /// Set from DBReader
        /// </summary>
        protected virtual void SetRecord(DBReaderBase inReader)
        {
            INIStoreID = inReader.GetDBString("D01000");
            OwnerID = inReader.GetDBString("D01001");
            INIStoreCD = inReader.GetDBString("D01101");
            // The name is stored Base64Extension-encoded and decoded here; the insert and update
            // SQL encode it the same way.
            INIStoreName = inReader.GetDBBase64ExtensionString("D01201");
            MaxGenCount = inReader.GetDBInt("D01301");
            CurrentINIDataID = inReader.GetDBString("D01302");
            CreateTime = inReader.GetDBUTCDateTime("D01901");
            UpdateTime = inReader.GetDBUTCDateTime("D01902");
            UpdateCount = inReader.GetDBInt("D01903");
            // SetValue runs only after every column is loaded, so a subclass hook sees the
            // complete record.
            SetValue();
        }
        /// <summary>
        /// SetRecord Calback
        /// </summary>
        protected virtual void SetValue() { }
        /// <summary>
        /// InsertSQL Callback
        /// </summary>
        protected virtual void GetValue() { }
        /// <summary>
        /// ClearRecord Callback
        /// </summary>
        protected virtual void ClearValue() { }
        /// <summary>
        /// Recover Method
        /// </summary>
        protected virtual void RecoverMethod()
        {
            // Restores the counter and times from the snapshot taken by the last SQL builder.
            UpdateCount = RecoverUpCount;
            UpdateTime = new UTCDateTime(RecoverUpDateDate.DateTime);
            CreateTime = new UTCDateTime(RecoverCreateDate.DateTime);
        }
        /// <summary>
        /// rereash from DB
        /// </summary>
        public virtual void Refresh(DBConnectionBase inConnection)
        {
            // Reloads by ID without a lock and throws if the row no longer exists.
            TBLINIStore tCurrentData = TBLINIStore.GetTBLINIStore(INIStoreID, inConnection);
            if (tCurrentData == null)
            {
                throw new UserException("Refresh Error -- Data Not Found");
            }
            else
            {
                SetRefresh(tCurrentData);
            }
        }
        /// <summary>
        /// set data from DB
        /// </summary>
        private void SetRefresh(TBLINIStore inTBLINIStore)
        {
            INIStoreID = inTBLINIStore.INIStoreID;
            OwnerID = inTBLINIStore.OwnerID;
            INIStoreCD = inTBLINIStore.INIStoreCD;
            INIStoreName = inTBLINIStore.INIStoreName;
            MaxGenCount = inTBLINIStore.MaxGenCount;
            CurrentINIDataID = inTBLINIStore.CurrentINIDataID;
            CreateTime = inTBLINIStore.CreateTime;
            UpdateTime = inTBLINIStore.UpdateTime;
            UpdateCount = inTBLINIStore.UpdateCount;
            // The same SetValue hook runs as on a database load.
            SetValue();
        }
        /// <summary>
        /// Recover from outer Source 
        /// </summary>
        public TBLINIStore_Base(string inEncodedObject)
        {
            // Same setup as the other constructors, then the fields are decoded from the string.
            SetInterface(InsertSQL, UpdateSQL, DeleteSQL, ClearRecord, RecoverMethod);
            Clear();
            SetRecord(inEncodedObject);
        }
        /// <summary>
        /// Object 再生成元Strring
        /// </summary>
        public virtual string EncodedObject
        {
            // Reading encodes the current fields; assigning decodes a string back into them.
            get { return GetRecord(); }
            set { SetRecord(value); }
        }
        /// <summary>
        /// Get strings from local-field
        /// </summary>
        private string GetRecord()
        {
            GetValue();
            // Nine slots whose order must match the string SetRecord below.
            BSTRX tBSTRX = new BSTRX(9);
            tBSTRX[0] = INIStoreID;
            tBSTRX[1] = OwnerID;
            tBSTRX[2] = INIStoreCD;
            // The name is encoded on its own before going into the container.
            tBSTRX[3] = ConvertMethod.String2Base64Extension(INIStoreName);
            tBSTRX[4] = MaxGenCount.ToString();
            tBSTRX[5] = CurrentINIDataID;
            tBSTRX[6] = CreateTime.SaveDateTimeWithMillisec;
            tBSTRX[7] = UpdateTime.SaveDateTimeWithMillisec;
            tBSTRX[8] = UpdateCount.ToString();
            return tBSTRX.Base64Extension;
        }
        /// <summary>
        /// Set strings to local-field
        /// </summary>
        private void SetRecord(string inBase64)
        {
            // A malformed count or limit makes int.Parse throw partway through, leaving the
            // earlier fields already overwritten.
            BSTRX tBSTRX = new BSTRX(inBase64, BSTRX.StringStyle.Base64Extension);
            INIStoreID = tBSTRX[0];
            OwnerID = tBSTRX[1];
            INIStoreCD = tBSTRX[2];
            INIStoreName = ConvertMethod.Base64Extension2String(tBSTRX[3]);
            MaxGenCount = int.Parse(tBSTRX[4]);
            CurrentINIDataID = tBSTRX[5];
            CreateTime = new UTCDateTime(tBSTRX[6]);
            UpdateTime = new UTCDateTime(tBSTRX[7]);
            UpdateCount = int.Parse(tBSTRX[8]);
            SetValue();
        }
        /// <summary>
        /// 初期化処理String
        /// </summary>
        public virtual string INIStoreID { get; private set; }
        /// <summary>
        /// 初期化処理String
        /// </summary>
        public virtual string OwnerID { get; internal set; }
        /// <summary>
        /// 初期化処理String
        /// </summary>
        public virtual string INIStoreCD { get; internal set; }
        /// <summary>
        /// 初期化処理String
        /// </summary>
        public virtual string INIStoreName { get; set; }
        /// <summary>
        /// 初期化処理Int32
        /// </summary>
        public virtual int MaxGenCount { get; internal set; }
        /// <summary>
        /// 初期化処理String
        /// </summary>
        public virtual string CurrentINIDataID { get; internal set; }
        /// <summary>
        /// 初期化処理UTCDateTime
        /// </summary>
        public virtual UTCDateTime CreateTime { get; private set; }
        /// <summary>
        /// 初期化処理UTCDateTime
        /// </summary>
        public virtual UTCDateTime UpdateTime { get; private set; }
        /// <summary>
        /// 初期化処理Int32
        /// </summary>
        public virtual int UpdateCount { get; private set; }
    }
}
