/*
 * Maps one row of table D02T (key, store ID, generation code, INI text, deploy time and audit
 * columns) to an object that builds its own SQL and can reload or serialize itself. The
 * constructors register the SQL builders and the clear and recover callbacks with DBTableSQL, then
 * fill the fields from defaults, a reader or an encoded string. The INI text is written
 * Base64Extension-encoded to D02301, while D02201 is always written empty; reads prefer D02301 and
 * fall back to D02201. Updates and deletes match on the previous update count, and each builder
 * first snapshots the count and times so RecoverMethod can roll them back.
 */
using System;
using lorrevia.com.Bridge.DB;

namespace lorrevia.com.Bridge.Common
{
public class TBLINIData_Base : DBTableSQL
{
    /// <summary>
    /// Snapshot of the update count and both times, taken by each SQL builder before it changes
    /// them; RecoverMethod copies these back.
    /// </summary>
    private int m_RecoverUpCount;
    private UTCDateTime m_RecoverCreateDate;
    private UTCDateTime m_RecoverUpDateDate;
    private string m_INIDataID;
    private string m_INIStoreID;
    private string m_GenCD;
    private string m_INIData;
    private UTCDateTime m_DeployedTime;
    private UTCDateTime m_CreateTime;
    private UTCDateTime m_UpdateTime;
    private int m_UpdateCount;

    public TBLINIData_Base() : base() {
        // SQLインターフェースを設定する。
        SetInterface(new DBCallBackDelegate(InsertSQL),
                    new DBCallBackDelegate(UpdateSQL),
                     new DBCallBackDelegate(DeleteSQL),
                     new ClearCallBackDelegate(ClearRecord),
                     new RecoverCallBackDelegate(RecoverMethod));
        // レコードを初期化する。
        Clear();
        return;
    }

    /// <summary>
    /// Builds the object from the reader's current row; SetRecord runs last, so the loaded columns,
    /// key included, replace whatever Clear left.
    /// </summary>
    public TBLINIData_Base(DBReaderBase inReader) : base(inReader) {
        // SQLインターフェースを設定する。
        SetInterface(new DBCallBackDelegate(InsertSQL),
                    new DBCallBackDelegate(UpdateSQL),
                     new DBCallBackDelegate(DeleteSQL),
                     new ClearCallBackDelegate(ClearRecord),
                     new RecoverCallBackDelegate(RecoverMethod));
        // レコードを初期化する。
        Clear();
        // レコードを取得する。
        SetRecord(inReader);
        return;
    }

    /// <summary>
    /// Resets every column field; the key becomes a new GUID rather than empty, and ClearValue then
    /// lets a derived class reset its own state.
    /// </summary>
    protected virtual void ClearRecord() {
        // 主キーを生成する。
        m_INIDataID = GUID.GetGUID();
        m_INIStoreID = string.Empty;
        m_GenCD = string.Empty;
        m_INIData = string.Empty;
        m_DeployedTime = UTCDateTime.InitialDateTime;
        m_CreateTime = UTCDateTime.InitialDateTime;
        m_UpdateTime = UTCDateTime.InitialDateTime;
        m_UpdateCount = 0;
        ClearValue();
        return;
    }

    /// <summary>
    /// GetValue runs first so a derived class can push its values in; create and update time get
    /// one instant, and the count is written unchanged.
    /// </summary>
    protected virtual string InsertSQL() {
        // レコードに値をセットする。
        GetValue();
        m_RecoverUpCount = m_UpdateCount;
        m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
        m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
        // 作成日時を設定する。
        m_CreateTime = UTCDateTime.NowDateTime;
        m_UpdateTime = new UTCDateTime(m_CreateTime.DateTime);
        // D02201 is always written as an empty string; the INI text goes only to D02301,
        // Base64Extension-encoded.
        return "INSERT INTO D02T (D02000,D02001,D02101,D02201,D02202,D02301,D02901,D02902,D02903)" +
                     " VALUES (" + SetDBString(m_INIDataID) +
                     "," + SetDBString(m_INIStoreID) +
                     "," + SetDBString(m_GenCD) +
                     "," + SetDBString(string.Empty) +
                     "," + SetDBUTCDateTime(m_DeployedTime) +
                     "," + SetDBBase64ExtensionString(m_INIData) +
                     "," + SetDBUTCDateTime(m_CreateTime) +
                     "," + SetDBUTCDateTime(m_UpdateTime) +
                     "," + SetDBInt(m_UpdateCount) + ")";
    }

