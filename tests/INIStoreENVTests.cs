/*
 * Tests the static INIStoreENV settings against their file, SmallStoreENV.ini. The first property
 * read supplies built-in defaults and creates the file. Save and Reload round-trip values through
 * the file, and Refresh picks up edits made to the file. The retry interval is derived from a base
 * and a random multiplier.
 */
using System.IO;
using lorrevia.com.Bridge.Common;
using Xunit;

namespace lorrevia.com.Bridge.Tests
{
    [Collection("Store")]
    public class INIStoreENVTests
    {
        private readonly StoreFixture m_Fixture;

        public INIStoreENVTests(StoreFixture inFixture)
        {
            m_Fixture = inFixture;
        }

        [Fact]
        public void INIStoreENV_DefaultsSaveReloadRefreshAndRetryInterval()
        {
            //the fixture removed SmallStoreENV.ini before anything read INIStoreENV
            string tPath = Path.Combine(m_Fixture.INIFolder, "SmallStoreENV.ini");
            Assert.Equal("BRGStoreGate", INIStoreENV.StoreGateSiteName);
            Assert.Equal(30000, INIStoreENV.WebServiceTimeoutMillisecond);
            Assert.Equal(1, INIStoreENV.WebServiceRetryCount);
            // The file exists now even though nothing has been saved yet, so the first read alone
            // creates it.
            Assert.True(File.Exists(tPath));

            INIStoreENV.StoreGateSiteName = "Gate";
            INIStoreENV.WebServiceRetryCount = 4;
            INIStoreENV.Save();
            // The 9 lives only in memory, so Reload discards it and reads back the 4 that Save
            // wrote.
            INIStoreENV.WebServiceRetryCount = 9;
            INIStoreENV.Reload();
            Assert.Equal("Gate", INIStoreENV.StoreGateSiteName);
            Assert.Equal(4, INIStoreENV.WebServiceRetryCount);

            INIStoreENV.WebServiceRetryCount = 7;
            // The file is unchanged here, so Refresh keeps the in-memory 7 rather than rereading
            // the saved 4. After the append, the file holds both the saved 4 and the appended 5,
            // and the later line wins.
            INIStoreENV.Refresh();
            Assert.Equal(7, INIStoreENV.WebServiceRetryCount);
            File.AppendAllText(tPath, "WebServiceRetryCount=5\n");
            INIStoreENV.Refresh();
            Assert.Equal(5, INIStoreENV.WebServiceRetryCount);

            INIStoreENV.WebServiceRetryBaseMilliseconds = 100;
            INIStoreENV.WebServiceRetryRandomMinimumValue = 2;
            INIStoreENV.WebServiceRetryRandomMaximumValue = 3;
            // With a base of 100 and multipliers from 2 to 3, each draw must be 200 or 300. Fifty
            // draws make an out-of-range value likely to show, but they do not prove that both
            // values occur.
            for (int tCount = 0; tCount < 50; tCount++)
            {
                Assert.Contains(INIStoreENV.WebServiceRetryRetryIntervalMilliseconds, new[] { 200, 300 });
            }
        }
    }
}
