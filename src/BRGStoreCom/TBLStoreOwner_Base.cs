/*
 * Maps one row of table D00T to fields and turns edits into SQL text through callbacks registered
 * with the base class. Each SQL builder first calls GetValue so a subclass can pack its data into
 * Information, snapshots the update count and times, then advances them; RecoverMethod puts the
 * snapshot back. Updates and deletes match the row on both its ID and the old update count, so a
 * row changed elsewhere in between is not matched. Loading from a reader or a refresh copies the
 * columns, then calls SetValue to unpack Information. The SetValue, GetValue and ClearValue hooks
 * are empty here for subclasses to override.
 */
using System;
using lorrevia.com.Bridge.DB;


namespace lorrevia.com.Bridge.Common
{
	public class TBLStoreOwner_Base : DBTableSQL
	{

		public TBLStoreOwner_Base() : base()
		{

			SetInterface(new DBCallBackDelegate(InsertSQL), new DBCallBackDelegate(UpdateSQL), new DBCallBackDelegate(DeleteSQL), new ClearCallBackDelegate(ClearRecord), new RecoverCallBackDelegate(RecoverMethod));

			this.Clear();
		}

		public TBLStoreOwner_Base(DBReaderBase inReader) : base(inReader)
		{

			SetInterface(new DBCallBackDelegate(InsertSQL), new DBCallBackDelegate(UpdateSQL), new DBCallBackDelegate(DeleteSQL), new ClearCallBackDelegate(ClearRecord), new RecoverCallBackDelegate(RecoverMethod));

			this.Clear();
			// SetRecord overwrites every stored column after the clear.
			SetRecord(inReader);
		}

		#region "DBInterface"

		protected virtual void ClearRecord()
		{
			// Each clear gives a new GUID as the key, so clearing an existing object makes it
			// stand for a different row rather than blanking the same one.
			m_StoreOwnerID = GUID.GetGUID();
			m_CloudID = String.Empty;
			m_CloudCD = String.Empty;
			m_OwnerID = String.Empty;
			m_OwnerCD = String.Empty;
			m_Information = String.Empty;
			m_CreateTime = UTCDateTime.InitialDateTime;
			m_UpdateTime = UTCDateTime.InitialDateTime;
			m_UpdateCount = 0;
			// Subclass fields are reset last, after the shared columns.
			ClearValue();
		}

		protected virtual string InsertSQL()
		{
			// GetValue comes first so the subclass's packed data is in m_Information before the
			// statement text is built.
			GetValue();
			// Snapshot for RecoverMethod, taken before the times change below.
			m_RecoverUpCount = m_UpdateCount;
			m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
			m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
			// Create and update times both become now, with UpdateTime as a separate instance
			// holding the same value. The update count is inserted unchanged.
			m_CreateTime = UTCDateTime.NowDateTime;
			m_UpdateTime = new UTCDateTime(m_CreateTime.DateTime);
			return "INSERT INTO D00T (D00000,D00011,D00012,D00021,D00022,D00101,D00901,D00902,D00903) VALUES (" + DBTableSQLBase.SetDBString(m_StoreOwnerID) + "," + DBTableSQLBase.SetDBString(m_CloudID) + "," + DBTableSQLBase.SetDBString(m_CloudCD) + "," + DBTableSQLBase.SetDBString(m_OwnerID) + "," + DBTableSQLBase.SetDBString(m_OwnerCD) + "," + DBTableSQLBase.SetDBString(m_Information) + "," + DBTableSQLBase.SetDBUTCDateTime(m_CreateTime) + "," + DBTableSQLBase.SetDBUTCDateTime(m_UpdateTime) + "," + DBTableSQLBase.SetDBInt(m_UpdateCount) + ")";
		}

