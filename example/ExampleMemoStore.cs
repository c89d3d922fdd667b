/*
 * Fixes the name "BridgeExample" and use type DIRMemoStore for the memo store base, taking an
 * owner ID and, optionally, the ID of a saved memo.
 */
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.Bridge.Example
{
    /// <summary>
    /// このサンプルのメモストアです。
    /// </summary>
    public class ExampleMemoStore : MemoStoreBase
    {
        public ExampleMemoStore(string inOwnerID) : base("BridgeExample", inOwnerID, UseTypeCode.DIRMemoStore) { }

        public ExampleMemoStore(string inOwnerID, string inMemoID) : base("BridgeExample", inOwnerID, UseTypeCode.DIRMemoStore, inMemoID) { }
    }
}
