/*
 * Reads D00T rows as TBLStoreOwner objects and carries one extra value, WebServicePassword, packed
 * into the inherited Information property. GetValue encodes the password into Information as a
 * one-slot BSTRX string, SetValue decodes it back, and ClearValue resets it. Together these hooks
 * keep the extra field in step with the base record. The static readers each build or accept a
 * SELECT, run it through DBTableSQLBase.GetTBL with Creator as the row factory, and cast the
 * results. The WithLock variants demand an open transaction and read with UPDLOCK.
 */
using System.Collections.Generic;

namespace lorrevia.com.Bridge.Common
{
    public class TBLStoreOwner : TBLStoreOwner_Base
    {
        /// <summary>
        /// Held only in memory; it reaches the stored record only through Information when GetValue
        /// runs.
        /// </summary>
        private string m_WebServicePassword;

        public TBLStoreOwner()
            : base()
        {
        }

        public TBLStoreOwner(lorrevia.com.Bridge.DB.DBReaderBase inReader)
            : base(inReader)
        {
        }


        public string WebServicePassword
        {
            get
            {
                return m_WebServicePassword;
            }
            set
            {
                m_WebServicePassword = value;
            }
        }

        /// <summary>
        /// Runs the base hook first, then takes slot 0 of the decoded Information as the password.
        /// Any other slots in Information are ignored.
        /// </summary>
        protected override void SetValue()
        {
            base.SetValue();
            BSTRX aBSTRX = new BSTRX(this.Information, BSTRX.StringStyle.Base64Extension);
            m_WebServicePassword = aBSTRX[0];
        }

        protected override void GetValue()
        {
            // Builds a fresh one-slot BSTRX, so any other content previously in Information is
            // replaced.
            BSTRX aBSTRX = new BSTRX(1);
            aBSTRX[0] = m_WebServicePassword;
            this.Information = aBSTRX.Base64Extension;
            // Called after Information is updated, so the base sees the new encoded value.
            base.GetValue();
        }

        protected override void ClearValue()
        {
            base.ClearValue();

            // Reset to empty after the base has cleared its own values.
            m_WebServicePassword = string.Empty;
        }
 
        #region Static

        /// <summary>
        /// TBLStoreOwnerの配列を取得する
        /// </summary>
        public static TBLStoreOwner[] GetTBLStoreOwners(string inSelect, lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            // Each row returned by the caller's SELECT is built through Creator and cast to
            // TBLStoreOwner.
            return doGetTBLStoreOwners(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL(inSelect, inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLStoreOwner.Creator)));
        }
        public static TBLStoreOwner[] GetTBLStoreOwners(string inSelect, lorrevia.com.Bridge.DB.DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLStoreOwners(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL(inSelect, inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLStoreOwner.Creator), inCommandTimeout));
        }

        /// <summary>
        /// TBLStoreOwnerの１件を取得する
		/// PrimaryKeyの指定が必要
        /// </summary>
        public static TBLStoreOwner GetTBLStoreOwner(string inPrimaryKey, lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            // Looks the row up by D00000, and zero or several matching rows give null.
            return doGetTBLStoreOwner(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL("Select * From " + "D00T" + " Where " + "D00000" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLStoreOwner.Creator)));
        }
        public static TBLStoreOwner GetTBLStoreOwner(string inPrimaryKey, lorrevia.com.Bridge.DB.DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLStoreOwner(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL("Select * From " + "D00T" + " Where " + "D00000" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLStoreOwner.Creator), inCommandTimeout));
        }
        public static TBLStoreOwner GetTBLStoreOwnerWithLock(string inPrimaryKey, lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            // Throws UserException before querying unless the connection is in a transaction.
            // Inside one, the UPDLOCK stays held until commit or rollback.
            if (!inConnection.InTransaction)
            {
                throw new UserException("Transaction Error");
            }

            return doGetTBLStoreOwner(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL("Select * From " + "D00T" + " with (UPDLOCK) Where " + "D00000" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLStoreOwner.Creator)));
        }
        public static TBLStoreOwner GetTBLStoreOwnerWithLock(string inPrimaryKey, lorrevia.com.Bridge.DB.DBConnectionBase inConnection, int inCommandTimeout)
        {
            if (!inConnection.InTransaction)
            {
                throw new UserException("Transaction Error");
            }

            return doGetTBLStoreOwner(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL("Select * From " + "D00T" + " with (UPDLOCK) Where " + "D00000" + " = " + lorrevia.com.Bridge.DB.DBTableSQLBase.SetDBString(inPrimaryKey), inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLStoreOwner.Creator), inCommandTimeout));
        }

        /// <summary>
        /// TBLStoreOwnerの配列を取得する
        /// </summary>
        public static TBLStoreOwner[] GetTBLStoreOwnersPage(string inSelect, int inRowNumber, int inOffset, lorrevia.com.Bridge.DB.DBConnectionBase inConnection)
        {
            // Row number and offset go straight to GetTBL's paging overload.
            return doGetTBLStoreOwners(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLStoreOwner.Creator)));
        }
        public static TBLStoreOwner[] GetTBLStoreOwnersPage(string inSelect, int inRowNumber, int inOffset, lorrevia.com.Bridge.DB.DBConnectionBase inConnection, int inCommandTimeout)
        {
            return doGetTBLStoreOwners(lorrevia.com.Bridge.DB.DBTableSQLBase.GetTBL(inSelect, inRowNumber, inOffset, inConnection, new lorrevia.com.Bridge.DB.DBTableBase.NewObjectDelegate(TBLStoreOwner.Creator), inCommandTimeout));
        }
        /// <summary>
        /// GetTBLStoreOwnersの共通処理
        /// </summary>
        private static TBLStoreOwner[] doGetTBLStoreOwners(lorrevia.com.Bridge.DB.DBTableBase[] inTableBases)
        {
            // An empty result gives an empty array, not null.
            System.Collections.Generic.List<TBLStoreOwner> retval = new System.Collections.Generic.List<TBLStoreOwner>();

            foreach (lorrevia.com.Bridge.DB.DBTableBase @base in inTableBases)
            {
                retval.Add((TBLStoreOwner)@base);
            }

            return retval.ToArray();
        }

        /// <summary>
        /// GetTBLStoreOwnerの共通処理
        /// </summary>
        private static TBLStoreOwner doGetTBLStoreOwner(lorrevia.com.Bridge.DB.DBTableBase[] inTableBases)
        {
            // Returns the row only when exactly one matched.
            if (inTableBases.Length == 1)
            {
                return (TBLStoreOwner)inTableBases[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Factory passed to GetTBL so each row becomes a TBLStoreOwner and its overridden
        /// SetValue, GetValue and ClearValue apply.
        /// </summary>
        private static TBLStoreOwner Creator(lorrevia.com.Bridge.DB.DBReaderBase inReader)
        {
            return new TBLStoreOwner(inReader);
        }
        #endregion
    }
}
