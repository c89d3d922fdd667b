/*
 * Row class for table D02T that adds data checks and typed lookups on top of TBLINIData_Base.
 * Insert and update first validate INIData through Code_INIStoreData.Check and throw UserException
 * on any result other than OK; delete is not checked. The static getters run a SELECT through
 * DBTableSQLBase.GetTBL with Creator as the row factory and cast the results. Free queries return
 * arrays, and key lookups return a single object or null.
 */
using System;
using System.Collections.Generic;
using lorrevia.com.Bridge.DB;

namespace lorrevia.com.Bridge.Common
{
public class TBLINIData : TBLINIData_Base
{
    /// <summary>
    /// GenCD value that marks a staging row; IsStagingData compares it exactly and
    /// case-sensitively.
    /// </summary>
    internal const string c_Staging = "STAGING";

    public TBLINIData() : base() {
        return;
    }

    public TBLINIData(DBReaderBase inReader) : base(inReader) {
        return;
    }

    public TBLINIData(string inEncodedObject) : base(inEncodedObject) {
        return;
    }

    protected override string InsertSQL() {
        CheckData();
        return base.InsertSQL();
    }

    /// <summary>
    /// The message carries the check's result code name followed by its error text, so a failed
    /// save reports why INIData was rejected.
    /// </summary>
    private void CheckData() {
        string pErrMsg;
        Code_INIStoreData.CheckResultCode rtn = Code_INIStoreData.Check(this.INIData, out pErrMsg);
        if (rtn != Code_INIStoreData.CheckResultCode.OK) {
            throw new UserException("Invalid INIData:" + rtn.ToString() + " " + pErrMsg);
        }
    }

    protected override string UpdateSQL() {
        CheckData();
        return base.UpdateSQL();
    }

    /// <summary>
    /// Treats GenCD as a 64-bit number; Int64.Parse throws for an empty or non-numeric GenCD,
    /// including the staging marker.
    /// </summary>
    internal long GenCD_Long {
        get {
            return Int64.Parse(this.GenCD);
        }
        set {
            this.GenCD = value.ToString();
        }
    }

    public bool IsStagingData {
        get {
            if (this.GenCD == c_Staging) {
                return true;
            }
            return false;
        }
    }

    public static TBLINIData[] GetTBLINIDatas(string inSelect, DBConnectionBase inConnection) {
        return doGetTBLINIDatas(DBTableSQLBase.GetTBL(inSelect, inConnection, new NewObjectDelegate(Creator)));
    }

    public static TBLINIData[] GetTBLINIDatas(string inSelect, DBConnectionBase inConnection, int inCommandTimeout) {
        return doGetTBLINIDatas(DBTableSQLBase.GetTBL(inSelect, inConnection, new NewObjectDelegate(Creator), inCommandTimeout));
    }

    public static TBLINIData GetTBLINIData(string inPrimaryKey, DBConnectionBase inConnection) {
        return doGetTBLINIData(DBTableSQLBase.GetTBL("Select * From " + "D02T" + " Where " + "D02000" + " = " + DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new NewObjectDelegate(Creator)));
    }

    public static TBLINIData GetTBLINIData(string inPrimaryKey, DBConnectionBase inConnection, int inCommandTimeout) {
        return doGetTBLINIData(DBTableSQLBase.GetTBL("Select * From " + "D02T" + " Where " + "D02000" + " = " + DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new NewObjectDelegate(Creator), inCommandTimeout));
    }

    /// <summary>
    /// Requires an open transaction, then reads with the UPDLOCK table hint so the row stays locked
    /// until that transaction ends.
    /// </summary>
    public static TBLINIData GetTBLINIDataWithLock(string inPrimaryKey, DBConnectionBase inConnection) {
        if (inConnection.InTransaction == false) {
            throw new UserException("Transaction Error");
        }
        return doGetTBLINIData(DBTableSQLBase.GetTBL("Select * From " + "D02T" + " with (UPDLOCK) Where " + "D02000" + " = " + DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new NewObjectDelegate(Creator)));
    }

    public static TBLINIData GetTBLINIDataWithLock(string inPrimaryKey, DBConnectionBase inConnection, int inCommandTimeout) {
        if (inConnection.InTransaction == false) {
            throw new UserException("Transaction Error");
        }
        return doGetTBLINIData(DBTableSQLBase.GetTBL("Select * From " + "D02T" + " with (UPDLOCK) Where " + "D02000" + " = " + DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new NewObjectDelegate(Creator), inCommandTimeout));
    }

    /// <summary>
    /// The row number and offset are passed unchanged to GetTBL together with the caller's SELECT.
    /// </summary>
    public static TBLINIData[] GetTBLINIDatasPage(string inSelect, int inRowNumber, int inOffset, DBConnectionBase inConnection) {
        return doGetTBLINIDatas(DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, new NewObjectDelegate(Creator)));
    }

    public static TBLINIData[] GetTBLINIDatasPage(string inSelect, int inRowNumber, int inOffset, DBConnectionBase inConnection, int inCommandTimeout) {
        return doGetTBLINIDatas(DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, new NewObjectDelegate(Creator), inCommandTimeout));
    }

    /// <summary>
    /// An empty result gives an empty array, not null.
    /// </summary>
    private static TBLINIData[] doGetTBLINIDatas(DBTableBase[] inTableBases) {
        System.Collections.Generic.List<TBLINIData> pObjects = new System.Collections.Generic.List<TBLINIData>();
        foreach (DBTableBase pTableBase in inTableBases) {
            pObjects.Add((TBLINIData)pTableBase);
        }
        return pObjects.ToArray();
    }

    /// <summary>
    /// Returns null both for no match and for more than one row, so callers cannot tell those cases
    /// apart.
    /// </summary>
    private static TBLINIData doGetTBLINIData(DBTableBase[] inTableBases) {
        if (inTableBases.Length == 1) {
            return (TBLINIData)inTableBases[0];
        }
        return null;
    }

    private static TBLINIData Creator(DBReaderBase inReader) {
        return new TBLINIData(inReader);
    }
}
}
