/*
 * Checks that an Amazon certificate written with Insert reads back with its secret key, access key
 * ID and credential password. It also checks that its stored item string neither holds the
 * credential password in clear nor lets item 2 be decoded from the row's own ID and item 1.
 * Finally, the old-version secret must survive Refresh and Update.
 */
using System.Security.Cryptography;
using lorrevia.com.Bridge.Common;
using lorrevia.com.Bridge.DB;
using Xunit;

namespace lorrevia.com.Bridge.Tests
{
    [Collection("Store")]
    public class AmazonCertificateTests
    {
        [Fact]
        public void AmazonCertificate_KeepsItsSecretAccessKey_AndRefreshKeepsTheOldVersionColumn()
        {
            TBLAmazonCertificate tCertificate = new TBLAmazonCertificate()
            {
                OwnerID = GUID.GetGUID(), AccessKeyID = "AKIA1", AmazonCertificateName = "aws", CredentialPassword = "cred",
                SecretAccessKey = "new-secret", SecretAccessKey_OldVersion = "old-secret"
            };
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                tCertificate.Insert(tConnection);
                TBLAmazonCertificate tRead = TBLAmazonCertificate.GetTBLAmazonCertificate(tCertificate.AmazonCertificateID, tConnection);
                Assert.Equal("new-secret", tRead.SecretAccessKey);
                Assert.Equal("AKIA1", tRead.AccessKeyID);
                Assert.Equal("cred", tRead.CredentialPassword);
                string tRow = null;
                // Reads column B01801 of the raw B01T row, so the checks below see what is stored
                // rather than what the class decodes.
                DBTableSQLBase.GetTBL("Select * From B01T Where B01000 = " + DBTableSQLBase.SetDBString(tCertificate.AmazonCertificateID), tConnection,
                    r => { tRow = r.GetDBString("B01801"); return null; });
                BSTRX tItems = new BSTRX(tRow, BSTRX.StringStyle.Base64Extension);
                Assert.DoesNotContain("cred", tItems.Items);
                Assert.Throws<CryptographicException>(() => new CryptoP2(tCertificate.AmazonCertificateID + tItems[1] + "SECRET_KEY_SUFFIX_PLACEHOLDER").Decode(tItems[2]));

                // Refresh reloads the instance from the store, and the old-version secret must
                // survive both that reload and the Update that follows.
                tCertificate.Refresh(tConnection);
                Assert.Equal("old-secret", tCertificate.SecretAccessKey_OldVersion);
                tCertificate.Update(tConnection);
                tRead = TBLAmazonCertificate.GetTBLAmazonCertificate(tCertificate.AmazonCertificateID, tConnection);
                Assert.Equal("old-secret", tRead.SecretAccessKey_OldVersion);
                Assert.Equal("new-secret", tRead.SecretAccessKey);
            }
        }
    }
}
