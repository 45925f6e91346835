/*
 * Maintains a table that maps GUID strings to AlfaReference values (class, instance and company
 * ids), sending plain SQL text through AlfaDatabase to create, fill, query and empty it. Values
 * are placed directly into the statement text, with single quotes in GUIDs doubled and numeric ids
 * written as their ToString text. GetRecord looks up one GUID, and CreateGuidRefMap loads every
 * row into a Hashtable.
 */
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaGuidManager
	{
		private AlfaDatabase db;
		/// <summary>
		/// Every statement uses the current value, so setting TableName changes the table that all
		/// later calls use.
		/// </summary>
		private string tableName = "ALFA_GUIDREF";

		public AlfaGuidManager(AlfaDatabase aDB)
		{
			db = aDB;
		}

		public string TableName
		{
			set { tableName = value; }
			get { return tableName; }
		}

		/// <summary>
		/// Doubles each single quote, so "O'K" becomes "O''K"; a null input returns null.
		/// </summary>
		private static string EscapeValue(string aValue)
		{
			return aValue?.Replace("'", "''");
		}

		public virtual void CreateTable()
		{
			string endl = "\r\n";
			string query = "";
			//
			// Create Query : CREATE TABLE <tableName> (INSTGUID CHAR(32), 
			//					CLASSID INTEGER, INSTID INTEGER, COMPID INTEGER)
			//
			query += "CREATE TABLE " + tableName + " (";
			query += "INSTGUID CHAR(32)," + endl;
			query += "CLASSID INTEGER," + endl;
			query += "INSTID INTEGER," + endl;
			query += "COMPID INTEGER," + endl;
			// Column order INSTGUID, CLASSID, INSTID, COMPID is what GetRecord and
			// CreateGuidRefMap rely on when they read fields 0 to 3 by position; the primary key
			// rejects a second row with the same GUID.
			query += "CONSTRAINT INSTGUID_PRIM PRIMARY KEY(INSTGUID)" + endl;
			query += ")";
			db.ExecuteSql(query);
		}

		public virtual void TableExists()
		{
			// Runs a count and discards it; no result is returned to the caller.
			string query = "SELECT COUNT(INSTGUID) FROM " + tableName;
			db.ExecuteSql(query);
		}

		public virtual void DeleteTable()
		{
			db.DeleteTable(tableName);
		}

		public virtual void EmptyTable()
		{
			string query = "";
			query += "DELETE FROM " + tableName;
			db.ExecuteSql(query);
		}

		public virtual long InsertRecords(AlfaStrArray guids, AlfaRefArray aRefs)
		{
			long rowsCount = 0;
			// guids and aRefs are paired by index, so aRefs needs at least guids.Count items; the
			// count returned is the number of statements run, not rows reported by the database.
			for (int i = 0; i < guids.Count; i++)
			{
				string query = "";
				query += "INSERT INTO " + tableName + " (INSTGUID, CLASSID, INSTID, COMPID) ";
				query += "VALUES( '" + EscapeValue(guids[i]) + "',";
				query += aRefs[i].ClassId.ToString() + ",";
				query += aRefs[i].InstanceId.ToString() + ",";
				query += aRefs[i].CompanyId.ToString() + " )";
				db.ExecuteSql(query);
				rowsCount++;
			}
			return rowsCount;
		}

		public virtual long DeleteRecords(AlfaStrArray guids)
		{
			long rowsCount = 0;
			for (int i = 0; i < guids.Count; i++)
			{
				string query = "";
				query += "DELETE FROM " + tableName + " WHERE INSTGUID = '" + EscapeValue(guids[i]) + "'";
				db.ExecuteSql(query);
				// Counted even when no row matched the GUID.
				rowsCount++;
			}
			return rowsCount;
		}

		public virtual long DeleteRecords(AlfaRefArray refs)
		{
			long rowsCount = 0;
			for (int i = 0; i < refs.Count; i++)
			{
				string query = "";
				// Matches on class and instance only, so rows with any company id are deleted.
				query += "DELETE FROM " + tableName + " WHERE CLASSID = " + refs[i].ClassId.ToString();
				query += " AND INSTID = " + refs[i].InstanceId.ToString();
				db.ExecuteSql(query);
				rowsCount++;
			}
			return rowsCount;
		}

		/// <summary>
		/// Sets aRef to the reference stored for aGuid and returns true; leaves it as it is and
		/// returns false when no row matches.
		/// </summary>
		public virtual bool GetRecord(string aGuid, ref AlfaReference aRef)
		{
			string query = "SELECT * FROM " + tableName + " WHERE INSTGUID = '" + EscapeValue(aGuid) + "'";
			using (AlfaDbReader reader = db.CreateReader())
			{
				reader.Execute(query);
				reader.Init();
				if (reader.NextRecord())
				{
					bool isNull;
					// The isNull flags are not checked, so whatever GetIntField returns for a NULL
					// column is used.
					int classId = reader.GetIntField(1, out isNull);
					int instId = reader.GetIntField(2, out isNull);
					int compId = reader.GetIntField(3, out isNull);

					aRef = new AlfaReference(classId, instId, compId);
					return true;
				}
			}

			return false;
		}

		public virtual bool CreateGuidRefMap(Hashtable aMap)
		{
			string query = "SELECT * FROM " + tableName;
			using (AlfaDbReader reader = db.CreateReader())
			{
				reader.Execute(query);
				reader.Init();
				while (reader.NextRecord())
				{
					bool isNull;
					string guid = reader.GetStringField(0, out isNull);
					int classId = reader.GetIntField(1, out isNull);
					int instId = reader.GetIntField(2, out isNull);
					int compId = reader.GetIntField(3, out isNull);
					AlfaReference aRef = new AlfaReference(classId, instId, compId);
					// Hashtable.Add throws on a key already present, so aMap must not already hold
					// any GUID from the table; the method returns true whenever it finishes.
					aMap.Add(guid, aRef);
				}
			}

			return true;
		}
	}
}
