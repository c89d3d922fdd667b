/*
 * Holds the StoreGate and web-service settings from SmallStoreENV.ini as static values: the static
 * constructor loads them once, Reload re-reads them every time, and Refresh re-reads them only
 * when the INIFile reports a change. Each setting has a cached value and an Updated flag. A setter
 * raises its flag only when the value actually changes, and Save writes just the flagged keys,
 * saves the file and then clears every flag. WebServiceRetryRetryIntervalMilliseconds combines
 * three of the settings into a randomized retry wait.
 */
using System;

namespace lorrevia.com.Bridge.Common
{
    public class INIStoreENV
    {
        //環境情報
        private const string c_FileName = "SmallStoreENV.ini";
        /// <summary>
        /// Replaced on each Reload; Refresh, doLoad and Save all work on whichever instance is
        /// current.
        /// </summary>
        private static INIFile s_INIFile;
        //ストアゲートのサイト名
        private const string c_StoreGateSiteName = "StoreGateSiteName";
        private static string s_StoreGateSiteName;
        private static bool s_UpdatedStoreGateSiteName;
        //WebServiceのタイムアウト(ミリ秒)
        //少なくとも30秒以上を指定すること。
        private const string c_WebServiceTimeoutMillisecond = "WebServiceTimeoutMillisecond";
        private static int s_WebServiceTimeoutMillisecond;
        private static bool s_UpdatedWebServiceTimeoutMillisecond;
        //WebServiceのリトライ実施回数
        private const string c_WebServiceRetryCount = "WebServiceRetryCount";
        private static int s_WebServiceRetryCount;
        private static bool s_UpdatedWebServiceRetryCount;
        //WebServiceのリトライ時の基本待ち時間
        //基本待ち時間 * リトライ間隔計数をリトライ間隔とする
        private const string c_WebServiceRetryBaseMilliseconds = "WebServiceRetryBaseMilliseconds";
        private static int s_WebServiceRetryBaseMilliseconds;
        private static bool s_UpdatedWebServiceRetryBaseMilliseconds;
        //WebServiceのリトライ間隔計数の乱数の最小値
        //乱数の最小値=WebServiceRetryRandomMinimumValueからWebServiceRetryRandomMaximumValueの間の数値から
        //リトライ間隔計数を求める。
        private const string c_WebServiceRetryRandomMinimumValue = "WebServiceRetryRandomMinimumValue";
        private static int s_WebServiceRetryRandomMinimumValue;
        private static bool s_UpdatedWebServiceRetryRandomMinimumValue;
        //WebServiceのリトライ間隔計数の乱数の最大値
        private const string c_WebServiceRetryRandomMaximumValue = "WebServiceRetryMaximumValue";
        private static int s_WebServiceRetryRandomMaximumValue;
        private static bool s_UpdatedWebServiceRetryRandomMaximumValue;
        //WebServiceのリトライ間隔計数の乱数発生器
        private static Random s_Random;

        /// <summary>
        /// SmallStoreENV.iniのINIFileクラスを取得します。記述がなく参照する場合は初期値を返します。
        /// </summary>
        public static INIFile INIFile
        {
            get
            {
                return s_INIFile;
            }
        }


        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static INIStoreENV()
        {
            // Reload must run first so that s_INIFile exists before its INIAttribute is checked.
            Reload();

            // When the file is absent, Save is called; no Updated flag has been raised yet, so
            // only s_INIFile.Save does any work.
            if (s_INIFile.INIAttribute.Exists == false)
            {
                Save();
            }
        }

        /// <summary>
        /// ファイルから読み込み直します。
        /// </summary>
        public static void Reload()
        {
            // Builds a fresh INIFile from the BRGEnvironments folder for BridgeSystemCD, then
            // refills all six cached values. The Updated flags are not cleared here, so a value
            // that was set but not saved keeps its flag, and a later Save writes whatever doLoad
            // has just read for that key.
            s_INIFile = new INIFile(new BRGEnvironments(BRGEnvironments.BridgeSystemCD).INIFileFolderPath, c_FileName, false, false);
            doLoad();
        }

        /// <summary>
        /// ファイルの最終更新日時に変更がある場合だけ読み込み直します。
        /// </summary>
        public static void Refresh()
        {
            // Returns without touching the cached values when the INIFile's Refresh reports false,
            // so values changed through the setters stay as they are.
            if (s_INIFile.Refresh() == false)
            {
                return;
            }
            doLoad();
        }

        private static void doLoad()
        {
            // The argument to each Get...SingleValue call is used when the key has no entry: site
            // name "BRGStoreGate", a 30000 ms timeout, 1 retry, a 500 ms base wait and a factor
            // range of 2 to 10.
            s_StoreGateSiteName = s_INIFile[c_StoreGateSiteName].GetStringSingleValue("BRGStoreGate");
            s_WebServiceTimeoutMillisecond = s_INIFile[c_WebServiceTimeoutMillisecond].GetIntSingleValue(30000);
            s_WebServiceRetryCount = s_INIFile[c_WebServiceRetryCount].GetIntSingleValue(1);
            s_WebServiceRetryBaseMilliseconds = s_INIFile[c_WebServiceRetryBaseMilliseconds].GetIntSingleValue(500);
            s_WebServiceRetryRandomMinimumValue = s_INIFile[c_WebServiceRetryRandomMinimumValue].GetIntSingleValue(2);
            s_WebServiceRetryRandomMaximumValue = s_INIFile[c_WebServiceRetryRandomMaximumValue].GetIntSingleValue(10);
        }

