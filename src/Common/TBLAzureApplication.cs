/*
 * Extends the B02T record class with four decoded values that are packed into the Information
 * column, and adds static queries that return rows as TBLAzureApplication objects. GetValue packs
 * ApplicationID, DirectoryID and the two encrypted secrets into a five-item BSTRX string before
 * SQL or encoding. SetValue unpacks that string after each load and also reads an older layout.
 * Both secrets use CryptoP2 keys built from the record's AzureApplicationID and the store key from
 * INIStoreCentral. The client secret key also takes the plain credential password, so the password
 * must be decoded before the client secret. The queries pass Creator to GetTBL so rows are built
 * through the reader constructor.
 */
using System.Collections.Generic;

using lorrevia.com.Bridge.DB;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// T_AzureApplicationテーブルへのアクセスクラス
    /// </summary>
    public class TBLAzureApplication : TBLAzureApplication_Base
    {
        /// <summary>
        /// Holds the store key that both encoder properties read. GetValue and SetValue set it
        /// before encoding or decoding, and SetValue leaves it empty while an old-layout record is
        /// read.
        /// </summary>
        private string m_SecretKey; //DBの外(StoreCentral.ini)の暗号化キー

        #region Creator
        /// <summary>
        /// 新規にインスタンスを生成する時に使用
        /// </summary>
        public TBLAzureApplication()
            : base()
        {
        }

        /// <summary>
        /// DBReaderから読み込んだ値からインスタンスを生成する時に使用
        /// </summary>
        /// <param name="inReader">DB読み込みクラスのインスタンス</param>
        public TBLAzureApplication(DBReaderBase inReader)
            : base(inReader)
        {
        }
        #endregion

        #region Method
        /// <summary>
        /// Valueを解釈した変数を初期化
        /// </summary>
        protected override void ClearValue()
        {
            // ClearValue is reached from ClearRecord in the base and from SetValue when
            // Information is empty. It leaves m_SecretKey as it is.
            ApplicationID = string.Empty;
            DirectoryID = string.Empty;
            CredentialPassword = string.Empty;
            ClientSecret = string.Empty;
        }

        /// <summary>
        /// ValueからInformation等の変更
        /// </summary>
        /// <remarks>SQLの生成・エンコードの前に実行されます。</remarks>
        protected override void GetValue()
        {
            // m_SecretKey is set first because both encoders read it when they are built.
            m_SecretKey = INIStoreCentral.StoreSecretKey;
            // Five items are used, with item 2 left empty. SetValue tells the layouts apart by
            // whether there are more than four items.
            BSTRX content = new BSTRX(5);
            content[0] = ApplicationID;
            content[1] = DirectoryID;
            // Both encoders read the plain CredentialPassword property, so encrypting the client
            // secret before the password does not change either result.
            content[3] = ClientSecretEncoder.Encode(ClientSecret);
            content[4] = CredentialPasswordEncoder.Encode(CredentialPassword); //平文のcontent[2]は空
            // Every save writes this five-item layout, so a record read in the old layout is
            // stored in the new one the next time GetValue runs.
            Information = content.Base64Extension;
        }

        /// <summary>
        /// InformationからValue等の変更
        /// </summary>
        protected override void SetValue()
        {
            // An empty Information resets the four values instead of being parsed.
            if (Information.Length == 0)
            {
                ClearValue();
            }
            else
            {
                // Example: with five items, m_SecretKey becomes StoreSecretKey and the password is
                // decrypted from item 4. With four items, m_SecretKey stays empty and the password
                // is taken as plain text from item 2.
                BSTRX content = new BSTRX(Information, BSTRX.StringStyle.Base64Extension);
                //旧形式(4項目)はパスワードが平文で、キーにStoreSecretKeyを含まない
                m_SecretKey = content.Items.Length > 4 ? INIStoreCentral.StoreSecretKey : string.Empty;
                this.ApplicationID = content[0];
                this.DirectoryID = content[1];
                // The password must be set before the next line, because ClientSecretEncoder
                // builds its key from CredentialPassword. Swapping the two lines would decrypt the
                // client secret with a different key.
                this.CredentialPassword = content.Items.Length > 4 ? CredentialPasswordEncoder.Decode(content[4]) : content[2];
                this.ClientSecret = ClientSecretEncoder.Decode(content[3]);
            }
        }

        /// <summary>
        /// アプリケーションID
        /// </summary>
        public string ApplicationID
        {
            get; set;
        }

        /// <summary>
        /// ディレクトリーID
        /// </summary>
        public string DirectoryID
        {
            get; set;
        }

        /// <summary>
        /// クレデンシャルパスワード
        /// </summary>
        public string CredentialPassword
        {
            get; set;
        }

        /// <summary>
        /// クライアントシークレット
        /// </summary>
        public string ClientSecret
        {
            get; set;
        }

        /// <summary>
        /// クライアントシークレットの暗号化
        /// </summary>
        private CryptoP2 ClientSecretEncoder
        {
            get
            {
                // A new CryptoP2 is built on each access, so its key is the current
                // AzureApplicationID, CredentialPassword and m_SecretKey followed by a fixed
                // literal. Changing the password therefore changes the key for the client secret.
                return new CryptoP2(this.AzureApplicationID + this.CredentialPassword + m_SecretKey + "CLIENT_SECRET_SALT_PLACEHOLDER");
            }
        }

        /// <summary>
        /// クレデンシャルパスワードの暗号化
        /// </summary>
        private CryptoP2 CredentialPasswordEncoder
        {
            get
            {
                // The key uses only the record ID and m_SecretKey, so the password can be decoded
                // without knowing it first.
                return new CryptoP2(this.AzureApplicationID + m_SecretKey);
            }
        }
        #endregion

        #region 取得メソッド
        /// <summary>
        /// T_AzureApplicationを累積して返します。
        /// </summary>
        /// <param name="inSelect">必ず * による全列取得してください。</param>
        /// <param name="inConnection">コネクション</param>
        /// <returns>TBLAzureApplicationのインスタンスの配列</returns>
        public static TBLAzureApplication[] GetTBLAzureApplications(string inSelect, DBConnectionBase inConnection)
        {
            // GetTBL runs the caller's SELECT and builds each row through Creator. The SELECT must
            // return every column SetRecord reads by name.
            return doGetTBLAzureApplications(GetTBL(inSelect, inConnection, Creator));
        }

        /// <summary>
        /// T_AzureApplicationを累積して返します。
        /// </summary>
        /// <param name="inSelect">必ず * による全列取得してください。</param>
        /// <param name="inConnection">コネクション</param>
        /// <param name="inCommandTimeout">SQLコマンド実行タイムアウト時間（秒）</param>
        /// <returns>TBLAzureApplicationのインスタンスの配列</returns>
        public static TBLAzureApplication[] GetTBLAzureApplications(string inSelect, DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLAzureApplications(GetTBL(inSelect, inConnection, Creator, inCommandTimeout));
        }

        /// <summary>
        /// T_AzureApplicationを主キーで照合して返します。
        /// </summary>
        /// <param name="inPrimaryKey">主キーの値</param>
        /// <param name="inConnection">コネクション</param>
        /// <returns>検索結果のTBLAzureApplicationのインスタンス</returns>
        public static TBLAzureApplication GetTBLAzureApplication(string inPrimaryKey, DBConnectionBase inConnection)
        {
            // Lookup on the key column B02000. A missing row comes back as null through
            // doGetTBLAzureApplication.
            return doGetTBLAzureApplication(GetTBL(
                "Select * From B02T Where B02000 = " + SetDBString(inPrimaryKey),
                 inConnection, Creator));
        }
        
        /// <summary>
        /// T_AzureApplicationを主キーで照合して返します。
        /// </summary>
        /// <param name="inPrimaryKey">主キーの値</param>
        /// <param name="inConnection">コネクション</param>
        /// <param name="inCommandTimeout">SQLコマンド実行タイムアウト時間（秒）</param>
        /// <returns>検索結果のTBLAzureApplicationのインスタンス</returns>
        public static TBLAzureApplication GetTBLAzureApplication(string inPrimaryKey, DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLAzureApplication(GetTBL(
                "Select * From B02T Where B02000 = " + SetDBString(inPrimaryKey),
                 inConnection, Creator, inCommandTimeout));
        }

        /// <summary>
        /// T_AzureApplicationを主キーで照合して返します。Transaction中のみ
        /// </summary>
        /// <param name="inPrimaryKey">主キーの値</param>
        /// <param name="inConnection">コネクション</param>
        /// <returns>検索結果のTBLAzureApplicationのインスタンス</returns>
        /// <remarks>該当行をロックして、他所でのアクセスから保護します。</remarks>
        public static TBLAzureApplication GetTBLAzureApplicationWithLock(string inPrimaryKey, DBConnectionBase inConnection)
        {
            // The UPDLOCK hint keeps the row locked until the transaction ends, so outside a
            // transaction the call throws a UserException.
            if (!inConnection.InTransaction)
            {
                throw new UserException("Transaction Error");
            }
            return doGetTBLAzureApplication(GetTBL(
                "Select * From B02T with (UPDLOCK) Where " + 
                    "B02000 = " + SetDBString(inPrimaryKey),
                inConnection, Creator));
        }

        /// <summary>
        /// T_AzureApplicationを主キーで照合して返します。Transaction中のみ
        /// </summary>
        /// <param name="inPrimaryKey">主キーの値</param>
        /// <param name="inConnection">コネクション</param>
        /// <param name="inCommandTimeout">SQLコマンド実行タイムアウト時間（秒）</param>
        /// <returns>検索結果のTBLAzureApplicationのインスタンス</returns>
        /// <remarks>該当行をロックして、他所でのアクセスから保護します。</remarks>
        public static TBLAzureApplication GetTBLAzureApplicationWithLock(string inPrimaryKey, DBConnectionBase inConnection, int inCommandTimeout)
        {
            // Same check as the overload without a timeout; only the command timeout is added.
            if (!inConnection.InTransaction)
            {
                throw new UserException("Transaction Error");
            }
            return doGetTBLAzureApplication(GetTBL(
                "Select * From B02T with (UPDLOCK) Where " +
                    "B02000 = " + SetDBString(inPrimaryKey),
                inConnection, Creator, inCommandTimeout));
        }

        /// <summary>
        /// T_AzureApplicationを累積して返します。
        /// </summary>
        /// <param name="inSelect">必ず * による全列取得してください。</param>
        /// <param name="inRowNumber">最大取得行数</param>
        /// <param name="inOffset">取得開始行</param>
        /// <param name="inConnection">コネクション</param>
        /// <returns>TBLAzureApplicationのインスタンスの配列</returns>
        public static TBLAzureApplication[] GetTBLAzureApplicationsPage(
            string inSelect, int inRowNumber, int inOffset, DBConnectionBase inConnection)
        {
            // Same as GetTBLAzureApplications, except that the row count and starting row go to
            // the paging overload of GetTBL.
            return doGetTBLAzureApplications(GetTBL(inSelect, inRowNumber, inOffset, inConnection, Creator));
        }

        /// <summary>
        /// T_AzureApplicationを累積して返します。
        /// </summary>
        /// <param name="inSelect">必ず * による全列取得してください。</param>
        /// <param name="inRowNumber">最大取得行数</param>
        /// <param name="inOffset">取得開始行</param>
        /// <param name="inConnection">コネクション</param>
        /// <param name="inCommandTimeout">SQLコマンド実行タイムアウト時間（秒）</param>
        /// <returns>TBLAzureApplicationのインスタンスの配列</returns>
        public static TBLAzureApplication[] GetTBLAzureApplicationsPage(
            string inSelect, int inRowNumber, int inOffset, DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLAzureApplications(GetTBL(inSelect, inRowNumber, inOffset, inConnection, Creator, inCommandTimeout));
        }

        /// <summary>
        /// 取得データの受渡を行うメソッド
        /// </summary>
        /// <param name="inTableBases">インスタンス取得クラスのインスタンスの配列</param>
        /// <returns>取得データ</returns>
        private static TBLAzureApplication[] doGetTBLAzureApplications(DBTableBase[] inTableBases)
        {
            List<TBLAzureApplication> list = new List<TBLAzureApplication>();
            // foreach casts each element to TBLAzureApplication, so an element of another type
            // throws an InvalidCastException.
            foreach (TBLAzureApplication inst in inTableBases)
            {
                list.Add(inst);
            }
            return list.ToArray();
        }

        /// <summary>
        /// 取得データの受渡を行うメソッド
        /// </summary>
        /// <param name="inTableBases">インスタンス取得クラスのインスタンスの配列</param>
        /// <returns>取得データ</returns>
        private static TBLAzureApplication doGetTBLAzureApplication(DBTableBase[] inTableBases)
        {
            // Exactly one row is returned as is; zero rows, or more than one, give null.
            if (inTableBases.Length == 1)
            {
                return (TBLAzureApplication)inTableBases[0];
            }
            return null;
        }

        /// <summary>
        /// 取得データを作成するメソッド
        /// </summary>
        /// <param name="inReader">インスタンス取得クラス</param>
        /// <returns>取得データ</returns>
        static TBLAzureApplication Creator(DBReaderBase inReader)
        {
            // Passed to GetTBL so rows are built as this subclass. That way the reader
            // constructor's SetValue call reaches the override that decodes Information.
            return new TBLAzureApplication(inReader);
        }
        #endregion

        #region EncodedObject
        /// <summary>
        /// エンコードされた文字列からインスタンスを生成する時に使用
        /// </summary>
        /// <param name="inEncodedObject">エンコードされた文字列</param>
        public TBLAzureApplication(string inEncodedObject)
            : base(inEncodedObject)
        {
        }
        #endregion
    }
}
