/*
 * Keeps one stored Azure certificate record. A password salt, name, thumbprint, expiry time and
 * access endpoint settings travel together as a seven-item BSTRX list. That list is encoded with a
 * CryptoP2 keyed by AzureCertificateID and held in Information. GetValue packs the fields into it,
 * SetValue unpacks them after a load, and ClearValue restores blanks and INIStoreCentral defaults.
 * The certificate bytes are encoded separately, under the stored salt plus a caller password.
 * Static finders build SELECT text for table A01T, let DBTableSQLBase.GetTBL make the rows through
 * Creator, and hand back typed results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lorrevia.com.Bridge.DB;


namespace lorrevia.com.Bridge.Common
{
	public class TBLAzureCertificate : TBLAzureCertificate_Base
	{
		/// <summary>
		/// Random salt set by SetAzureCertificateData; joined with the caller's password it forms
		/// the key for the certificate bytes. The same value must come back through SetValue for
		/// GetAzureCertificateData to decode what was stored.
		/// </summary>
		private string m_AzureCertificatePassword;
		private string m_AzureCertificateName;
		private string m_AzureThumbprint;
		private UTCDateTime m_AzureExpirationTime;
		private string m_AzureAccessFQDN;
		private int m_AzureAccessPort;
		private string m_AzureAccessMSVersion;

		public TBLAzureCertificate() : base()
		{
		}

		public TBLAzureCertificate(DBReaderBase inReader) : base(inReader)
		{
		}

		public TBLAzureCertificate(string inEncodedObject) : base(inEncodedObject)
		{
		}

		#region "Convert"

		/// <summary>
		/// Endpoint fields start from the INIStoreCentral defaults rather than empty, so a blank
		/// record already holds the default FQDN, port and version.
		/// </summary>
		protected override void ClearValue()
		{
			m_AzureCertificatePassword = String.Empty;
			m_AzureCertificateName = String.Empty;
			m_AzureThumbprint = String.Empty;
			m_AzureExpirationTime = UTCDateTime.InitialDateTime;
			m_AzureAccessFQDN = INIStoreCentral.DefaultAzureAccessFQDN;
			m_AzureAccessPort = INIStoreCentral.DefaultAzureAccessPort;
			m_AzureAccessMSVersion = INIStoreCentral.DefaultAzureAccessMSVersion;
		}
		/// <summary>
		/// Item order here is the format SetValue reads back by index, so changing the order or the
		/// count changes how stored records are read. The expiry is saved with milliseconds and the
		/// port as decimal text.
		/// </summary>
		protected override void GetValue()
		{
			BSTRX tmpBSTR = new BSTRX(7);
			tmpBSTR[0] = m_AzureCertificatePassword;
			tmpBSTR[1] = m_AzureCertificateName;
			tmpBSTR[2] = m_AzureThumbprint;
			tmpBSTR[3] = m_AzureExpirationTime.SaveDateTimeWithMillisec;
			tmpBSTR[4] = m_AzureAccessFQDN;
			tmpBSTR[5] = m_AzureAccessPort.ToString();
			tmpBSTR[6] = m_AzureAccessMSVersion;
			// The key is AzureCertificateID, so SetValue can decode Information only under the
			// same ID.
			Information = new CryptoP2(AzureCertificateID).Encode(tmpBSTR.Plain);
		}

		protected override void SetValue()
		{
			// An empty Information, as on a record never encoded, resets every field instead of
			// being decoded.
			if (Information.Length == 0)
			{
				ClearValue();
				return;
			}
			BSTRX tmpBSTR = new BSTRX(new CryptoP2(AzureCertificateID).Decode(Information), BSTRX.StringStyle.Process);

			m_AzureCertificatePassword = tmpBSTR[0];
			m_AzureCertificateName = tmpBSTR[1];
			m_AzureThumbprint = tmpBSTR[2];
			m_AzureExpirationTime = new UTCDateTime(tmpBSTR[3]);
			// Shorter lists, for example four items holding only the password, name, thumbprint
			// and expiry, get the endpoint defaults for the three missing items.
			if (tmpBSTR.Items.Length < 7)
			{
				m_AzureAccessFQDN = INIStoreCentral.DefaultAzureAccessFQDN;
				m_AzureAccessPort = INIStoreCentral.DefaultAzureAccessPort;
				m_AzureAccessMSVersion = INIStoreCentral.DefaultAzureAccessMSVersion;
				return;
			}
			m_AzureAccessFQDN = tmpBSTR[4];
			// Int32.Parse throws if the stored port text is not a valid integer, which aborts the
			// load.
			m_AzureAccessPort = Int32.Parse(tmpBSTR[5]);
			m_AzureAccessMSVersion = tmpBSTR[6];
		}


		#endregion

		/// <summary>
		/// Azure証明書の名前
		/// </summary>
		public string AzureCertificateName
		{
			get
			{
				return m_AzureCertificateName;
			}
			set
			{
				m_AzureCertificateName = value;
			}
		}

		/// <summary>
		/// 識別番号
		/// </summary>
		public string AzureThumbprint
		{
			get
			{
				return m_AzureThumbprint;
			}
			set
			{
				m_AzureThumbprint = value;
			}
		}

		/// <summary>
		/// Azure自己証明書の有効期限
		/// </summary>
		public UTCDateTime AzureExpirationTime
		{
			get
			{
				return m_AzureExpirationTime;
			}
			set
			{
				m_AzureExpirationTime = value;
			}
		}

		/// <summary>
		/// Azure自己証明書の アクセス先URL
		/// </summary>
		public string AzureAccessFQDN
		{
			get
			{
				return m_AzureAccessFQDN;
			}
			set
			{
				m_AzureAccessFQDN = value;
			}
		}

		/// <summary>
		/// Azure自己証明書の アクセス先ポート番号
		/// </summary>
		public int AzureAccessPort
		{
			get
			{
				return m_AzureAccessPort;
			}
			set
			{
				m_AzureAccessPort = value;
			}
		}

		/// <summary>
		/// Azureポータル利用サービスのバージョン
		/// </summary>
		public string AzureAccessMSVersion
		{
			get
			{
				return m_AzureAccessMSVersion;
			}
			set
			{
				m_AzureAccessMSVersion = value;
			}
		}

		/// <summary>
		/// Azure証明書の証明書データを取得します
		/// </summary>
		public byte[] GetAzureCertificateData(string inPassword)
		{
			// Decodes with the stored salt followed by inPassword, so inPassword must match the
			// one given to SetAzureCertificateData.
			return new CryptoP2(m_AzureCertificatePassword + inPassword).Decode(AzureCertificateData);
		}

		/// <summary>
		/// Azure証明書の証明書データを設定します
		/// </summary>
		public void SetAzureCertificateData(string inPassword, byte[] inAzureCertificateData)
		{
			// Each call makes a new salt, so data encoded before it no longer matches the key. The
			// salt is kept in Information and the bytes in AzureCertificateData, and they only
			// work as a pair.
			m_AzureCertificatePassword = GUID.GetGUID();
			AzureCertificateData = new CryptoP2(m_AzureCertificatePassword + inPassword).Encode(inAzureCertificateData);
		}
	
		/// <summary>
		/// ストアオーナーIDを指定して、そのAzureサーバ設定情報を取得する
		/// </summary>
		/// <param name="inOwnerID">ストアオーナーID</param>
		/// <param name="inConnection">コネクション</param>
		public static TBLAzureCertificate[] GetTBLAzureCertificatesWithOwnerID(string inOwnerID, DBConnectionBase inConnection)
		{
			// Filters column A01201 by inOwnerID, quoted through SetDBString, and returns the rows
			// ordered by thumbprint.
			TBLAzureCertificate[] tmpResult = GetTBLAzureCertificates(string.Format("Select * From {0} Where {1} = {2}", "A01T", "A01201", DBTableSQLBase.SetDBString(inOwnerID)), inConnection);
			SortStandard(tmpResult);
			return tmpResult;
		}

		/// <summary>
		/// 標準ソート名
		/// </summary>
		public static void SortStandard(TBLAzureCertificate[] inTBLAzureCertificates)
		{
			Array.Sort(inTBLAzureCertificates, doSortCompare);
		}

		private static int doSortCompare(TBLAzureCertificate inTBLAzureCertificate1, TBLAzureCertificate inTBLAzureCertificate2)
		{
			// string.Compare is culture-sensitive and orders a null thumbprint before any string.
			// Array.Sort is unstable, so rows with equal thumbprints have no fixed order.
			return string.Compare(inTBLAzureCertificate1.AzureThumbprint, inTBLAzureCertificate2.AzureThumbprint);
		}

		#region "GetTBL"

		public static TBLAzureCertificate[] GetTBLAzureCertificates(string inSelect, DBConnectionBase inConnection)
		{
			return doGetTBLAzureCertificates(DBTableSQLBase.GetTBL(inSelect, inConnection, new NewObjectDelegate(Creator)));
		}

		public static TBLAzureCertificate[] GetTBLAzureCertificates(string inSelect, DBConnectionBase inConnection, int inCommandTimeout)
		{
			return doGetTBLAzureCertificates(DBTableSQLBase.GetTBL(inSelect, inConnection, new NewObjectDelegate(Creator), inCommandTimeout));
		}

		public static TBLAzureCertificate GetTBLAzureCertificate(string inPrimaryKey, DBConnectionBase inConnection)
		{
			return doGetTBLAzureCertificate(DBTableSQLBase.GetTBL(string.Format("Select * From {0} Where {1} = {2}", "A01T", "A01000", DBTableSQLBase.SetDBString(inPrimaryKey)), inConnection, new NewObjectDelegate(Creator)));
		}

		public static TBLAzureCertificate GetTBLAzureCertificate(string inPrimaryKey, DBConnectionBase inConnection, int inCommandTimeout)
		{
			return doGetTBLAzureCertificate(DBTableSQLBase.GetTBL(string.Format("Select * From {0} Where {1} = {2}", "A01T", "A01000", DBTableSQLBase.SetDBString(inPrimaryKey)), inConnection, new NewObjectDelegate(Creator), inCommandTimeout));
		}

		public static TBLAzureCertificate GetTBLAzureCertificateWithLock(string inPrimaryKey, DBConnectionBase inConnection)
		{
			// The UPDLOCK hint holds its lock until the transaction ends, so both lock variants
			// refuse to run outside a transaction and throw UserException.
			if (!inConnection.InTransaction)
			{
				throw new UserException("Transaction Error");
			}

			return doGetTBLAzureCertificate(DBTableSQLBase.GetTBL(string.Format("Select * From {0} with (UPDLOCK) Where {1} = {2}", "A01T", "A01000", DBTableSQLBase.SetDBString(inPrimaryKey)), inConnection, new NewObjectDelegate(Creator)));
		}

		public static TBLAzureCertificate GetTBLAzureCertificateWithLock(string inPrimaryKey, DBConnectionBase inConnection, int inCommandTimeout)
		{
			if (!inConnection.InTransaction)
			{
				throw new UserException("Transaction Error");
			}

			return doGetTBLAzureCertificate(DBTableSQLBase.GetTBL(string.Format("Select * From {0} with (UPDLOCK) Where {1} = {2}", "A01T", "A01000", DBTableSQLBase.SetDBString(inPrimaryKey)), inConnection, new NewObjectDelegate(Creator), inCommandTimeout));
		}

		public static TBLAzureCertificate[] GetTBLAzureCertificatesPage(string inSelect, Int32 inRowNumber, Int32 inOffset, DBConnectionBase inConnection)
		{
			return doGetTBLAzureCertificates(DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, new NewObjectDelegate(Creator)));
		}

		public static TBLAzureCertificate[] GetTBLAzureCertificatesPage(string inSelect, Int32 inRowNumber, Int32 inOffset, DBConnectionBase inConnection, int inCommandTimeout)
		{
			return doGetTBLAzureCertificates(DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, new NewObjectDelegate(Creator), inCommandTimeout));
		}

		private static TBLAzureCertificate[] doGetTBLAzureCertificates(DBTableBase[] inTableBases)
		{
			List<TBLAzureCertificate> tmpList = new List<TBLAzureCertificate>();
			// Each row is cast to TBLAzureCertificate; GetTBL received Creator, which builds only
			// this type.
			foreach (TBLAzureCertificate tmpTable in inTableBases)
			{
				tmpList.Add(tmpTable);
			}
			return tmpList.ToArray();
		}

		private static TBLAzureCertificate doGetTBLAzureCertificate(DBTableBase[] inTableBases)
		{
			// Zero rows and more than one row both give null, so a caller can't tell a missing key
			// from a duplicated one.
			if (inTableBases.Length == 1)
			{
				return (TBLAzureCertificate)inTableBases[0];
			}
			return null;
		}

		/// <summary>
		/// Passed to GetTBL so that each reader row becomes a TBLAzureCertificate through the
		/// reader constructor.
		/// </summary>
		private static TBLAzureCertificate Creator(DBReaderBase inReader)
		{
			return new TBLAzureCertificate(inReader);
		}
		#endregion
	}

}
