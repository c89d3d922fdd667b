/*
 * Tests TBLINIStore against the shared database. Repeated staging saves keep a single staging row.
 * Promoting staging and adding generations trims the history to the newest MaxGenCount rows, and
 * name lookup finds the store. Malformed INI text, non-staging data and writes outside a
 * transaction are refused with UserException.
 */
using System.Linq;
using lorrevia.com.Bridge.Common;
using Xunit;

namespace lorrevia.com.Bridge.Tests
{
    [Collection("Store")]
    public class INIStoreTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own owner GUID
        /// and its rows do not collide in the shared database.
        /// </summary>
        private readonly string m_OwnerID = GUID.GetGUID();

        [Fact]
        public void INIStore_KeepsOneStagingCopy_AndTheNewestGenerations()
        {
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                TBLINIStore tStore = new TBLINIStore(m_OwnerID, "app");
                tConnection.BeginTransaction();
                tStore.SaveAsStaging(tConnection, "[main]\nkey=1");
                // The second staging save replaces the first, so the staging row read back holds
                // key=2 only.
                tStore.SaveAsStaging(tConnection, "[main]\nkey=2");
                tConnection.CommitTransaction();

                TBLINIData tStaging = tStore.GetStagingTBLINIData(tConnection);
                Assert.True(tStaging.IsStagingData);
                Assert.Equal("[main]\nkey=2", tStaging.INIData);

                tConnection.BeginTransaction();
                // Promotion reuses the staging row's INIDataID and makes it the store's current
                // data.
                tStore.SaveAsNewGenerationFromStaging(tConnection, tStaging);
                Assert.Equal(tStaging.INIDataID, tStore.CurrentINIDataID);
                // With MaxGenCount=3 from the fixture's StoreCentral.ini, the history is key=2
                // (promoted) then key=3 to key=6. Only key=6, 5 and 4 survive, newest first.
                for (int tIndex = 3; tIndex <= 6; tIndex++)
                {
                    tStore.SaveAsNewGeneration(tConnection, "; generation\nkey=" + tIndex);
                }
                tConnection.CommitTransaction();

                Assert.Null(tStore.GetStagingTBLINIData(tConnection));
                TBLINIData[] tGenerations = tStore.GetGenerationINIDatas(tConnection);
                // Split('\n')[1] skips the "; generation" comment line and compares only the key
                // line.
                Assert.Equal(new[] { "key=6", "key=5", "key=4" }, tGenerations.Select(d => d.INIData.Split('\n')[1]));
                // The lookup passes "APP" for a store created as "app", so matching by name
                // ignores case.
                TBLINIStore tFound = TBLINIStore.FindTBLINIStore(tConnection, m_OwnerID, "APP");
                Assert.Equal(tStore.INIStoreID, tFound.INIStoreID);
                Assert.Equal(tGenerations[0].INIDataID, tFound.CurrentINIDataID);
                Assert.Equal(3, tFound.MaxGenCount);
            }
        }

        [Fact]
        public void INIStore_RefusesMalformedINIData_NonStagingData_AndWorkOutsideATransaction()
        {
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                TBLINIStore tStore = new TBLINIStore(m_OwnerID, "bad");
                // No transaction has begun on this connection yet, so even valid INI text is
                // refused.
                Assert.Throws<UserException>(() => tStore.SaveAsNewGeneration(tConnection, "key=1"));
                tConnection.BeginTransaction();
                UserException tError = Assert.Throws<UserException>(() => tStore.SaveAsNewGeneration(tConnection, "[main]\nno value here"));
                Assert.Contains("InvalidLine line 2", tError.Message);
                tError = Assert.Throws<UserException>(() => tStore.SaveAsStaging(tConnection, "[main\nkey=1"));
                Assert.Contains("InvalidSection line 1", tError.Message);
                // A key=value line with no section header is accepted.
                tStore.SaveAsNewGeneration(tConnection, "key=1");
                TBLINIData tGeneration = tStore.GetGenerationINIDatas(tConnection)[0];
                // Promotion takes only staging data, so a generation row is refused. The
                // transaction is never committed and is rolled back when the connection is
                // disposed.
                Assert.Throws<UserException>(() => tStore.SaveAsNewGenerationFromStaging(tConnection, tGeneration));
            }
        }
    }
}
