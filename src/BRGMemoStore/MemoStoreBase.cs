/*
 * Keeps a string-keyed dictionary of memo values for one MemoID, owner and use type, and loads it
 * from and saves it to a TBLMemoStore row over a StoreDBConnect opened with AppName. The first
 * constructor starts an unsaved memo under a new GUID; the second loads an existing memo by ID
 * through Reload. The indexer, Remove, Clear and ExpireTime raise m_Updated. Save and the release
 * method registered with AddRelease run the before-save handlers, then insert or update the row,
 * with the dictionary carried as the single string EncodeString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace lorrevia.com.Bridge.Common
{
    public abstract class MemoStoreBase : DisposeBase
    {
        // AppName、OwnerID、UseTypeは正確でないとデータ不整合となります。
        private string m_AppName; //アプリケーション名
        private string m_MemoID; //メモID
        private string m_OwnerID; //オーナーID
        private UseTypeCode m_UseType; //利用用途分類(UseTypeCode.KeyValueStore使用)
        private UTCDateTime m_ExpireTime; //失効日時(UTC)(デフォルトは9999年)
        private bool m_Updated; //情報が記憶された情報と異なるかどうか(trueなら異なる)
        /// <summary>
        /// When true, the next save inserts the row without a transaction; doReload_DB sets this
        /// from the lookup, and doSave_DB clears it after inserting.
        /// </summary>
        private bool m_NotFound; //DBが存在しなかったかどうか(trueなら存在しない)
        private Dictionary<string, string> m_MemoDictionary; //情報

        /// <summary>
        /// Each handler receives a fresh MemoStoreBeforeSaveEventArgs and can set Cancel to stop
        /// the save; the delegate is invoked on every read of Updated as well as in Save.
        /// </summary>
        public MemoStoreBeforeSaveEventHandler MemoStoreBeforeSaveEvent;

        public string AppName
        {
            get
            {
                return m_AppName;
            }
            set
            {
                m_AppName = value;
            }
        }

        public string MemoID
        {
            get
            {
                return m_MemoID;
            }
        }

        public string OwnerID
        {
            get
            {
                return m_OwnerID;
            }
        }

        public UseTypeCode UseType
        {
            get
            {
                return m_UseType;
            }
        }

        public UTCDateTime ExpireTime
        {
            get
            {
                return m_ExpireTime;
            }
            set
            {
                m_ExpireTime = value;
                m_Updated = true;
            }
        }

        public bool Updated
        {
            get
            {
                // A cancelling handler makes this report false even when changes are pending.
                if (!BeforeSave())
                {
                    return false;
                }
                return m_Updated;
            }
        }

        /// <summary>
        /// Only the flag changes: pending edits stay in the dictionary, but doRelease will not save
        /// them, and only Reload restores the stored values.
        /// </summary>
        public void ResetUpdated()
        {
            m_Updated = false;
        }

        public bool NotFound
        {
            get
            {
                return m_NotFound;
            }
            protected set
            {
                m_NotFound = value;
            }
        }

        protected Dictionary<string, string> MemoDictionary
        {
            get
            {
                return m_MemoDictionary;
            }
        }

        #region 追加 2013/10/30

        public MemoStoreBase(string inAppName, string inOwnerID, UseTypeCode inUseType)
        {
            AddRelease(new ReleaseMethod(doRelease));
            m_AppName = inAppName;
            // A new GUID together with m_NotFound true means the first Save inserts a row instead
            // of looking one up.
            m_MemoID = GUID.GetGUID();
            m_OwnerID = inOwnerID;
            m_UseType = inUseType;
            m_ExpireTime = UTCDateTime.MaxDateTime;
            m_Updated = false;
            m_NotFound = true;
            Clear();
        }

        public void Clear()
        {
            // Updated becomes true only when entries are actually discarded. In the constructor
            // the dictionary is still null, so a new memo starts unchanged, and clearing an empty
            // dictionary also lowers a flag raised earlier, for example by ExpireTime.
            if (m_MemoDictionary == null)
            {
                m_Updated = false;
            }
            else if (m_MemoDictionary.Count == 0)
            {
                m_Updated = false;
            }
            else
            {
                m_Updated = true;
            }
            m_MemoDictionary = new Dictionary<string, string>();
        }

        #endregion

        public MemoStoreBase(string inAppName, string inOwnerID, UseTypeCode inUseType, string inMemoID)
        {
            AddRelease(new ReleaseMethod(doRelease));
            m_AppName = inAppName;
            m_MemoID = inMemoID;
            m_OwnerID = inOwnerID;
            m_UseType = inUseType;
            m_Updated = false;
            // m_ExpireTime and m_NotFound are not set here, because doReload_DB sets both from the
            // lookup.
            Reload();
        }

        public string[] Keys
        {
            get
            {
                // Returns a copied array, so callers can add or remove keys while iterating over
                // it.
                return m_MemoDictionary.Keys.ToArray();
            }
        }

        public string this[string inKey]
        {
            get
            {
                // A missing key reads as an empty string, which cannot be told apart from a stored
                // empty value; use ContainsKey to distinguish them.
                if (!m_MemoDictionary.ContainsKey(inKey))
                {
                    return string.Empty;
                }
                return m_MemoDictionary[inKey];
            }
            set
            {
                // Writing an equal value leaves m_Updated unchanged; a null key makes the
                // Dictionary throw ArgumentNullException.
                if (m_MemoDictionary.ContainsKey(inKey))
                {
                    if (m_MemoDictionary[inKey] != value)
                    {
                        m_MemoDictionary[inKey] = value;
                        m_Updated = true;
                    }
                }
                else
                {
                    m_MemoDictionary.Add(inKey, value);
                    m_Updated = true;
                }
            }
        }

        public string EncodeString
        {
            get
            {
                // Keys go to even slots and each value to the slot after its key, so
                // {"a":"1","b":"2"} becomes ["a","1","b","2"] before Base64Extension produces the
                // string.
                BSTRX tBSTR = new BSTRX(m_MemoDictionary.Count * 2);
                int tIndex = 0;
                foreach (string tKey in m_MemoDictionary.Keys)
                {
                    tBSTR[tIndex] = tKey;
                    tBSTR[tIndex + 1] = m_MemoDictionary[tKey];
                    tIndex = tIndex + 2;
                }
                return tBSTR.Base64Extension;
            }
            set
            {
                // Setting this replaces the whole dictionary without touching m_Updated; a key
                // that repeats in the encoded pairs makes Dictionary.Add throw ArgumentException.
                m_MemoDictionary = new Dictionary<string, string>();
                BSTRX tBSTR = new BSTRX(value, BSTRX.StringStyle.Ext);
                for (int tCount = 0; tCount < tBSTR.Items.Length; tCount = tCount + 2)
                {
                    m_MemoDictionary.Add(tBSTR[tCount], tBSTR[tCount + 1]);
                }
            }
        }

        public bool ContainsKey(string inKey)
        {
            return m_MemoDictionary.ContainsKey(inKey);
        }

        public void Remove(string inKey)
        {
            if (!m_MemoDictionary.ContainsKey(inKey))
            {
                return;
            }
            m_MemoDictionary.Remove(inKey);
            m_Updated = true;
        }

        #region メモ取得

        public void Reload()
        {
            m_Updated = false;
            doReload_DB();
        }

        private void doReload_DB()
        {
            using (StoreDBConnect tConnection = new StoreDBConnect(m_AppName))
            {
                // The row must match MemoID, owner and use type together. When none matches, the
                // memo is emptied, its expiry is reset to the maximum and m_NotFound is set, so
                // the next Save inserts.
                TBLMemoStore tMemoStore = TBLMemoStore.FindTBLMemoStore(tConnection, m_MemoID, m_OwnerID, UseType);
                if (tMemoStore == null)
                {
                    m_ExpireTime = UTCDateTime.MaxDateTime;
                    m_MemoDictionary = new Dictionary<string, string>();
                    m_NotFound = true;
                }
                else
                {
                    m_NotFound = false;
                    m_ExpireTime = tMemoStore.ExpireTime;
                    EncodeString = tMemoStore.MemoData;
                }
            }
        }

        #endregion

        public void Cancel()
        {
            m_Updated = false;
        }


        public virtual void Save()
        {
            if (!BeforeSave())
            {
                return;
            }
            doSave_DB();
            m_Updated = false;
        }

        private bool BeforeSave()
        {
            if (MemoStoreBeforeSaveEvent != null)
            {
                MemoStoreBeforeSaveEventArgs tMemoStoreBeforeSave = new MemoStoreBeforeSaveEventArgs();
                MemoStoreBeforeSaveEvent(this, tMemoStoreBeforeSave);
                if (tMemoStoreBeforeSave.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        #region メモ保存

        private void doSave_DB()
        {
            using (StoreDBConnect tConnection = new StoreDBConnect(m_AppName))
            {
                // A memo that was never found is inserted outright and then treated as existing,
                // so later saves take the transactional path below.
                if (m_NotFound)
                {
                    doGetInsert_DB().Insert(tConnection);
                    m_NotFound = false;
                    return;
                }
                tConnection.BeginTransaction();
                // The row is re-read through GetTBLMemoStoreWithLock inside the transaction. If it
                // has disappeared since loading, it is inserted again; otherwise owner, use type,
                // expiry and data are all overwritten.
                TBLMemoStore tMemoStore = TBLMemoStore.GetTBLMemoStoreWithLock(m_MemoID, tConnection);
                if (tMemoStore == null)
                {
                    tMemoStore = doGetInsert_DB();
                    tMemoStore.Insert(tConnection);
                }
                else
                {
                    tMemoStore.OwnerID = m_OwnerID;
                    tMemoStore.UseType = m_UseType;
                    tMemoStore.ExpireTime = m_ExpireTime;
                    tMemoStore.MemoData = EncodeString;
                    tMemoStore.Update(tConnection);
                }
                tConnection.CommitTransaction();
            }
        }

        private TBLMemoStore doGetInsert_DB()
        {
            return new TBLMemoStore()
            {
                MemoID = this.m_MemoID,
                OwnerID = this.m_OwnerID,
                UseType = this.UseType,
                ExpireTime = this.ExpireTime,
                MemoData = this.EncodeString
            };
        }

        #endregion

        private void doRelease()
        {
            // Returns when nothing changed or a handler cancels; otherwise Save runs the handlers
            // a second time and can still be cancelled there.
            if(!Updated)
            {
                return;
            }
            Save();
        }
    }

    /// <summary>
    /// Passed to MemoStoreBeforeSaveEvent handlers. Cancel starts false, and setting it true makes
    /// BeforeSave return false.
    /// </summary>
    public class MemoStoreBeforeSaveEventArgs : EventArgs
    {
        private bool m_Cancel;//キャンセルフラグ

        public bool Cancel
        {
            get
            {
                return m_Cancel;
            }
            set
            {
                m_Cancel = value;
            }
        }

        public MemoStoreBeforeSaveEventArgs()
        {
            m_Cancel = false;
        }
    }
}
