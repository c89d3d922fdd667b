/*
 * Starts a TDS server on a loopback port with an empty data folder under the temp path. It writes
 * the settings files that direct the library to that server by localhost, deletes
 * SmallStoreENV.ini and creates the store database. The test classes in the "Store" collection
 * share one instance of this fixture. Dispose closes pooled connections, stops the server and
 * deletes the folder.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using lorrevia.com.Bridge.Common;
using SqlServerStandIn;
using Xunit;

namespace lorrevia.com.Bridge.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free loopback port with a fresh data folder, points the
    /// settings files at it by localhost, and creates the store database with StoreDBCreator.
    /// </summary>
    public sealed class StoreFixture : IDisposable
    {
        public const string AppName = "BridgeTests";
        private readonly TdsServer m_Server;

        public StoreFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "brg-standin-" + Guid.NewGuid().ToString("N"));
            string tAdminPassword = "Admin#" + Guid.NewGuid().ToString("N");
            // Port 0 lets the server pick a free port, which is read back from m_Server.Port for
            // StoreCentral.ini.
            m_Server = new TdsServer(0, DataFolder, "sa", tAdminPassword);
            INIFolder = new BRGEnvironments(BRGEnvironments.BridgeSystemCD).INIFileFolderPath;
            Directory.CreateDirectory(INIFolder);
            // MaxGenCount=3 sets the generation limit that INIStoreTests asserts, and the secret
            // key is random for each run.
            File.WriteAllText(Path.Combine(INIFolder, "StoreCentral.ini"),
                "StoreDBFQDN=localhost\nStoreDBPort=" + m_Server.Port + "\nStoreDBName=BRGStoreTest\nMaxGenCount=3\nStoreSecretKey=" + Guid.NewGuid().ToString("N") + "\n");
            // The admin login written here is the same random one the server was started with.
            File.WriteAllText(Path.Combine(INIFolder, "CommonDB.ini"), "AdminUser=sa\nAdminPassword=" + tAdminPassword + "\n");
            // Deleting the file makes INIStoreENVTests see the built-in defaults on its first
            // read.
            File.Delete(Path.Combine(INIFolder, "SmallStoreENV.ini"));
            StoreDBCreator.CreateDB(DataFolder);
        }

        public string DataFolder { get; }

        public string INIFolder { get; }

        public void Dispose()
        {
            // Pooled connections are cleared first, so none stay open when the server stops. The
            // server works in DataFolder, so it is stopped before the folder is deleted.
            SqlConnection.ClearAllPools();
            m_Server.Dispose();
            Directory.Delete(DataFolder, true);
        }
    }

    /// <summary>
    /// The "Store" collection gives all its test classes one shared StoreFixture, and xUnit runs
    /// the tests in a collection one at a time.
    /// </summary>
    [CollectionDefinition("Store")]
    public class StoreCollection : ICollectionFixture<StoreFixture>
    {
    }
}