        /// <summary>
        /// ファイルに保存します。
        /// </summary>
        public static void Save()
        {
            //StoreGateのサイト名
            if (s_UpdatedStoreGateSiteName)
            {
                // Only keys whose flag is raised are copied into s_INIFile; a key never set
                // through its property keeps the entry s_INIFile already holds.
                s_INIFile[c_StoreGateSiteName].SetStringSingleValue(s_StoreGateSiteName);
            }
            if (s_UpdatedWebServiceTimeoutMillisecond)
            {
                s_INIFile[c_WebServiceTimeoutMillisecond].SetIntSingleValue(s_WebServiceTimeoutMillisecond);
            }
            if (s_UpdatedWebServiceRetryCount)
            {
                s_INIFile[c_WebServiceRetryCount].SetIntSingleValue(s_WebServiceRetryCount);
            }
            if (s_UpdatedWebServiceRetryBaseMilliseconds)
            {
                s_INIFile[c_WebServiceRetryBaseMilliseconds].SetIntSingleValue(s_WebServiceRetryBaseMilliseconds);
            }
            if (s_UpdatedWebServiceRetryRandomMinimumValue)
            {
                s_INIFile[c_WebServiceRetryRandomMinimumValue].SetIntSingleValue(s_WebServiceRetryRandomMinimumValue);
            }
            if (s_UpdatedWebServiceRetryRandomMaximumValue)
            {
                s_INIFile[c_WebServiceRetryRandomMaximumValue].SetIntSingleValue(s_WebServiceRetryRandomMaximumValue);
            }
            // s_INIFile.Save runs even when no flag is set. The flags are cleared only after it
            // returns, so if it throws they stay raised for the next Save.
            s_INIFile.Save(BRGEnvironments.BridgeSystemCD);
            s_UpdatedStoreGateSiteName = false;
            s_UpdatedWebServiceTimeoutMillisecond = false;
            s_UpdatedWebServiceRetryCount = false;
            s_UpdatedWebServiceRetryBaseMilliseconds = false;
            s_UpdatedWebServiceRetryRandomMinimumValue = false;
            s_UpdatedWebServiceRetryRandomMaximumValue = false;
        }

        public static string StoreGateSiteName
        {
            get
            {
                return s_StoreGateSiteName;
            }
            set
            {
                // Assigning the current value again leaves the flag down, so Save will not write
                // the key; the other five setters follow the same rule.
                if (s_StoreGateSiteName != value)
                {
                    s_StoreGateSiteName = value;
                    s_UpdatedStoreGateSiteName = true;
                }
            }
        }

        /// <summary>
        /// ストアゲートへイベントを通知する際のタイムアウト値を取得したり設定したりします。
        /// </summary>
        public static int WebServiceTimeoutMillisecond
        {
            get
            {
                return s_WebServiceTimeoutMillisecond;
            }
            set
            {
                if (s_WebServiceTimeoutMillisecond != value)
                {
                    s_WebServiceTimeoutMillisecond = value;
                    s_UpdatedWebServiceTimeoutMillisecond = true;
                }
            }
        }

        public static int WebServiceRetryCount
        {
            get
            {
                return s_WebServiceRetryCount;
            }
            set
            {
                if (s_WebServiceRetryCount != value)
                {
                    s_WebServiceRetryCount = value;
                    s_UpdatedWebServiceRetryCount = true;
                }
            }
        }

        public static int WebServiceRetryBaseMilliseconds
        {
            get
            {
                return s_WebServiceRetryBaseMilliseconds;
            }
            set
            {
                if (s_WebServiceRetryBaseMilliseconds != value)
                {
                    s_WebServiceRetryBaseMilliseconds = value;
                    s_UpdatedWebServiceRetryBaseMilliseconds = true;
                }
            }
        }

        public static int WebServiceRetryRandomMinimumValue
        {
            get
            {
                return s_WebServiceRetryRandomMinimumValue;
            }
            set
            {
                if (s_WebServiceRetryRandomMinimumValue != value)
                {
                    s_WebServiceRetryRandomMinimumValue = value;
                    s_UpdatedWebServiceRetryRandomMinimumValue = true;
                }
            }
        }

        public static int WebServiceRetryRandomMaximumValue
        {
            get
            {
                return s_WebServiceRetryRandomMaximumValue;
            }
            set
            {
                if (s_WebServiceRetryRandomMaximumValue != value)
                {
                    s_WebServiceRetryRandomMaximumValue = value;
                    s_UpdatedWebServiceRetryRandomMaximumValue = true;
                }
            }
        }

        public static int WebServiceRetryRetryIntervalMilliseconds
        {
            get
            {
                if (s_Random == null)
                {
                    s_Random = new Random();
                }
                // Random.Next excludes its upper bound, hence the +1. With the fallbacks 2, 10 and
                // 500, the factor is 2 to 10 and the wait is 1000 to 5000 ms in 500 ms steps. A
                // minimum more than one above the maximum makes Random.Next throw
                // ArgumentOutOfRangeException. Each read draws a new value.
                return s_Random.Next(WebServiceRetryRandomMinimumValue, WebServiceRetryRandomMaximumValue + 1) * WebServiceRetryBaseMilliseconds;
            }
        }
    }
}
