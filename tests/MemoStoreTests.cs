/*
 * Tests MemoStoreBase through TestMemoStore. The tests cover round-tripping keys and values, and
 * removing and clearing entries. They check that expiry, another owner and a cancelled save all
 * read back as NotFound. They also show that disposing a memo saves it only when it was changed.
 * Each block reopens the memo by ID in a fresh instance, so every value checked comes from the
 * database.
 */
using System;
using System.Linq;
using lorrevia.com.Bridge.Common;
using Xunit;

namespace lorrevia.com.Bridge.Tests
{
    [Collection("Store")]
    public class MemoStoreTests
    {
        private readonly string m_OwnerID = GUID.GetGUID();

        [Fact]
        public void Memo_SavedAndReloaded_KeepsItsValues_AndRemoveAndClearAreSaved()
        {
            string tMemoID;
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID))
            {
                // The values hold non-ASCII text, a colon, an empty string and a newline, and one
                // key contains a colon. The round trip shows that none of these split or corrupt
                // an entry.
                tMemo["name"] = "値:1";
                tMemo["empty"] = string.Empty;
                tMemo["3:x"] = "a\nb";
                tMemo.Save();
                tMemoID = tMemo.MemoID;
            }
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID, tMemoID))
            {
                Assert.False(tMemo.NotFound);
                // Key order is not relied on, so keys are sorted ordinally before comparing.
                Assert.Equal(new[] { "3:x", "empty", "name" }, tMemo.Keys.OrderBy(k => k, StringComparer.Ordinal));
                Assert.Equal("値:1", tMemo["name"]);
                Assert.Equal(string.Empty, tMemo["empty"]);
                Assert.Equal("a\nb", tMemo["3:x"]);
                // When ExpireTime is never set, the memo is saved with UTCDateTime.MaxDateTime,
                // compared as millisecond text.
                Assert.Equal(UTCDateTime.MaxDateTime.SaveDateTimeWithMillisec, tMemo.ExpireTime.SaveDateTimeWithMillisec);
                tMemo.Remove("name");
                tMemo.Save();
            }
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID, tMemoID))
            {
                Assert.Equal(new[] { "3:x", "empty" }, tMemo.Keys.OrderBy(k => k, StringComparer.Ordinal));
                // After Clear and Save the memo still exists but holds no keys, which differs from
                // NotFound.
                tMemo.Clear();
                tMemo.Save();
            }
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID, tMemoID))
            {
                Assert.False(tMemo.NotFound);
                Assert.Empty(tMemo.Keys);
            }
            // The same memo ID under a different owner reads as NotFound.
            using (TestMemoStore tMemo = new TestMemoStore("another owner", tMemoID))
            {
                Assert.True(tMemo.NotFound);
            }
        }

        [Fact]
        public void Memo_WithAnExpireTimeInThePast_ReadsAsNotFound()
        {
            string tMemoID;
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID))
            {
                tMemo["k"] = "v";
                // The expiry is one minute in the past, so the saved memo reads back as NotFound
                // with no keys.
                tMemo.ExpireTime = new UTCDateTime(DateTime.UtcNow.AddMinutes(-1));
                tMemo.Save();
                tMemoID = tMemo.MemoID;
            }
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID, tMemoID))
            {
                Assert.True(tMemo.NotFound);
                Assert.Empty(tMemo.Keys);
            }
        }

        [Fact]
        public void MemoStoreBeforeSaveEvent_ThatCancels_StopsTheSave()
        {
            string tMemoID;
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID))
            {
                // The handler cancels every save, so Save stores nothing and the ID cannot be
                // found afterwards.
                tMemo.MemoStoreBeforeSaveEvent += (inSender, inArgs) => inArgs.Cancel = true;
                tMemo["k"] = "v";
                tMemo.Save();
                tMemoID = tMemo.MemoID;
            }
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID, tMemoID))
            {
                Assert.True(tMemo.NotFound);
            }
        }

        [Fact]
        public void Dispose_SavesAnUpdatedMemo_AndLeavesAnUnchangedOneAsItIs()
        {
            string tMemoID;
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID))
            {
                // Save is never called here: leaving the using block disposes the memo, and the
                // disposal writes it.
                tMemo["k"] = "1";
                tMemoID = tMemo.MemoID;
            }
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID, tMemoID))
            {
                Assert.Equal("1", tMemo["k"]);
            }
            // Reading without changing leaves UpdateCount at 0 after the first write. Changing k
            // before disposal raises it to 1.
            Assert.Equal(0, UpdateCountOf(tMemoID));
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID, tMemoID))
            {
                tMemo["k"] = "2";
            }
            Assert.Equal(1, UpdateCountOf(tMemoID));
            using (TestMemoStore tMemo = new TestMemoStore(m_OwnerID, tMemoID))
            {
                Assert.Equal("2", tMemo["k"]);
            }
        }

        /// <summary>
        /// Reads the memo row directly on its own connection, so the count reflects what was
        /// written rather than an object's in-memory state.
        /// </summary>
        private static int UpdateCountOf(string inMemoID)
        {
            using (StoreDBConnect tConnection = new StoreDBConnect(StoreFixture.AppName))
            {
                return TBLMemoStore.GetTBLMemoStore(inMemoID, tConnection).UpdateCount;
            }
        }
    }
}
