/*
 * Owns one open ADO.NET connection and at most one current transaction. Commands made by
 * CreateCommand carry that transaction, so GetTBL and table writes join it without handling it
 * themselves. A transaction starts with BeginTransaction and ends with CommitTransaction or with
 * Dispose, which rolls back anything still open before closing the connection.
 */
using System;
using System.Data.Common;

namespace lorrevia.com.Bridge.DB
{
    /// <summary>
    /// DB接続の基底クラスです。トランザクション中はすべてのSQLをそのトランザクション上で実行します。
    /// </summary>
    public abstract class DBConnectionBase : IDisposable
    {
        private DbConnection m_Connection; //接続
        private DbTransaction m_Transaction; //実行中のトランザクション(なければnull)
        private int m_CommandTimeout; //コマンドのタイムアウト(秒)

        /// <summary>
        /// 接続を開きます。
        /// </summary>
        protected DBConnectionBase(DbConnection inConnection)
        {
            m_Connection = inConnection;
            // This 30-second default is used by table writes and by the GetTBL overloads that take
            // no timeout of their own.
            m_CommandTimeout = 30;
            m_Connection.Open();
        }

        /// <summary>
        /// トランザクション中かどうかを取得します。
        /// </summary>
        public bool InTransaction
        {
            get
            {
                // CommitTransaction and Dispose both reset the field to null, so this turns false
                // again after either one.
                return m_Transaction != null;
            }
        }

        /// <summary>
        /// コマンドのタイムアウト(秒)を取得したり設定したりします。
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                return m_CommandTimeout;
            }
            set
            {
                m_CommandTimeout = value;
            }
        }

        /// <summary>
        /// トランザクションを開始します。
        /// </summary>
        public void BeginTransaction()
        {
            m_Transaction = m_Connection.BeginTransaction();
        }

        /// <summary>
        /// トランザクションをコミットします。
        /// </summary>
        public void CommitTransaction()
        {
            m_Transaction.Commit();
            m_Transaction.Dispose();
            m_Transaction = null;
        }

        /// <summary>
        /// この接続(トランザクション中はそのトランザクション)で実行するコマンドを作成します。
        /// </summary>
        internal DbCommand CreateCommand(string inSQL, int inCommandTimeout)
        {
            DbCommand tCommand = m_Connection.CreateCommand();
            tCommand.CommandText = inSQL;
            tCommand.CommandTimeout = inCommandTimeout;
            // The field is null outside a transaction, so the command then runs on the connection
            // alone.
            tCommand.Transaction = m_Transaction;
            return tCommand;
        }

        /// <summary>
        /// 接続を閉じます。コミットされていないトランザクションはロールバックされます。
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_Transaction != null)
                {
                    m_Transaction.Rollback();
                    m_Transaction.Dispose();
                    m_Transaction = null;
                }
            }
            finally
            {
                // This is in finally so the connection is released even if the rollback throws.
                m_Connection.Dispose();
            }
        }
    }
}