		protected virtual string UpdateSQL()
		{
			GetValue();
			m_RecoverUpCount = m_UpdateCount;
			m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
			m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
			// Optimistic check: with a count of 3, the snapshot holds 3, and the row is written
			// with D00903=4 only where D00903 is still 3. If another writer has already raised it,
			// no row is updated.
			m_UpdateCount++;
			m_UpdateTime = UTCDateTime.NowDateTime;
			return "UPDATE D00T SET D00011=" + DBTableSQLBase.SetDBString(m_CloudID) + ",D00012=" + DBTableSQLBase.SetDBString(m_CloudCD) + ",D00021=" + DBTableSQLBase.SetDBString(m_OwnerID) + ",D00022=" + DBTableSQLBase.SetDBString(m_OwnerCD) + ",D00101=" + DBTableSQLBase.SetDBString(m_Information) + ",D00901=" + DBTableSQLBase.SetDBUTCDateTime(m_CreateTime) + ",D00902=" + DBTableSQLBase.SetDBUTCDateTime(m_UpdateTime) + ",D00903=" + DBTableSQLBase.SetDBInt(m_UpdateCount) + " WHERE D00000 = " + DBTableSQLBase.SetDBString(m_StoreOwnerID) + " AND D00903 = " + DBTableSQLBase.SetDBInt(m_RecoverUpCount);
		}

		protected virtual string DeleteSQL()
		{
			GetValue();
			m_RecoverUpCount = m_UpdateCount;
			m_RecoverCreateDate = new UTCDateTime(m_CreateTime.DateTime);
			m_RecoverUpDateDate = new UTCDateTime(m_UpdateTime.DateTime);
			// The count is raised in memory even for a delete; as in UpdateSQL, the WHERE uses the
			// old value.
			m_UpdateCount++;
			return "DELETE FROM D00T  WHERE D00000 = " + DBTableSQLBase.SetDBString(m_StoreOwnerID) + " AND D00903 = " + DBTableSQLBase.SetDBInt(m_RecoverUpCount);
		}

		protected virtual void SetRecord(DBReaderBase inReader)
		{
			m_StoreOwnerID = inReader.GetDBString("D00000");
			m_CloudID = inReader.GetDBString("D00011");
			m_CloudCD = inReader.GetDBString("D00012");
			m_OwnerID = inReader.GetDBString("D00021");
			m_OwnerCD = inReader.GetDBString("D00022");
			m_Information = inReader.GetDBString("D00101");
			m_CreateTime = inReader.GetDBUTCDateTime("D00901");
			m_UpdateTime = inReader.GetDBUTCDateTime("D00902");
			m_UpdateCount = inReader.GetDBInt("D00903");
			// SetValue runs last so the subclass unpacks the Information just read.
			SetValue();
		}

		protected virtual void SetValue()
		{
		}

		protected virtual void GetValue()
		{
		}

		protected virtual void ClearValue()
		{
		}

		protected virtual void RecoverMethod()
		{
			// Restores the count and times saved by the last SQL builder, undoing its in-memory
			// advance; every other field keeps its current value.
			m_UpdateCount = m_RecoverUpCount;
			m_UpdateTime = new UTCDateTime(m_RecoverUpDateDate.DateTime);
			m_CreateTime = new UTCDateTime(m_RecoverCreateDate.DateTime);
		}
		#endregion

		#region "Refresh"

		public virtual void Refresh(DBConnectionBase inConnection)
		{
			TBLStoreOwner tmpTBLStoreOwner;

			// Reloads by the current key; if the row no longer exists, a UserException is thrown
			// and the fields are left untouched.
			tmpTBLStoreOwner = TBLStoreOwner.GetTBLStoreOwner(m_StoreOwnerID, inConnection);
			if (tmpTBLStoreOwner == null)
			{
				throw new UserException("Refresh Error -- Data Not Found");
			}
			SetRefresh(tmpTBLStoreOwner);
		}

		public virtual void RefreshWithLock(DBConnectionBase inConnection)
		{
			TBLStoreOwner tmpTBLStoreOwner;

			// Same as Refresh, but the row is read through GetTBLStoreOwnerWithLock.
			tmpTBLStoreOwner = TBLStoreOwner.GetTBLStoreOwnerWithLock(m_StoreOwnerID, inConnection);
			if (tmpTBLStoreOwner == null)
			{
				throw new UserException("Refresh Error -- Data Not Found");
			}
			SetRefresh(tmpTBLStoreOwner);
		}

