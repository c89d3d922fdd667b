using lorrevia.com.Bridge.Common;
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
