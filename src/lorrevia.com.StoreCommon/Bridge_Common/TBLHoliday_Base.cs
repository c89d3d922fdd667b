/*
 * Maps one row of table T02T (key, calendar ID, year-month, days string and audit columns) to an
 * object that builds its own INSERT, UPDATE and DELETE text and can reload or serialize itself.
 * The constructors register the SQL builders and the clear and recover callbacks with the
 * DBTableSQL base, then fill the fields from defaults, a reader or an encoded string. Each SQL
 * builder first calls GetValue, which a derived class can override to push its values into the
 * fields. It then snapshots the update count and times for RecoverMethod and changes them. Updates
 * and deletes match on the previous update count, which gives optimistic concurrency.
 */
using System;
using lorrevia.com.Bridge.DB;

namespace lorrevia.com.Bridge.Common
{
public class TBLHoliday_Base : DBTableSQL
{
    /// <summary>
    /// Snapshot of the update count and both times, taken by each SQL builder before it changes
    /// them; RecoverMethod copies these back.
    /// </summary>
    private int m_RecoverUpCount;
    private UTCDateTime m_RecoverCreateDate;
    private UTCDateTime m_RecoverUpDateDate;
    private string m_HolidayID;
    private string m_CalendarID;
    private string m_YYYYMM;
    private string m_DaysString;
    private UTCDateTime m_CreateTime;
    private UTCDateTime m_UpdateTime;
    private int m_UpdateCount;

