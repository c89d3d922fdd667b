/*
 * Loads a flat key=value file into a dictionary and records the file's last write time and size.
 * Refresh reloads only when either of these changes. Items from the indexer read and write that
 * dictionary directly, and Save writes it back after a header comment line. A missing file gives
 * no values instead of an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// 「キー=値」の行からなる設定ファイルです。ファイルがない場合は値がないものとして読み込みます。
    /// </summary>
    public class INIFile
    {
        private string m_FilePath; //ファイルのパス
        private Dictionary<string, string> m_Values; //キーと値
        private DateTime m_LastWriteTimeUtc; //読み込んだ時のファイルの最終更新日時
        private long m_Length; //読み込んだ時のファイルのサイズ

        /// <summary>
        /// ファイルを読み込みます。
        /// </summary>
        /// <param name="inEncrypted">falseのみ: ファイルは暗号化しない平文です。</param>
        /// <param name="inReadOnly">falseのみ: Saveでファイルに書き込みます。</param>
        public INIFile(string inFolderPath, string inFileName, bool inEncrypted, bool inReadOnly)
        {
            m_FilePath = Path.Combine(inFolderPath, inFileName);
            doLoad();
        }

        /// <summary>
        /// キーの値を取得します。
        /// </summary>
        public INIItem this[string inKey]
        {
            get
            {
                // The item holds the current dictionary, not a copy. After a reload replaces
                // m_Values, an item taken earlier still points at the old dictionary.
                return new INIItem(m_Values, inKey);
            }
        }

        /// <summary>
        /// ファイルの属性(存在するかどうか等)を取得します。
        /// </summary>
        public FileInfo INIAttribute
        {
            get
            {
                return new FileInfo(m_FilePath);
            }
        }

        /// <summary>
        /// ファイルが読み込んだ後に変更されている場合だけ読み込み直します。
        /// </summary>
        /// <returns>読み込み直した場合はtrue</returns>
        public bool Refresh()
        {
            DateTime tLastWriteTimeUtc = m_LastWriteTimeUtc;
            long tLength = m_Length;
            setStamp();
            if (m_LastWriteTimeUtc == tLastWriteTimeUtc && m_Length == tLength)
            {
                return false;
            }
            doLoad();
            return true;
        }

        /// <summary>
        /// ファイルに保存します。フォルダがない場合は作成します。
        /// </summary>
        public void Save(string inSystemCD)
        {
            StringBuilder tText = new StringBuilder();
            tText.Append("; ").Append(inSystemCD).AppendLine();
            foreach (KeyValuePair<string, string> tPair in m_Values)
            {
                tText.Append(tPair.Key).Append('=').Append(tPair.Value).AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_FilePath));
            File.WriteAllText(m_FilePath, tText.ToString());
            // Stamping after the write keeps the next Refresh from reloading the file this
            // instance has just written.
            setStamp();
        }

        private void doLoad()
        {
            m_Values = new Dictionary<string, string>();
            if (File.Exists(m_FilePath))
            {
                foreach (string tLine in File.ReadAllLines(m_FilePath))
                {
                    int tEqual = tLine.IndexOf('=');
                    // Lines with no '=' or with '=' first are skipped. Section headers such as
                    // "[Main]" therefore disappear, and keys from every section share one
                    // dictionary, with a later duplicate key overwriting an earlier one.
                    if (tEqual <= 0 || tLine.TrimStart().StartsWith(";") || tLine.TrimStart().StartsWith("#"))
                    {
                        continue;
                    }
                    m_Values[tLine.Substring(0, tEqual).Trim()] = tLine.Substring(tEqual + 1).Trim();
                }
            }
            setStamp();
        }

        private void setStamp()
        {
            FileInfo tFileInfo = INIAttribute;
            m_LastWriteTimeUtc = tFileInfo.Exists ? tFileInfo.LastWriteTimeUtc : DateTime.MinValue;
            // -1 can never equal a real length, so a file that appears or disappears after loading
            // counts as changed.
            m_Length = tFileInfo.Exists ? tFileInfo.Length : -1;
        }
    }
}
