/*
 * Creates the store database from three SQL scripts embedded in the assembly, run in the order
 * database, user, tables over a connection made without a target database. Each script is read
 * line by line, filtered, filled in with the database name, file paths, sizes and credentials, and
 * sent as one command. The size fields are static, so values set through DBSizeMB or DBLogSizeMB
 * apply to every later CreateDB.
 */
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Reflection;
using lorrevia.com.Bridge.DB;
namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// ストアDB生成行うクラスです。
    /// </summary>
    public class StoreDBCreator
    {
        //DBサイズ
        private static int s_DBSizeMB = 1024;
        //DBログサイズ
        private static int s_DBLogSizeMB = 512;

        /// <summary>
        /// ストアDB生成時のDBサイズ(MB)を取得したり、設定を行ったりします。
        /// </summary>
        public static int DBSizeMB
        {
            get
            {
                return s_DBSizeMB;
            }
            set
            {
                s_DBSizeMB = value;
            }
        }

        /// <summary>
        /// ストアDB生成時のDBログサイズ(MB)を取得したり、設定を行ったりします。
        /// </summary>
        public static int DBLogSizeMB
        {
            get
            {
                return s_DBLogSizeMB;
            }
            set
            {
                s_DBLogSizeMB = value;
            }
        }

        /// <summary>
        /// ストアDBを生成を行います。
        /// </summary>
        /// <param name="inFolderPath">DB等を生成するフォルダパスを設定します。</param>
        public static void CreateDB(string inFolderPath)
        {
            // File names come from StoreDBName: a name "Store" gives Store.mdf and Store_log.ldf
            // inside inFolderPath.
            string tDBFilePath = Path.Combine(inFolderPath, INIStoreCentral.StoreDBName + ".mdf");
            string tDBLogFilePath = Path.Combine(inFolderPath, INIStoreCentral.StoreDBName + "_log.ldf");

            //生成
            StringBuilder tCreateDBSQL = GetSQL(
                "lorrevia.com.Bridge.Common.CreateDB.sql",
                INIStoreCentral.StoreDBName,
                tDBFilePath,
                s_DBSizeMB.ToString(),
                tDBLogFilePath,
                s_DBLogSizeMB.ToString(),
                INIStoreCentral.StoreDBUser,
                INIStoreCentral.StoreDBPassword
            );
            
            //ユーザー
            StringBuilder tCreateUserSQL = GetSQL(
                "lorrevia.com.Bridge.Common.CreateUser.sql",
                INIStoreCentral.StoreDBName,
                tDBFilePath,
                s_DBSizeMB.ToString(),
                tDBLogFilePath,
                s_DBLogSizeMB.ToString(),
                INIStoreCentral.StoreDBUser,
                INIStoreCentral.StoreDBPassword
            );

            //テーブル
            StringBuilder tCreateTBLSQL = GetSQL(
                "lorrevia.com.Bridge.Common.CreateTBL.sql",
                INIStoreCentral.StoreDBName,
                tDBFilePath,
                s_DBSizeMB.ToString(),
                tDBLogFilePath,
                s_DBLogSizeMB.ToString(),
                INIStoreCentral.StoreDBUser,
                INIStoreCentral.StoreDBPassword
            );
            //  DB作成用のconnectionString(DBやユーザー等はない状態で接続するもの)を作成する
            INICommonDB tINICommonDB = new INICommonDB();
            string tConnectString = tINICommonDB.GetDBCreateConnectString("StoreDBCreator", INIStoreCentral.StoreDBFQDN, INIStoreCentral.StoreDBPort);
            using (SqlConnection tSqlConnection = new SqlConnection(tConnectString))
            {
                tSqlConnection.Open();
                // The three commands run in order on one open connection, and an exception from
                // any of them stops the ones after it.
                new SqlCommand(tCreateDBSQL.ToString(), tSqlConnection).ExecuteNonQuery();
                new SqlCommand(tCreateUserSQL.ToString(), tSqlConnection).ExecuteNonQuery();
                new SqlCommand(tCreateTBLSQL.ToString(), tSqlConnection).ExecuteNonQuery();
            }
        }

        private static StringBuilder GetSQL(string inResource,string inDBName, string inDBPath,string inDBSize,string inLogPath,string inLogSize,string inUserName,string inPassword)
        {
            StringBuilder tSQL = new StringBuilder();
            // The resource is decoded as Shift_JIS, so the script files must be saved in that
            // encoding.
            using (TextReader tTextReader = new TextReader(Assembly.GetExecutingAssembly(), inResource, TextEncode.Shift_JIS))
            {
                while(tTextReader.Read())
                {
                    // Lines are trimmed before CheckSql, so an indented GO or comment line is
                    // still recognized.
                    string tSql = tTextReader.Line.Trim();
                    // Each kept line goes through string.Format with {0} name, {1} data path, {2}
                    // size, {3} log path, {4} log size, {5} user and {6} password. Literal braces
                    // in a script line must be doubled, or Format throws FormatException. Name and
                    // user are inserted without quote doubling.
                    if(CheckSql(tSql))
                    {
                        //文字列リテラル(N'...')に入るパスとパスワードは ' を重ねる
                        tSQL.Append(string.Format(tSql,
                            inDBName,
                            inDBPath.Replace("'", "''"),
                            inDBSize,
                            inLogPath.Replace("'", "''"),
                            inLogSize, 
                            inUserName, 
                            inPassword.Replace("'", "''"))+System.Environment.NewLine);
                    }
                }
            }

            // Because GO lines are dropped and the kept lines are joined with newlines, each
            // script becomes a single batch; SqlCommand does not accept GO separators.
            return tSQL;
        }

        /// <summary>
        /// Rejects blank lines, lines exactly equal to "GO" (the comparison is case-sensitive, so
        /// "go" passes) and lines starting with "//"; SQL comments starting with "--" are kept and
        /// sent with the script.
        /// </summary>
        private static bool CheckSql(string inSQL)
        {
            //空白行
            if (inSQL.Length == 0)
            {
                return false;
            }

            //GO
            if (inSQL == "GO")
            {
                return false;
            }

            //コメント
            if (inSQL.StartsWith("//"))
            {
                return false;
            }

            return true;
        }
    }
}
