/*
 * Builds an administrator connection string to master. The login comes from AdminUser and
 * AdminPassword in CommonDB.ini, which is read once when the object is created, with fixed
 * defaults when a key is absent.
 */
using System.Data.SqlClient;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// DBサーバーの管理者の設定(CommonDB.ini)です。記述がない場合は初期値を返します。
    /// </summary>
    public class INICommonDB
    {
        private const string c_FileName = "CommonDB.ini";
        private INIFile m_INIFile;

        public INICommonDB()
        {
            m_INIFile = new INIFile(new BRGEnvironments(BRGEnvironments.BridgeSystemCD).INIFileFolderPath, c_FileName, false, false);
        }

        /// <summary>
        /// DB作成用の接続文字列(管理者でmasterに接続する)を取得します。
        /// </summary>
        public string GetDBCreateConnectString(string inAppName, string inFQDN, int inPort)
        {
            // DataSource uses SQL Server's "host,port" form, for example "db1,1433".
            return new SqlConnectionStringBuilder()
            {
                DataSource = inFQDN + "," + inPort.ToString(),
                InitialCatalog = "master",
                UserID = m_INIFile["AdminUser"].GetStringSingleValue("sa"),
                Password = m_INIFile["AdminPassword"].GetStringSingleValue("Bridge#Admin1"),
                ApplicationName = inAppName
            }.ConnectionString;
        }
    }
}
