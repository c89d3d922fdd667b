using System.Data.SqlClient;

namespace lorrevia.com.Bridge.DB
{
    /// <summary>
    /// SQL Serverへの接続です。
    /// </summary>
    public class DBConnectionSQL : DBConnectionBase
    {
        /// <summary>
        /// SQL Serverに接続します。
        /// </summary>
        public DBConnectionSQL(string inAppName, string inFQDN, string inPort, string inDBName, int inConnectTimeoutSeconds, int inMaxPoolSize, string inUser, string inPassword)
            : base(new SqlConnection(new SqlConnectionStringBuilder()
            {
                DataSource = inFQDN + "," + inPort,
                InitialCatalog = inDBName,
                UserID = inUser,
                Password = inPassword,
                ConnectTimeout = inConnectTimeoutSeconds,
                MaxPoolSize = inMaxPoolSize,
                ApplicationName = inAppName
            }.ConnectionString))
        {
        }
    }
}