    /// <summary>
    /// Optimistic concurrency: the row must still hold the old count. Example: loaded with count 5,
    /// the SQL sets D02903=6 WHERE D02903 = 5; if another writer saved first, no row matches.
    /// D02201 is blanked here as well.
    /// </summary>
    protected virtual string UpdateSQL() {
        // レコードに値をセットする。
        GetValue();
        m_RecoverUpCount = m_UpdateCount;
        m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
        m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
        // Incremented after the snapshot, so m_RecoverUpCount keeps the value that the WHERE
        // clause compares against.
        m_UpdateCount++;
        m_UpdateTime = UTCDateTime.NowDateTime;
        return "UPDATE D02T SET "
              + "D02001=" + SetDBString(m_INIStoreID)
              + ",D02101=" + SetDBString(m_GenCD)
              + ",D02201=" + SetDBString(string.Empty)
              + ",D02202=" + SetDBUTCDateTime(m_DeployedTime)
              + ",D02301=" + SetDBBase64ExtensionString(m_INIData)
              + ",D02901=" + SetDBUTCDateTime(m_CreateTime)
              + ",D02902=" + SetDBUTCDateTime(m_UpdateTime)
              + ",D02903=" + SetDBInt(m_UpdateCount)
              + " WHERE D02000 = " + SetDBString(m_INIDataID)
              + " AND D02903 = " + SetDBInt(m_RecoverUpCount)
              ;
    }

    /// <summary>
    /// Deletes only if the stored count still equals the one held here; the in-memory count is
    /// bumped, which RecoverMethod can undo.
    /// </summary>
    protected virtual string DeleteSQL() {
        // レコードに値をセットする。
        GetValue();
        m_RecoverUpCount = m_UpdateCount;
        m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
        m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
        // 更新カウントを設定する。
        m_UpdateCount++;
        return "DELETE FROM D02T "
              + " WHERE D02000 = " + SetDBString(m_INIDataID)
              + " AND D02903 = " + SetDBInt(m_RecoverUpCount)
              ;
    }

    /// <summary>
    /// Column names must match the ones written by InsertSQL and UpdateSQL.
    /// </summary>
    protected virtual void SetRecord(DBReaderBase inReader) {
        m_INIDataID = inReader.GetDBString("D02000");
        m_INIStoreID = inReader.GetDBString("D02001");
        m_GenCD = inReader.GetDBString("D02101");
        m_DeployedTime = inReader.GetDBUTCDateTime("D02202");
        // D02301 is read with a null default; when it is null or empty, the text comes from D02201
        // instead. Example: a row with D02301 NULL and text in D02201 loads that text, and the
        // next UpdateSQL moves it into D02301 and blanks D02201.
        m_INIData = inReader.GetDBBase64ExtensionString_Null("D02301", null);
        if (string.IsNullOrEmpty(m_INIData)) {
            m_INIData = inReader.GetDBBase64ExtensionString("D02201");
        }
        m_CreateTime = inReader.GetDBUTCDateTime("D02901");
        m_UpdateTime = inReader.GetDBUTCDateTime("D02902");
        m_UpdateCount = inReader.GetDBInt("D02903");
        // レコードの値を取得する。
        SetValue();
        return;
    }

    protected virtual void SetValue() {
        // 派生クラスで、レコードの値をセットする。
        return;
    }

    protected virtual void GetValue() {
        // 派生クラスで、レコードに値をセットする。
        return;
    }

    protected virtual void ClearValue() {
        // 派生クラスで、レコードの値をクリアする。
        return;
    }

    /// <summary>
    /// Registered as the recover callback; restores the count and both times from the latest
    /// snapshot, while the other fields keep their current values.
    /// </summary>
    protected virtual void RecoverMethod() {
        // UpdateCount カラムの値を戻す。
        m_UpdateCount = m_RecoverUpCount;
        m_UpdateTime = new UTCDateTime(m_RecoverUpDateDate.DateTime);
        m_CreateTime = new UTCDateTime(m_RecoverCreateDate.DateTime);
        return;
    }

    /// <summary>
    /// Reloads through the TBLINIData key lookup and throws UserException when the key no longer
    /// exists.
    /// </summary>
    public virtual void Refresh(DBConnectionBase inConnection) {
        TBLINIData pTBLObject = TBLINIData.GetTBLINIData(m_INIDataID, inConnection);
        if (pTBLObject == null) {
            throw new UserException("Refresh Error -- Data Not Found");
        }
        SetRefresh(pTBLObject);
        return;
    }

    /// <summary>
    /// The locking lookup throws UserException "Transaction Error" before any read when the
    /// connection has no open transaction.
    /// </summary>
    public virtual void RefreshWithLock(DBConnectionBase inConnection) {
        TBLINIData pTBLObject = TBLINIData.GetTBLINIDataWithLock(m_INIDataID, inConnection);
        if (pTBLObject == null) {
            throw new UserException("Refresh Error -- Data Not Found");
        }
        SetRefresh(pTBLObject);
        return;
    }

    /// <summary>
    /// Returns false, leaving the fields untouched, when the row is gone or its count differs from
    /// the local one, for example local 5 against stored 6.
    /// </summary>
    public virtual bool RefreshWithCheck(DBConnectionBase inConnection) {
        TBLINIData pTBLObject = TBLINIData.GetTBLINIData(m_INIDataID, inConnection);
        if (pTBLObject == null) {
            return false;
        }
        // 更新カウントが不一致の場合は、false を返す
        if (m_UpdateCount != pTBLObject.UpdateCount) {
            return false;
        }
        SetRefresh(pTBLObject);
        return true;
    }

