/*
 * Stores Azure certificates and applications through StoreDBConnect and reads them back. The
 * certificate test checks the settings, the expiration time and a data blob that only its own
 * password opens, and that lookup by owner sorts by thumbprint. The application tests check the
 * client secret and credential password, that the raw row alone does not give them, that an older
 * row layout still parses, and the name order under Order by B02001.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using lorrevia.com.Bridge.Common;
using lorrevia.com.Bridge.DB;
using Xunit;

namespace lorrevia.com.Bridge.Tests
{
    [Collection("Store")]
    public class AzureTests
    {
        private readonly string m_OwnerID = GUID.GetGUID();

        [Fact]
        public void AzureCertificate_KeepsItsSettingsAndData_ForItsPasswordOnly_SortedByThumbprint()
        {
            byte[] tData = { 1, 2, 3, 0, 255 };
            TBLAzureCertificate tCertificate = new TBLAzureCertificate()
            {
                OwnerID = m_OwnerID, AzureCertificateName = "証明書", AzureThumbprint = "B2", AzureAccessFQDN = "management.example",
                AzureAccessPort = 8443, AzureAccessMSVersion = "2014-06-01", AzureExpirationTime = new UTCDateTime(new DateTime(2030, 1, 2, 3, 4, 5, 6))
            };
            // The blob, including its 0 and 255 bytes, is set under a password before Insert and
            // must come back byte for byte from GetAzureCertificateData with that same password.
            tCertificate.SetAzureCertificateData("password", tData);
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                tCertificate.Insert(tConnection);
                foreach (string tThumbprint in new[] { "C3", "A1" })
                {
                    new TBLAzureCertificate() { OwnerID = m_OwnerID, AzureThumbprint = tThumbprint }.Insert(tConnection);
                }
                TBLAzureCertificate tRead = TBLAzureCertificate.GetTBLAzureCertificate(tCertificate.AzureCertificateID, tConnection);
                Assert.Equal("証明書", tRead.AzureCertificateName);
                Assert.Equal("management.example", tRead.AzureAccessFQDN);
                Assert.Equal(8443, tRead.AzureAccessPort);
                Assert.Equal("2014-06-01", tRead.AzureAccessMSVersion);
                // Worked value: 2030-01-02 03:04:05.006 is saved as 20300102030405006, which is
                // fourteen digits from year to second plus three digits of milliseconds.
                Assert.Equal("20300102030405006", tRead.AzureExpirationTime.SaveDateTimeWithMillisec);
                Assert.Equal(tData, tRead.GetAzureCertificateData("password"));
                // Each of 1500 other passwords must throw CryptographicException rather than
                // return some bytes.
                foreach (int tTry in Enumerable.Range(0, 1500))
                {
                    Assert.Throws<CryptographicException>(() => tRead.GetAzureCertificateData("other" + tTry));
                }
                // B2 was inserted first, then C3 and A1, so the result A1, B2, C3 shows that this
                // lookup sorts by thumbprint and not by insert order.
                Assert.Equal(new[] { "A1", "B2", "C3" }, TBLAzureCertificate.GetTBLAzureCertificatesWithOwnerID(m_OwnerID, tConnection).Select(c => c.AzureThumbprint));
            }
        }

        [Fact]
        public void AzureApplication_KeepsItsClientSecretAndDisplayName()
        {
            TBLAzureApplication tApplication = new TBLAzureApplication()
            {
                OwnerID = m_OwnerID, DisplayName = "アプリ 'one'", ApplicationID = "app-id", DirectoryID = "dir-id", CredentialPassword = "cred", ClientSecret = "s3cr3t"
            };
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                tApplication.Insert(tConnection);
                TBLAzureApplication tRead = TBLAzureApplication.GetTBLAzureApplication(tApplication.AzureApplicationID, tConnection);
                Assert.Equal("アプリ 'one'", tRead.DisplayName);
                Assert.Equal("s3cr3t", tRead.ClientSecret);
                Assert.Equal("app-id", tRead.ApplicationID);
                Assert.Equal("dir-id", tRead.DirectoryID);
                Assert.Equal("cred", tRead.CredentialPassword);

                //行だけからはパスワードもシークレットも得られない
                string tRow = null;
                DBTableSQLBase.GetTBL("Select * From B02T Where B02000 = " + DBTableSQLBase.SetDBString(tApplication.AzureApplicationID), tConnection,
                    r => { tRow = r.GetDBString("B02801"); return null; });
                BSTRX tItems = new BSTRX(tRow, BSTRX.StringStyle.Base64Extension);
                Assert.DoesNotContain("cred", tItems.Items);
                // In the old layout built below, item 2 holds the credential password that keys
                // item 3. Here a key made from the stored item 2 must fail, so the row no longer
                // carries what decodes the secret.
                Assert.Throws<CryptographicException>(() => new CryptoP2(tApplication.AzureApplicationID + tItems[2] + "CLIENT_SECRET_SALT_PLACEHOLDER").Decode(tItems[3]));
            }

            //StoreSecretKeyより前の形式(平文のパスワード)の行も読める
            BSTRX tOldItems = new BSTRX(4);
            tOldItems[0] = "app-id";
            tOldItems[2] = "cred";
            tOldItems[3] = new CryptoP2("old-id" + "cred" + "CLIENT_SECRET_SALT_PLACEHOLDER").Encode("s3cr3t");
            // Builds an old-layout record by hand: field 0 is the application ID, 3 the
            // Base64Extension item string, 4 and 5 the initial date-time, and 6 the text 0. The
            // constructor must take the credential from item 2 and decode the secret with it.
            BSTRX tOldRecord = new BSTRX(7);
            tOldRecord[0] = "old-id";
            tOldRecord[3] = tOldItems.Base64Extension;
            tOldRecord[4] = tOldRecord[5] = UTCDateTime.InitialDateTime.SaveDateTimeWithMillisec;
            tOldRecord[6] = "0";
            TBLAzureApplication tOld = new TBLAzureApplication(tOldRecord.Base64Extension);
            Assert.Equal("cred", tOld.CredentialPassword);
            Assert.Equal("s3cr3t", tOld.ClientSecret);
        }

        [Fact]
        public void AzureApplications_OrderedByTheStoredDisplayName_ComeInTheNamesOrder()
        {
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                foreach (string tName in new[] { "日本", "beta", "alpha", "Alpha", "alph" })
                {
                    new TBLAzureApplication() { OwnerID = m_OwnerID, DisplayName = tName }.Insert(tConnection);
                }
                TBLAzureApplication[] tApplications = TBLAzureApplication.GetTBLAzureApplications(
                    "Select * From B02T Where B02101 = " + DBTableSQLBase.SetDBString(m_OwnerID) + " Order by B02001", tConnection);
                // The expected list is the ordinal order of the names: A (0x41) sorts before a
                // (0x61), alph before alpha as its prefix, and the kanji after all ASCII, so the
                // stored column must sort the same way.
                Assert.Equal(new[] { "Alpha", "alph", "alpha", "beta", "日本" }, tApplications.Select(a => a.DisplayName));
            }
        }
    }
}
