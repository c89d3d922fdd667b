/*
 * Exposes the store database and Azure access settings from StoreCentral.ini as static properties.
 * The file is loaded once, in the static constructor, and this class never calls Refresh, so later
 * edits to the file are not seen here. Each property falls back to a fixed default when its key is
 * absent, and the numeric ones also fall back when the value is not an integer. StoreSecretKey
 * alone has no default.
 */
namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// ストアDBの設定(StoreCentral.ini)です。記述がない場合は初期値(このマシンのSQL Server)を返します。
    /// </summary>
    public static class INIStoreCentral
    {
        private const string c_FileName = "StoreCentral.ini";
        /// <summary>
        /// It is private, so only these properties read it.
        /// </summary>
        private static INIFile s_INIFile;

        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static INIStoreCentral()
        {
            // This runs on first use of any member. If it throws, the type stays unusable for the
            // rest of the process, and every later access throws TypeInitializationException.
            s_INIFile = new INIFile(new BRGEnvironments(BRGEnvironments.BridgeSystemCD).INIFileFolderPath, c_FileName, false, false);
        }

        /// <summary>
        /// ストアDBサーバーのFQDN
        /// </summary>
        public static string StoreDBFQDN
        {
            get
            {
                // Values are trimmed on load, so "StoreDBFQDN = db1 " gives "db1".
                return s_INIFile["StoreDBFQDN"].GetStringSingleValue("localhost");
            }
        }

        /// <summary>
        /// ストアDBサーバーのポート番号
        /// </summary>
        public static int StoreDBPort
        {
            get
            {
                // For example, "StoreDBPort=14330" gives 14330, while "StoreDBPort=1433x" or a
                // missing line gives 1433.
                return s_INIFile["StoreDBPort"].GetIntSingleValue(1433);
            }
        }

        /// <summary>
        /// ストアDB名
        /// </summary>
        public static string StoreDBName
        {
            get
            {
                return s_INIFile["StoreDBName"].GetStringSingleValue("BRGStore");
            }
        }

        /// <summary>
        /// ストアDBのログインユーザー
        /// </summary>
        public static string StoreDBUser
        {
            get
            {
                return s_INIFile["StoreDBUser"].GetStringSingleValue("BRGStoreUser");
            }
        }

        /// <summary>
        /// ストアDBのログインパスワード
        /// </summary>
        public static string StoreDBPassword
        {
            get
            {
                return s_INIFile["StoreDBPassword"].GetStringSingleValue("Bridge#Store1");
            }
        }

        /// <summary>
        /// 保存する秘密情報(クレデンシャルパスワード、シークレット)の暗号化キー
        /// </summary>
        /// <remarks>DBの外に置くキーなので初期値はなく、記述がない場合は例外になります。</remarks>
        public static string StoreSecretKey
        {
            get
            {
                // An absent key and an empty value ("StoreSecretKey=") both come back as an empty
                // string here, and both throw.
                string tKey = s_INIFile["StoreSecretKey"].GetStringSingleValue(string.Empty);
                if (tKey.Length == 0)
                {
                    throw new UserException(c_FileName + " has no StoreSecretKey, the key for the stored secrets");
                }
                return tKey;
            }
        }

        /// <summary>
        /// 接続のタイムアウト(秒)
        /// </summary>
        public static int ConnectionTimeoutSeconds
        {
            get
            {
                return s_INIFile["ConnectionTimeoutSeconds"].GetIntSingleValue(15);
            }
        }

        /// <summary>
        /// コマンドのタイムアウト(秒)
        /// </summary>
        public static int CommandTimeoutSeconds
        {
            get
            {
                return s_INIFile["CommandTimeoutSeconds"].GetIntSingleValue(30);
            }
        }

        /// <summary>
        /// 接続プールの最大数
        /// </summary>
        public static int MaxPoolSize
        {
            get
            {
                return s_INIFile["MaxPoolSize"].GetIntSingleValue(100);
            }
        }

        /// <summary>
        /// INIストアの保持する世代数
        /// </summary>
        public static int MaxGenCount
        {
            get
            {
                // The value is returned as read; zero or negative values are not rejected here.
                return s_INIFile["MaxGenCount"].GetIntSingleValue(10);
            }
        }

        /// <summary>
        /// Azureのアクセス先FQDNの初期値
        /// </summary>
        public static string DefaultAzureAccessFQDN
        {
            get
            {
                return s_INIFile["DefaultAzureAccessFQDN"].GetStringSingleValue("management.core.windows.net");
            }
        }

        /// <summary>
        /// Azureのアクセス先ポート番号の初期値
        /// </summary>
        public static int DefaultAzureAccessPort
        {
            get
            {
                return s_INIFile["DefaultAzureAccessPort"].GetIntSingleValue(443);
            }
        }

        /// <summary>
        /// Azureのサービスのバージョンの初期値
        /// </summary>
        public static string DefaultAzureAccessMSVersion
        {
            get
            {
                return s_INIFile["DefaultAzureAccessMSVersion"].GetStringSingleValue("2012-03-01");
            }
        }
    }
}