    /// <summary>
    /// Same check, but through the locking lookup; a missing transaction still throws rather than
    /// returning false.
    /// </summary>
    public virtual bool RefreshWithLockCheck(DBConnectionBase inConnection) {
        TBLINIData pTBLObject = TBLINIData.GetTBLINIDataWithLock(m_INIDataID, inConnection);
        if (pTBLObject == null) {
            return false;
        }
        // 更新カウントが不一致の場合は、false を返す
        if (m_UpdateCount != pTBLObject.UpdateCount) {
            return false;
        }
        SetRefresh(pTBLObject);
        return true;
    }

    /// <summary>
    /// Copies every column, key included, then calls SetValue so a derived class sees the reloaded
    /// values.
    /// </summary>
    private void SetRefresh(TBLINIData inTBLINIData) {
        m_INIDataID = inTBLINIData.INIDataID;
        m_INIStoreID = inTBLINIData.INIStoreID;
        m_GenCD = inTBLINIData.GenCD;
        m_INIData = inTBLINIData.INIData;
        m_DeployedTime = inTBLINIData.DeployedTime;
        m_CreateTime = inTBLINIData.CreateTime;
        m_UpdateTime = inTBLINIData.UpdateTime;
        m_UpdateCount = inTBLINIData.UpdateCount;
        // レコードの値を取得する。
        SetValue();
        return;
    }

    /// <summary>
    /// Rebuilds an object from the string that EncodedObject returns.
    /// </summary>
    public TBLINIData_Base(string inEncodedObject) : base() {
        // SQLインターフェースを設定する。
        SetInterface(new DBCallBackDelegate(InsertSQL),
                     new DBCallBackDelegate(UpdateSQL),
                     new DBCallBackDelegate(DeleteSQL),
                     new ClearCallBackDelegate(ClearRecord),
                     new RecoverCallBackDelegate(RecoverMethod));
        // レコードを初期化する。
        Clear();
        SetRecord(inEncodedObject);
        return;
    }

    public virtual string EncodedObject {
        get {
            return GetRecord();
        }
        set {
            SetRecord(value);
        }
    }

    /// <summary>
    /// Eight fixed slots; the INI text is Base64Extension-encoded on its own before packing, and
    /// SetRecord decodes it from slot 3, so both sides must change together.
    /// </summary>
    private string GetRecord() {
        // レコードに値をセットする。
        GetValue();
        BSTRX pString = new BSTRX(8);
        pString[0] = m_INIDataID;
        pString[1] = m_INIStoreID;
        pString[2] = m_GenCD;
        pString[3] = ConvertMethod.String2Base64Extension(m_INIData);
        pString[4] = m_DeployedTime.SaveDateTimeWithMillisec;
        pString[5] = m_CreateTime.SaveDateTimeWithMillisec;
        pString[6] = m_UpdateTime.SaveDateTimeWithMillisec;
        pString[7] = m_UpdateCount.ToString();
        return pString.Base64Extension;
    }

    /// <summary>
    /// int.Parse throws if slot 7 is not an integer; SetValue runs after all fields are set.
    /// </summary>
    private void SetRecord(string inBase64) {
        BSTRX pString = new BSTRX(inBase64, BSTRX.StringStyle.Base64Extension);
        m_INIDataID = pString[0];
        m_INIStoreID = pString[1];
        m_GenCD = pString[2];
        m_INIData = ConvertMethod.Base64Extension2String(pString[3]);
        m_DeployedTime = new UTCDateTime(pString[4]);
        m_CreateTime = new UTCDateTime(pString[5]);
        m_UpdateTime = new UTCDateTime(pString[6]);
        m_UpdateCount = int.Parse(pString[7]);
        // レコードの値を取得する。
        SetValue();
        return;
    }

    public virtual string INIDataID {
        get {
            return m_INIDataID;
        }
    }

    /// <summary>
    /// The setter is internal, so only code in this assembly changes the store ID; GenCD below
    /// works the same way.
    /// </summary>
    public virtual string INIStoreID {
        get {
            return m_INIStoreID;
        }
        internal set {
            m_INIStoreID = value;
        }
    }

    public virtual string GenCD {
        get {
            return m_GenCD;
        }
        internal set {
            m_GenCD = value;
        }
    }

    /// <summary>
    /// Not checked here; TBLINIData validates it only when insert or update SQL is built.
    /// </summary>
    public virtual string INIData {
        get {
            return m_INIData;
        }
        set {
            m_INIData = value;
        }
    }

    /// <summary>
    /// Settable by callers; no SQL builder changes it, unlike the create and update times.
    /// </summary>
    public virtual UTCDateTime DeployedTime {
        get {
            return m_DeployedTime;
        }
        set {
            m_DeployedTime = value;
        }
    }

    public virtual UTCDateTime CreateTime {
        get {
            return m_CreateTime;
        }
    }

    public virtual UTCDateTime UpdateTime {
        get {
            return m_UpdateTime;
        }
    }

    public virtual int UpdateCount {
        get {
            return m_UpdateCount;
        }
    }
}
}