		public virtual bool RefreshWithCheck(DBConnectionBase inConnection)
		{
			TBLStoreOwner tmpTBLStoreOwner;

			tmpTBLStoreOwner = TBLStoreOwner.GetTBLStoreOwner(m_StoreOwnerID, inConnection);
			if (tmpTBLStoreOwner == null)
			{
				return false;
			}
			// A different count means the row was written since this object last read it. The
			// object is then left as is, and false tells the caller.
			if (m_UpdateCount != tmpTBLStoreOwner.UpdateCount)
			{
				return false;
			}
			SetRefresh(tmpTBLStoreOwner);
			return true;
		}

		public virtual bool RefreshWithLockCheck(DBConnectionBase inConnection)
		{
			TBLStoreOwner tmpTBLStoreOwner;

			tmpTBLStoreOwner = TBLStoreOwner.GetTBLStoreOwnerWithLock(m_StoreOwnerID, inConnection);
			// Same checks as RefreshWithCheck, on the row read through the locking lookup.
			if (tmpTBLStoreOwner == null)
			{
				return false;
			}
			if (m_UpdateCount != tmpTBLStoreOwner.UpdateCount)
			{
				return false;
			}
			SetRefresh(tmpTBLStoreOwner);
			return true;
		}

		private void SetRefresh(TBLStoreOwner inTBLStoreOwner)
		{
			m_StoreOwnerID = inTBLStoreOwner.StoreOwnerID;
			m_CloudID = inTBLStoreOwner.CloudID;
			m_CloudCD = inTBLStoreOwner.CloudCD;
			m_OwnerID = inTBLStoreOwner.OwnerID;
			m_OwnerCD = inTBLStoreOwner.OwnerCD;
			m_Information = inTBLStoreOwner.Information;
			m_CreateTime = inTBLStoreOwner.CreateTime;
			m_UpdateTime = inTBLStoreOwner.UpdateTime;
			m_UpdateCount = inTBLStoreOwner.UpdateCount;
			// As in SetRecord, the subclass fields are rebuilt from the fresh Information.
			SetValue();
		}
		#endregion

		public virtual string StoreOwnerID
		{
			get
			{
				return m_StoreOwnerID;
			}
		}

		public string CloudID
		{
			get
			{
				return m_CloudID;
			}
			set
			{
				m_CloudID = value;
			}
		}

		public string CloudCD
		{
			get
			{
				return m_CloudCD;
			}
			set
			{
				m_CloudCD = value;
			}
		}

		public string OwnerID
		{
			get
			{
				return m_OwnerID;
			}
			set
			{
				m_OwnerID = value;
			}
		}

		public string OwnerCD
		{
			get
			{
				return m_OwnerCD;
			}
			set
			{
				m_OwnerCD = value;
			}
		}

		/// <summary>
		/// Protected so that only subclasses reach the packed payload that GetValue fills and
		/// SetValue reads.
		/// </summary>
		protected virtual string Information
		{
			get
			{
				return m_Information;
			}
			set
			{
				m_Information = value;
			}
		}

		/// <summary>
		/// Read-only; set only by the SQL builders, SetRecord, SetRefresh and RecoverMethod.
		/// </summary>
		public virtual UTCDateTime CreateTime
		{
			get
			{
				return m_CreateTime;
			}
		}

		public virtual UTCDateTime UpdateTime
		{
			get
			{
				return m_UpdateTime;
			}
		}

		public virtual int UpdateCount
		{
			get
			{
				return m_UpdateCount;
			}
		}

		/// <summary>
		/// Snapshot fields, filled by each SQL builder and read back only by RecoverMethod.
		/// </summary>
		private int m_RecoverUpCount;
		private UTCDateTime m_RecoverCreateDate;
		private UTCDateTime m_RecoverUpDateDate;
		private string m_StoreOwnerID;
		private string m_CloudID;
		private string m_CloudCD;
		private string m_OwnerID;
		private string m_OwnerCD;
		private string m_Information;
		private UTCDateTime m_CreateTime;
		private UTCDateTime m_UpdateTime;
		private int m_UpdateCount;
	}
}
