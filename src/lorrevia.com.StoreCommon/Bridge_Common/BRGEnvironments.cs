/*
 * Finds where a system keeps its settings files: a folder named after the system code under the
 * application's base directory.
 */
using System;
using System.IO;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// システムごとの環境(設定ファイルのフォルダ等)です。
    /// </summary>
    public class BRGEnvironments
    {
        /// <summary>
        /// BridgeのシステムCD
        /// </summary>
        public const string BridgeSystemCD = "BRG";

        private string m_SystemCD; //システムCD

        public BRGEnvironments(string inSystemCD)
        {
            m_SystemCD = inSystemCD;
        }

        /// <summary>
        /// 設定ファイルのフォルダ(アプリケーションのフォルダの下のシステムCDのフォルダ)を取得します。
        /// </summary>
        public string INIFileFolderPath
        {
            get
            {
                // Example: system code BRG gives the BaseDirectory path combined with BRG.
                return Path.Combine(AppContext.BaseDirectory, m_SystemCD);
            }
        }
    }
}
