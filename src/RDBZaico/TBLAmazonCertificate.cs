/*
 * Maps one row of table B01T to a name, a credential password and a secret access key, all packed
 * into the single Information column. GetValue encrypts both secrets with CryptoP2 keys built from
 * the record's certificate ID and the StoreSecretKey from INIStoreCentral; SetValue reverses this
 * and also accepts an older three-item layout. Static helpers run select queries, optionally
 * paged, with a command timeout or under an update lock, and cast each row that Creator builds.
 */
using System.Collections.Generic;
using lorrevia.com.Bridge.DB;
namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// Amazon認証情報テーブル
    /// </summary>
    public class TBLAmazonCertificate : TBLAmazonCertificate_Base
    {
        /// <summary>
        /// Key part shared by both encoders. GetValue sets it from INIStoreCentral, and SetValue
        /// sets it to that value or to empty for old records, so it must be assigned before either
        /// encoder is read.
        /// </summary>
        private string m_SecretKey; //DBの外(StoreCentral.ini)の暗号化キー

        /// <summary>
        /// 初期化を行います。
        /// </summary>
        public TBLAmazonCertificate()
            :base()
        {
        }

        /// <summary>
        /// フィールドのReaderを受け取り初期化します。
        /// </summary>
        /// <param name="inReader"></param>
        public TBLAmazonCertificate(DBReaderBase inReader)
            : base(inReader)
        {
        }

        /// <summary>
        /// 情報を指定して初期化を行います。
        /// </summary>
        /// <param name="inEncodedObject"></param>
        public TBLAmazonCertificate(string inEncodedObject)
            : base(inEncodedObject)
        {
        }

        protected override void ClearValue()
        {
            AmazonCertificateName = string.Empty;
            CredentialPassword = string.Empty;
            SecretAccessKey = string.Empty;
        }

        protected override void GetValue()
        {
            m_SecretKey = INIStoreCentral.StoreSecretKey;
            BSTRX tBSTR = new BSTRX(4);
            tBSTR[0] = AmazonCertificateName;
            // Encrypted with a key that includes the current CredentialPassword, so changing the
            // password changes how this slot is written.
            tBSTR[2] = SecretAccessKeyEncoder.Encode(SecretAccessKey);
            tBSTR[3] = CredentialPasswordEncoder.Encode(CredentialPassword); //平文のtBSTR[1]は空
            // Writing always yields four items, so a record saved here is read back through the
            // four-item branch of SetValue.
            Information = tBSTR.Base64Extension;
        }

        protected override void SetValue()
        {
            if (Information.Length == 0)
            {
                ClearValue();
                return;
            }
            BSTRX tBSTR = new BSTRX(Information, BSTRX.StringStyle.Ext);
            AmazonCertificateName = tBSTR[0];
            // One item gives a name only, with both secrets blank. Four or more use StoreSecretKey
            // and decrypt the password from slot 3. Three items take the plaintext password from
            // slot 1 and use an empty key part.
            if (tBSTR.Items.Length > 1)
            {
                //旧形式(3項目)はパスワードが平文で、キーにStoreSecretKeyを含まない
                m_SecretKey = tBSTR.Items.Length > 3 ? INIStoreCentral.StoreSecretKey : string.Empty;
                CredentialPassword = tBSTR.Items.Length > 3 ? CredentialPasswordEncoder.Decode(tBSTR[3]) : tBSTR[1];
                // Must come after CredentialPassword and m_SecretKey are set, because
                // SecretAccessKeyEncoder builds its key from both. For example, an old three-item
                // record decrypts slot 2 with ID, plaintext password, empty key part and the fixed
                // suffix; the next GetValue re-reads StoreSecretKey and writes the four-item form.
                SecretAccessKey = SecretAccessKeyEncoder.Decode(tBSTR[2]);
            }
            else
            {
                CredentialPassword = string.Empty;
                SecretAccessKey = string.Empty;
            }
        }

        public string AmazonCertificateName { get; set; }
        public string CredentialPassword { get; set; }
        public string SecretAccessKey { get; set; }

        /// <summary>
        /// A new CryptoP2 is built on every read, so it always reflects the current field values.
        /// </summary>
        private CryptoP2 SecretAccessKeyEncoder
        {
            get
            {
                return new CryptoP2(AmazonCertificateID + CredentialPassword + m_SecretKey + "SECRET_KEY_SUFFIX_PLACEHOLDER");
            }
        }

        private CryptoP2 CredentialPasswordEncoder
        {
            get
            {
                return new CryptoP2(AmazonCertificateID + m_SecretKey);
            }
        }

        /// <summary>
        /// inSelect is run as given; each returned row is cast to this type.
        /// </summary>
        public static TBLAmazonCertificate[] GetTBLAmazonCertificates(string inSelect, DBConnectionBase inConnection)
        {
            return doGetTBLAmazonCertificates(
                DBTableSQLBase.GetTBL(inSelect, inConnection, Creator)
            );
        }

        public static TBLAmazonCertificate[] GetTBLAmazonCertificates(string inSelect, DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLAmazonCertificates(
                DBTableSQLBase.GetTBL(inSelect, inConnection, Creator, inCommandTimeout)
            );
        }

        public static TBLAmazonCertificate GetTBLAmazonCertificate(string inPrimaryKey, DBConnectionBase inConnection)
        {
            // The key goes through SetDBString before it is placed in the query text.
            return doGetTBLAmazonCertificate(
                DBTableSQLBase.GetTBL(string.Format("Select * From {0} Where {1} = {2}", "B01T", "B01000", DBTableSQLBase.SetDBString(inPrimaryKey)), inConnection, Creator)
            );
        }

        public static TBLAmazonCertificate GetTBLAmazonCertificate(string inPrimaryKey, DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLAmazonCertificate(
                DBTableSQLBase.GetTBL(string.Format("Select * From {0} Where {1} = {2}", "B01T", "B01000", DBTableSQLBase.SetDBString(inPrimaryKey)), inConnection, Creator, inCommandTimeout)
            );
        }

        /// <summary>
        /// Throws UserException outside a transaction; the UPDLOCK hint holds an update lock on the
        /// row that was read until that transaction ends.
        /// </summary>
        public static TBLAmazonCertificate GetTBLAmazonCertificateWithLock(string inPrimaryKey, DBConnectionBase inConnection)
        {
            if (inConnection.InTransaction == false)
            {
                throw new UserException("Transaction Error");
            }
            return doGetTBLAmazonCertificate(
                DBTableSQLBase.GetTBL(string.Format("Select * From {0} with (UPDLOCK) Where {1} = {2}", "B01T", "B01000", DBTableSQLBase.SetDBString(inPrimaryKey)), inConnection, Creator)
            );
        }

        public static TBLAmazonCertificate GetTBLAmazonCertificateWithLock(string inPrimaryKey, DBConnectionBase inConnection, int inCommandTimeout)
        {
            if (inConnection.InTransaction == false)
            {
                throw new UserException("Transaction Error");
            }
            return doGetTBLAmazonCertificate(
                DBTableSQLBase.GetTBL(string.Format("Select * From {0} with (UPDLOCK) Where {1} = {2}", "B01T", "B01000", DBTableSQLBase.SetDBString(inPrimaryKey)), inConnection, Creator, inCommandTimeout)
            );
        }

        public static TBLAmazonCertificate[] GetTBLAmazonCertificatesPage(string inSelect, int inRowNumber, int inOffset, DBConnectionBase inConnection)
        {
            return doGetTBLAmazonCertificates(
                DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, Creator)
            );
        }

        public static TBLAmazonCertificate[] GetTBLAmazonCertificatesPage(string inSelect, int inRowNumber, int inOffset, DBConnectionBase inConnection,int inCommandTimeout)
        {
            return doGetTBLAmazonCertificates(
                DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, Creator, inCommandTimeout)
            );
        }

        private static TBLAmazonCertificate[] doGetTBLAmazonCertificates(DBTableBase[] inTableBases)
        {
            List<TBLAmazonCertificate> tTBLAmazonCertificates = new List<TBLAmazonCertificate>();
            foreach (var tTBLAmazonCertificate in inTableBases)
            {
                tTBLAmazonCertificates.Add((TBLAmazonCertificate)tTBLAmazonCertificate);
            }
            return tTBLAmazonCertificates.ToArray();
        }

        private static TBLAmazonCertificate doGetTBLAmazonCertificate(DBTableBase[] inTableBases)
        {
            // Both zero and more than one matching row give null.
            if (inTableBases.Length == 1)
            {
                return (TBLAmazonCertificate)inTableBases[0];
            }
            return null;
        }

        /// <summary>
        /// Builds each row through the reader constructor; the helpers cast what GetTBL returns
        /// back to this type.
        /// </summary>
        private static TBLAmazonCertificate Creator(DBReaderBase inReader)
        {
            return new TBLAmazonCertificate(inReader);
        }
    }
}
