/*
 * Tests that a TBLStoreOwner row keeps its fields, above all WebServicePassword, when it is
 * inserted and read back on the same connection.
 */
using lorrevia.com.Bridge.Common;
using Xunit;

namespace lorrevia.com.Bridge.Tests
{
    [Collection("Store")]
    public class StoreOwnerTests
    {
        [Fact]
        public void StoreOwner_KeepsItsWebServicePassword()
        {
            // The password mixes symbols, a colon, a space and non-ASCII characters, so the round
            // trip shows they survive storage unchanged.
            TBLStoreOwner tOwner = new TBLStoreOwner() { CloudID = "cloud", CloudCD = "C1", OwnerID = GUID.GetGUID(), OwnerCD = "O1", WebServicePassword = "p@ss:1 日本" };
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                tOwner.Insert(tConnection);
                TBLStoreOwner tRead = TBLStoreOwner.GetTBLStoreOwner(tOwner.StoreOwnerID, tConnection);
                Assert.Equal("p@ss:1 日本", tRead.WebServicePassword);
                Assert.Equal(tOwner.OwnerID, tRead.OwnerID);
                Assert.Equal("C1", tRead.CloudCD);
            }
        }

        [Fact]
        public void StoreOwner_WithAnEmptyWebServicePassword_ReadsBack()
        {
            TBLStoreOwner tOwner = new TBLStoreOwner() { OwnerID = GUID.GetGUID() };
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                tOwner.Insert(tConnection);
                // A password that was never set reads back as an empty string, not null.
                Assert.Equal(string.Empty, TBLStoreOwner.GetTBLStoreOwner(tOwner.StoreOwnerID, tConnection).WebServicePassword);
            }
        }
    }
}
