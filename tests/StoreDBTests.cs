/*
 * Tests the store database made by the fixture and its connections. It checks that every table is
 * reachable through the store login and that creating the database a second time fails. It checks
 * the connection's settings, that a wrong password is refused, and that an uncommitted transaction
 * is rolled back when its connection is disposed.
 */
using System.Data.SqlClient;
using lorrevia.com.Bridge.Common;
using lorrevia.com.Bridge.DB;
using Xunit;

namespace lorrevia.com.Bridge.Tests
{
    [Collection("Store")]
    public class StoreDBTests
    {
        private readonly StoreFixture m_Fixture;

        public StoreDBTests(StoreFixture inFixture)
        {
            m_Fixture = inFixture;
        }

        [Fact]
        public void CreateDB_MakesEveryTableForTheStoreLogin_AndASecondCreateFails()
        {
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                // Where 1 = 0 returns no rows, but each query still fails if its table is missing
                // or cannot be read into the mapped record type.
                const string c_None = " Where 1 = 0";
                Assert.Empty(TBLStoreOwner.GetTBLStoreOwners("Select * From D00T" + c_None, tConnection));
                Assert.Empty(TBLINIStore.GetTBLINIStores("Select * From D01T" + c_None, tConnection));
                Assert.Empty(TBLINIData.GetTBLINIDatas("Select * From D02T" + c_None, tConnection));
                Assert.Empty(TBLMemoStore.GetTBLMemoStores("Select * From D11T" + c_None, tConnection));
                Assert.Empty(TBLCalendar.GetTBLCalendars("Select * From T01T" + c_None, tConnection));
                Assert.Empty(TBLHoliday.GetTBLHolidays("Select * From T02T" + c_None, tConnection));
                Assert.Empty(TBLAzureCertificate.GetTBLAzureCertificates("Select * From A01T" + c_None, tConnection));
                Assert.Empty(TBLAmazonCertificate.GetTBLAmazonCertificates("Select * From B01T" + c_None, tConnection));
                Assert.Empty(TBLAzureApplication.GetTBLAzureApplications("Select * From B02T" + c_None, tConnection));
            }
            // The fixture has already created the database, so a second CreateDB throws. The
            // SqlException is checked by number, not by message.
            SqlException tError = Assert.Throws<SqlException>(() => StoreDBCreator.CreateDB(m_Fixture.DataFolder));
            Assert.Equal(1801, tError.Number);
        }

        [Fact]
        public void StoreDBConnect_OpensWithTheSettings_AndAWrongPasswordIsRefused()
        {
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                // A new connection takes its command timeout from INIStoreCentral and starts
                // outside any transaction.
                Assert.Equal(INIStoreCentral.CommandTimeoutSeconds, tConnection.CommandTimeout);
                Assert.False(tConnection.InTransaction);
            }
            // Every setting matches the working connection except the password, which has an extra
            // character.
            SqlException tError = Assert.Throws<SqlException>(() => new DBConnectionSQL(StoreFixture.AppName, INIStoreCentral.StoreDBFQDN,
                INIStoreCentral.StoreDBPort.ToString(), INIStoreCentral.StoreDBName, 5, 10, INIStoreCentral.StoreDBUser, INIStoreCentral.StoreDBPassword + "x"));
            Assert.Equal(18456, tError.Number);
        }

        [Fact]
        public void AnUncommittedTransaction_IsRolledBackWhenTheConnectionIsDisposed()
        {
            TBLStoreOwner tOwner = new TBLStoreOwner() { OwnerID = "rollback" };
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                tConnection.BeginTransaction();
                tOwner.Insert(tConnection);
                // Inside the transaction, a lock read returns the uncommitted row.
                Assert.NotNull(TBLStoreOwner.GetTBLStoreOwnerWithLock(tOwner.StoreOwnerID, tConnection));
            }
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                // A fresh connection no longer finds the row, so disposing the first connection
                // rolled back its insert.
                Assert.Null(TBLStoreOwner.GetTBLStoreOwner(tOwner.StoreOwnerID, tConnection));
            }
        }
    }
}
