/*
 * Runs the write side of a table class. The derived class registers callbacks that build INSERT,
 * UPDATE and DELETE text, and Insert, Update and Delete run that text on a connection. Any
 * failure, or a change to other than exactly one row, calls the recover callback before throwing.
 * SetInterface must run before Clear or any write, since each of them calls a registered delegate.
 */
using System.Data.Common;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.Bridge.DB
{
    /// <summary>
    /// テーブルクラスの基底クラスです。SQLは派生クラスのコールバックから取得します。
    /// </summary>
    public abstract class DBTableBase
    {
        /// <summary>
        /// INSERT/UPDATE/DELETEのSQLを返すコールバック
        /// </summary>
        public delegate string DBCallBackDelegate();
        /// <summary>
        /// レコードをクリアするコールバック
        /// </summary>
        public delegate void ClearCallBackDelegate();
        /// <summary>
        /// SQLが失敗した時に内部項目を戻すコールバック
        /// </summary>
        public delegate void RecoverCallBackDelegate();
        /// <summary>
        /// 読み込んだ行からオブジェクトを作成するコールバック
        /// </summary>
        public delegate DBTableBase NewObjectDelegate(DBReaderBase inReader);

        private DBCallBackDelegate m_InsertCallBack;
        private DBCallBackDelegate m_UpdateCallBack;
        private DBCallBackDelegate m_DeleteCallBack;
        private ClearCallBackDelegate m_ClearCallBack;
        private RecoverCallBackDelegate m_RecoverCallBack;

        protected DBTableBase()
        {
        }

        /// <summary>
        /// The reader is not used here; derived classes read the row themselves.
        /// </summary>
        protected DBTableBase(DBReaderBase inReader)
        {
        }

        /// <summary>
        /// コールバックを設定します。
        /// </summary>
        protected void SetInterface(DBCallBackDelegate inInsert, DBCallBackDelegate inUpdate, DBCallBackDelegate inDelete, ClearCallBackDelegate inClear, RecoverCallBackDelegate inRecover)
        {
            m_InsertCallBack = inInsert;
            m_UpdateCallBack = inUpdate;
            m_DeleteCallBack = inDelete;
            m_ClearCallBack = inClear;
            m_RecoverCallBack = inRecover;
        }

        /// <summary>
        /// レコードを初期値に戻します。
        /// </summary>
        public void Clear()
        {
            m_ClearCallBack();
        }

        /// <summary>
        /// レコードを登録します。
        /// </summary>
        public void Insert(DBConnectionBase inConnection)
        {
            // The callback runs before the command, so it may already have changed in-memory
            // fields such as the update count. This is why doExecute recovers on failure.
            doExecute(m_InsertCallBack(), inConnection);
        }

        /// <summary>
        /// レコードを更新します。更新回数が読み込んだ時と異なる場合は失敗します。
        /// </summary>
        public void Update(DBConnectionBase inConnection)
        {
            doExecute(m_UpdateCallBack(), inConnection);
        }

        /// <summary>
        /// レコードを削除します。更新回数が読み込んだ時と異なる場合は失敗します。
        /// </summary>
        public void Delete(DBConnectionBase inConnection)
        {
            doExecute(m_DeleteCallBack(), inConnection);
        }

        /// <summary>
        /// SQLを実行します。失敗した場合と1行も変更されなかった場合は内部項目を戻して例外を投げます。
        /// </summary>
        private void doExecute(string inSQL, DBConnectionBase inConnection)
        {
            int tCount;
            try
            {
                using (DbCommand tCommand = inConnection.CreateCommand(inSQL, inConnection.CommandTimeout))
                {
                    tCount = tCommand.ExecuteNonQuery();
                }
            }
            catch
            {
                // Restores the fields the callback changed, then rethrows the original exception
                // unchanged.
                m_RecoverCallBack();
                throw;
            }
            // Zero rows means the WHERE clause found nothing, for example because another writer
            // changed the update count. More than one means the key matched several rows. Both
            // cases raise UserException with the count, as in "DB Error -- 0 rows changed".
            if (tCount != 1)
            {
                m_RecoverCallBack();
                throw new UserException("DB Error -- " + tCount.ToString() + " rows changed");
            }
        }
    }
}
