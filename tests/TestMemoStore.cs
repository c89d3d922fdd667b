using lorrevia.com.Bridge.Common;

namespace lorrevia.com.Bridge.Tests
{
    /// <summary>
    /// A memo store as the library's callers derive one from MemoStoreBase.
    /// </summary>
    public class TestMemoStore : MemoStoreBase
    {
        public TestMemoStore(string inOwnerID) : base(StoreFixture.AppName, inOwnerID, UseTypeCode.DIRMemoStore) { }

        public TestMemoStore(string inOwnerID, string inMemoID) : base(StoreFixture.AppName, inOwnerID, UseTypeCode.DIRMemoStore, inMemoID) { }
    }
}