    /// <summary>
    /// Used for a new record; callers cannot supply the key, since HolidayID has no setter.
    /// </summary>
    public TBLHoliday_Base() : base() {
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
    public TBLHoliday_Base(DBReaderBase inReader) : base(inReader) {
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
    /// Resets every column field; the key becomes a new GUID rather than empty, so each cleared
    /// object has its own key. ClearValue runs last so a derived class can reset its extra state.
    /// </summary>
    protected virtual void ClearRecord() {
        // 主キーを生成する。
        m_HolidayID = GUID.GetGUID();
        m_CalendarID = string.Empty;
        m_YYYYMM = string.Empty;
        m_DaysString = string.Empty;
        m_CreateTime = UTCDateTime.InitialDateTime;
        m_UpdateTime = UTCDateTime.InitialDateTime;
        m_UpdateCount = 0;
        ClearValue();
        return;
    }

    /// <summary>
    /// Creation and update time get the same instant, and the update count is written unchanged,
    /// which is 0 for a freshly cleared record.
    /// </summary>
    protected virtual string InsertSQL() {
        // レコードに値をセットする。
        GetValue();
        // The snapshot is taken before the times are overwritten so that RecoverMethod can restore
        // them.
        m_RecoverUpCount = m_UpdateCount;
        m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
        m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
        // 作成日時を設定する。
        m_CreateTime = UTCDateTime.NowDateTime;
        m_UpdateTime = new UTCDateTime(m_CreateTime.DateTime);
        return "INSERT INTO T02T (T02000,T02002,T02003,T02004,T02901,T02902,T02903)" +
                     " VALUES (" + SetDBString(m_HolidayID) +
                     "," + SetDBString(m_CalendarID) +
                     "," + SetDBString(m_YYYYMM) +
                     "," + SetDBString(m_DaysString) +
                     "," + SetDBUTCDateTime(m_CreateTime) +
                     "," + SetDBUTCDateTime(m_UpdateTime) +
                     "," + SetDBInt(m_UpdateCount) + ")";
    }

    /// <summary>
    /// Optimistic concurrency: the new count is written, but only to a row that still holds the old
    /// one. Example: loaded with count 3, the SQL sets T02903=4 WHERE T02903 = 3; if another writer
    /// already saved count 4, no row matches. CreateTime is written back unchanged.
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
        return "UPDATE T02T SET "
              + "T02002=" + SetDBString(m_CalendarID)
              + ",T02003=" + SetDBString(m_YYYYMM)
              + ",T02004=" + SetDBString(m_DaysString)
              + ",T02901=" + SetDBUTCDateTime(m_CreateTime)
              + ",T02902=" + SetDBUTCDateTime(m_UpdateTime)
              + ",T02903=" + SetDBInt(m_UpdateCount)
              + " WHERE T02000 = " + SetDBString(m_HolidayID)
              + " AND T02903 = " + SetDBInt(m_RecoverUpCount)
              ;
    }

    /// <summary>
    /// Deletes only if the stored count still equals the one this object holds; the in-memory count
    /// is also bumped, which RecoverMethod can undo.
    /// </summary>
    protected virtual string DeleteSQL() {
        // レコードに値をセットする。
        GetValue();
        m_RecoverUpCount = m_UpdateCount;
        m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
        m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
        // 更新カウントを設定する。
        m_UpdateCount++;
        return "DELETE FROM T02T "
              + " WHERE T02000 = " + SetDBString(m_HolidayID)
              + " AND T02903 = " + SetDBInt(m_RecoverUpCount)
              ;
    }

    /// <summary>
    /// Column names must match the ones written by InsertSQL and UpdateSQL; SetValue then lets a
    /// derived class read the loaded fields.
    /// </summary>
    protected virtual void SetRecord(DBReaderBase inReader) {
        m_HolidayID = inReader.GetDBString("T02000");
        m_CalendarID = inReader.GetDBString("T02002");
        m_YYYYMM = inReader.GetDBString("T02003");
        m_DaysString = inReader.GetDBString("T02004");
        m_CreateTime = inReader.GetDBUTCDateTime("T02901");
        m_UpdateTime = inReader.GetDBUTCDateTime("T02902");
        m_UpdateCount = inReader.GetDBInt("T02903");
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
    /// Registered as the recover callback; restores the count and both times from the snapshot
    /// taken by the most recent SQL builder. CalendarID, YYYYMM and DaysString are not touched.
    /// </summary>
    protected virtual void RecoverMethod() {
        // UpdateCount カラムの値を戻す。
        m_UpdateCount = m_RecoverUpCount;
        m_UpdateTime = new UTCDateTime(m_RecoverUpDateDate.DateTime);
        m_CreateTime = new UTCDateTime(m_RecoverCreateDate.DateTime);
        return;
    }

    /// <summary>
    /// Reloads all fields from the stored row with this key and throws UserException if that row no
    /// longer exists.
    /// </summary>
    public virtual void Refresh(DBConnectionBase inConnection) {
        TBLHoliday pTBLObject = TBLHoliday.GetTBLHoliday(m_HolidayID, inConnection);
        if (pTBLObject == null) {
            throw new UserException("Refresh Error -- Data Not Found");
        }
        SetRefresh(pTBLObject);
        return;
    }

    /// <summary>
    /// Same as Refresh, but reads through the locking lookup.
    /// </summary>
    public virtual void RefreshWithLock(DBConnectionBase inConnection) {
        TBLHoliday pTBLObject = TBLHoliday.GetTBLHolidayWithLock(m_HolidayID, inConnection);
        if (pTBLObject == null) {
            throw new UserException("Refresh Error -- Data Not Found");
        }
        SetRefresh(pTBLObject);
        return;
    }

    /// <summary>
    /// Non-throwing variant that leaves the fields untouched and returns false when the row is gone
    /// or its count differs. Example: a local count of 2 against a stored count of 3 means another
    /// save happened in between, so the result is false.
    /// </summary>
    public virtual bool RefreshWithCheck(DBConnectionBase inConnection) {
        TBLHoliday pTBLObject = TBLHoliday.GetTBLHoliday(m_HolidayID, inConnection);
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

    public virtual bool RefreshWithLockCheck(DBConnectionBase inConnection) {
        TBLHoliday pTBLObject = TBLHoliday.GetTBLHolidayWithLock(m_HolidayID, inConnection);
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
    private void SetRefresh(TBLHoliday inTBLHoliday) {
        m_HolidayID = inTBLHoliday.HolidayID;
        m_CalendarID = inTBLHoliday.CalendarID;
        m_YYYYMM = inTBLHoliday.YYYYMM;
        m_DaysString = inTBLHoliday.DaysString;
        m_CreateTime = inTBLHoliday.CreateTime;
        m_UpdateTime = inTBLHoliday.UpdateTime;
        m_UpdateCount = inTBLHoliday.UpdateCount;
        // レコードの値を取得する。
        SetValue();
        return;
    }

    /// <summary>
    /// Rebuilds an object from the string that EncodedObject returns.
    /// </summary>
    public TBLHoliday_Base(string inEncodedObject) : base() {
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
    /// Packs the seven fields into fixed BSTRX slots 0 to 6, with times kept to the millisecond;
    /// SetRecord reads the same slots, so both orders must change together.
    /// </summary>
    private string GetRecord() {
        // レコードに値をセットする。
        GetValue();
        BSTRX pString = new BSTRX(7);
        pString[0] = m_HolidayID;
        pString[1] = m_CalendarID;
        pString[2] = m_YYYYMM;
        pString[3] = m_DaysString;
        pString[4] = m_CreateTime.SaveDateTimeWithMillisec;
        pString[5] = m_UpdateTime.SaveDateTimeWithMillisec;
        pString[6] = m_UpdateCount.ToString();
        return pString.Base64Extension;
    }

    /// <summary>
    /// int.Parse throws if slot 6 is not an integer. SetValue runs only after all fields are set.
    /// </summary>
    private void SetRecord(string inBase64) {
        BSTRX pString = new BSTRX(inBase64, BSTRX.StringStyle.Base64Extension);
        m_HolidayID = pString[0];
        m_CalendarID = pString[1];
        m_YYYYMM = pString[2];
        m_DaysString = pString[3];
        m_CreateTime = new UTCDateTime(pString[4]);
        m_UpdateTime = new UTCDateTime(pString[5]);
        m_UpdateCount = int.Parse(pString[6]);
        // レコードの値を取得する。
        SetValue();
        return;
    }

    /// <summary>
    /// Read-only: set only by ClearRecord, a loaded row, a refresh or a decoded string.
    /// </summary>
    public virtual string HolidayID {
        get {
            return m_HolidayID;
        }
    }

    public virtual string CalendarID {
        get {
            return m_CalendarID;
        }
        set {
            m_CalendarID = value;
        }
    }

    public virtual string YYYYMM {
        get {
            return m_YYYYMM;
        }
        set {
            m_YYYYMM = value;
        }
    }

    /// <summary>
    /// Protected, so only derived classes read or write the days string.
    /// </summary>
    protected virtual string DaysString {
        get {
            return m_DaysString;
        }
        set {
            m_DaysString = value;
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
