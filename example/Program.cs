/*
 * Runs a sample against the store database from start to end. It creates the database unless SQL
 * Server reports that it already exists. It writes a two-key memo and reads it back by the ID the
 * save produced. Then, inside a transaction, it adds a new generation to the owner's INI store
 * "EXAMPLE" and prints every generation, marking the current one.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.Bridge.Example
{
    /// <summary>
    /// ストアDBを作成し(初回のみ)、メモを保存して読み直し、INIファイルを新しい世代として保存して世代を一覧します。
    /// 接続先は StoreCentral.ini と CommonDB.ini(なければ初期値: localhost:1433)です。
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// One owner ID is shared by the memo and the INI store, so both belong to the same owner.
        /// </summary>
        private const string c_OwnerID = "example-owner";

        private static void Main()
        {
            // SQL Server error 1801 means the database already exists. Only that error is caught,
            // so a rerun goes on while any other failure still stops the program.
            try
            {
                StoreDBCreator.CreateDB(Directory.GetCurrentDirectory());
                Console.WriteLine("Created the store database " + INIStoreCentral.StoreDBName + ".");
            }
            catch (SqlException tException) when (tException.Number == 1801)
            {
                Console.WriteLine("The store database " + INIStoreCentral.StoreDBName + " is already there.");
            }

            string tMemoID;
            using (ExampleMemoStore tMemo = new ExampleMemoStore(c_OwnerID))
            {
                tMemo["greeting"] = "こんにちは";
                tMemo["savedAt"] = UTCDateTime.NowDateTime.SaveDateTimeWithMillisec;
                tMemo.Save();
                // The ID is read after Save so that the second store object can reopen the same
                // memo.
                tMemoID = tMemo.MemoID;
            }
            using (ExampleMemoStore tMemo = new ExampleMemoStore(c_OwnerID, tMemoID))
            {
                Console.WriteLine("Memo " + tMemoID + ":");
                foreach (string tKey in tMemo.Keys)
                {
                    Console.WriteLine("  " + tKey + " = " + tMemo[tKey]);
                }
            }

            using (StoreDBConnect tConnection = new StoreDBConnect("BridgeExample"))
            {
                tConnection.BeginTransaction();
                // Reuses the store found for this owner and code, or starts a new TBLINIStore when
                // the lookup returns null.
                TBLINIStore tStore = TBLINIStore.FindTBLINIStore(tConnection, c_OwnerID, "EXAMPLE") ?? new TBLINIStore(c_OwnerID, "EXAMPLE");
                tStore.SaveAsNewGeneration(tConnection, "[example]\nsavedAt=" + UTCDateTime.NowDateTime.SaveDateTimeWithMillisec);
                tConnection.CommitTransaction();

                Console.WriteLine("Generations of INI store " + tStore.INIStoreCD + " (newest first):");
                foreach (TBLINIData tData in tStore.GetGenerationINIDatas(tConnection))
                {
                    // Line breaks in the INI text become spaces so that each generation prints on
                    // one line.
                    Console.WriteLine("  " + tData.GenCD + (tData.INIDataID == tStore.CurrentINIDataID ? " (current) " : " ") + tData.INIData.Replace("\n", " "));
                }
            }
        }
    }
}
