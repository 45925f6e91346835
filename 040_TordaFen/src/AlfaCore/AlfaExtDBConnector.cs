/*
 * Connects to an external database in read-only mode and builds SQL text from the mapping held in
 * the current external object. Open first retries the connection that last succeeded for the
 * source, then tries the source's other connections in order; it records the one that opens, or
 * clears the record and throws with every collected error message. The case sensitivity of the
 * opened connection decides whether GetConditionStatement compares through UPPER. The overloads
 * join those clauses with AND or OR, and GetDataSet wraps a condition into a limited, sorted
 * SELECT that works only after a successful Open.
 */
using System;
using System.Globalization;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Base class for connectors to external DB systems 
	/// </summary>
	public partial class AlfaExtDBConnector : AlfaExternalSourceConnector
	{
		/// <summary>
		/// Set by each Open call and null before that; GetDataSet returns null while it is null or
		/// closed.
		/// </summary>
		protected AlfaDatabase db;
		/// <summary>
		/// Looked up by the name in currExtObject.AlfaClass on first use in GetConditionStatement
		/// or GetDataSet, then reused without another lookup.
		/// </summary>
		protected AlfaClass alfaClass = null;
        /// <summary>
        /// One identifier per connector instance, passed to every database object this connector
        /// creates.
        /// </summary>
        readonly string _appID = AlfaGuid.New();
        public AlfaExtDBConnector() { }

		public AlfaDatabase DB { get { return db; } }

		public override void Open()
		{
			AlfaDbDriverType driv = GetDBDriverTypeFromSource();
			db = AlfaDatabase.CreateDatabaseObject(driv, source.DBSubType, DatabaseAccessMode.ReadOnly, null, _appID);
			db.IsDatabaseCompatibilityCheckRequired = false; //we are connecting to external database, there is no known schema
			string errMsg = "";
			bool bOpen = false;
			//Najdu poslední spojení, které se před tím udělalo
			AlfaExternalSourceConnection lastConn = AlfaExternalSourceManager.GetLastSucceedConnection(source.SourceID);
			// Stays empty when there is no remembered connection, so the fallback loop then skips
			// nothing.
			string GUID = "";
			if (lastConn != null)
			{
				try
				{
					// Case sensitivity is taken from the connection being tried; if the open
					// fails, the loop below overwrites it with the next candidate's value.
					bCaseSensitive = lastConn.CaseSensitive;
					GUID = lastConn.GUID;
					string s = modelSource.ApplyServerVarsTo(lastConn.ConnectionString, false);
					db.OpenConnection(s);
					bOpen = true;
				}
				catch (Exception exc)
				{
					// Messages from every failed attempt are appended into one string, which
					// becomes the text of the final exception.
					errMsg += exc.Message;
				}
			}
			//nepovedlo se, tak zkusím ostatní
			if (!bOpen)
			{
				for (int i = 0; i < source.Connections.Count; i++)
				{
					try
					{
						//toto spojení již bylo neúspěšně zkoušeno
						if (!string.IsNullOrEmpty(GUID) && source.Connections[i].GUID.Equals(GUID))
						{
							continue;
						}
						// lastConn tracks the candidate being tried so the one that opens can be
						// stored as the last successful connection.
						lastConn = source.Connections[i];
						bCaseSensitive = lastConn.CaseSensitive;
						string s = modelSource.ApplyServerVarsTo(lastConn.ConnectionString, false);
						db.OpenConnection(s);
						bOpen = true;
					}
					catch (Exception exc)
					{
						errMsg += exc.Message;
						continue;
					}
					// Reached only after a successful open; a failure jumps to the next candidate
					// through continue.
					break;
				}
			}
			//buď jsem otevřel a uložím spojení nebo nemám odpovídající spojení a tak je smažu, protože tato data chybí nebo jsou nevalidní
			if (bOpen)
			{
				AlfaExternalSourceManager.SetLastSucceedConnection(source.SourceID, lastConn);
			}
			else
			{
				AlfaExternalSourceManager.RemoveLastSucceedConnection(source.SourceID);
				// With no remembered connection and an empty connection list, nothing was tried
				// and the exception carries an empty message.
				throw new AlfaCoreException(errMsg);
			}
		}

		/// <summary>
		/// Opens exactly the given connection, with no fallback list and without storing it as the
		/// last successful one; any exception from OpenConnection reaches the caller.
		/// </summary>
		public override void Open(AlfaExternalSourceConnection aConn)
		{
			AlfaDbDriverType driv = GetDBDriverTypeFromSource();
			db = AlfaDatabase.CreateDatabaseObject(driv, source.DBSubType, DatabaseAccessMode.ReadOnly, null, _appID);
			db.IsDatabaseCompatibilityCheckRequired = false; //we are connecting to external database, there is no known schema
			this.bCaseSensitive = aConn.CaseSensitive;
			string s = modelSource.ApplyServerVarsTo(aConn.ConnectionString, false);
			db.OpenConnection(s);
		}

		/// <summary>
		/// Does nothing when Open was never called, and any exception raised while closing is
		/// ignored.
		/// </summary>
		public override void Close()
		{
			try
			{
				if (db != null && db.IsOpen())
					db.CloseConnection();
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// ORACLE and ACCESS map to their own drivers, and every other source type falls back to
		/// SQL Server.
		/// </summary>
		protected AlfaDbDriverType GetDBDriverTypeFromSource()
		{
			switch (source.Type)
			{
				case (AlfaExternalSource.Types.ORACLE):
					return AlfaDbDriverType.Oracle;
				case (AlfaExternalSource.Types.ACCESS):
					return AlfaDbDriverType.Access;
				default:
					return AlfaDbDriverType.SqlServer;
			}
		}

		/// <summary>
		/// Builds one clause for one external column, or returns an empty string in these cases: no
		/// current object or model, the class, attribute or mapped property cannot be found, or the
		/// property type is not Text, String or Integer. Example: mask O'Ne* on a VARCHAR column
		/// NAME with case-insensitive matching gives UPPER(NAME) like UPPER('O''NE%') .
		/// </summary>
		public override string GetConditionStatement(string anExtAttr, string aSearchMask)
		{
			if (currExtObject == null || modelSource == null)
				return "";
			if (alfaClass == null)
				alfaClass = modelSource.FindClassByName(currExtObject.AlfaClass);
			if (alfaClass == null)
			{
				return "";
			}
			AlfaExternalAttribute ea = currExtObject.Attributes.FindByExtName(anExtAttr);
			if (ea == null)
			{
				return "";
			}
			string aprop = ea.AlfaProperty;
			var prop = alfaClass.GlobalProperties.Find(aprop);
			if (prop == null)
			{
				return "";
			}
			AlfaValueType aType = prop.Type;
			switch (aType)
			{
				case (AlfaValueType.Text):
				case (AlfaValueType.String):
					// Quotes are doubled so the mask stays a single SQL string literal, and * is
					// turned into the LIKE wildcard %.
					aSearchMask = aSearchMask.Replace("'", "''");
					aSearchMask = aSearchMask.Replace("*", "%");
					aSearchMask = "'" + aSearchMask + "'";
					// The match is exact and case sensitive, so only the type name NVARCHAR gets
					// the N prefix that makes a Unicode literal.
					if (ea.AttrType.Equals("NVARCHAR"))
					{
						aSearchMask = "N" + aSearchMask;
					}
					if (!bCaseSensitive)
					{
						return "UPPER(" + anExtAttr + ") like UPPER(" + aSearchMask.ToUpper() + ") ";
					}
					else
					{
						return anExtAttr + " like " + aSearchMask + " ";
					}
				case (AlfaValueType.Integer):
					// The mask must parse as a whole long after the * replacement, so any wildcard
					// makes the clause empty; a mask of 42 gives COL = 42 .
					aSearchMask = aSearchMask.Replace("*", "%");
					if (!long.TryParse(aSearchMask, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
					{
						return "";
					}
					return anExtAttr + " = " + aSearchMask + " ";
				default:
					break;
			}

			return "";
		}

		/// <summary>
		/// Pairs names and masks by index, ignoring names beyond the mask count and any clause that
		/// came back empty. A single clause is returned bare, while two or more are wrapped and
		/// joined, e.g. ( A like 'x' OR B = 5 ) .
		/// </summary>
		public override string GetConditionStatement(AlfaStrArray aPropNames, AlfaStrArray aSearchMasks, bool bOR)
		{
			AlfaStrArray conditions = new AlfaStrArray();
			for (int i = 0; i < aPropNames.Count; i++)
			{
				if (i < aSearchMasks.Count)
				{
					string st = GetConditionStatement(aPropNames[i], aSearchMasks[i]);
					if (!string.IsNullOrWhiteSpace(st))
					{
						conditions.Add(st);
					}
				}
			}
			if (conditions.Count == 0)
			{
				return "";
			}
			if (conditions.Count == 1)
			{
				return conditions[0];
			}
			if (bOR)
			{
				return "( " + conditions.ToString(" OR ") + " )";
			}
			return "( " + conditions.ToString(" AND ") + " )";
		}

		/// <summary>
		/// Follows the same joining rule for ready-made statements: none gives an empty string, and
		/// one is returned without parentheses.
		/// </summary>
		public override string GetConditionStatement(AlfaStrArray aStatements, bool bOR)
		{
			if (aStatements.Count == 0)
			{
				return "";
			}
			if (aStatements.Count == 1)
			{
				return aStatements[0];
			}
			if (bOR)
			{
				return "( " + aStatements.ToString(" OR ") + " )";
			}
			return "( " + aStatements.ToString(" AND ") + " )";
		}

		/// <summary>
		/// Returns null when the connector is not open, when the source, object or model is
		/// missing, when the object has no external name, or when its class is not found.
		/// </summary>
		public override AlfaDataSet GetDataSet(string aClassName, string aCondition)
		{
			if (db == null) return null;
			if (source == null || currExtObject == null || modelSource == null) return null;
			if (currExtObject.ExternalName == "") return null;
			if (alfaClass == null)
				alfaClass = modelSource.FindClassByName(currExtObject.AlfaClass);
			if (alfaClass == null)
			{
				return null;
			}
			if (db == null)
			{
				return null;
			}
			if (!db.IsOpen())
				return null;
			AlfaStrArray sl = currExtObject.GetMappingExternalNames();
			sl.RemoveDuplications();
			// Mapped column names are deduplicated first, so each column appears only once in the
			// select list.
			string sq = "SELECT " + sl.ToCommaString() + " FROM " + currExtObject.ExternalName;
			string where = currExtObject.AdditionalCondition;
			//ponechání podmínky jen na driveru
			if (aCondition != "")
			{
				if (where != "")
				{
					where = where + " AND " + aCondition;
				}
				else
				{
					where = aCondition;
				}
			}
			if (where != "")
			{
				where = " WHERE " + where;
			}
			sq = sq + where;
			AlfaStrArray sortingColumns = currExtObject.GetSortAttributeNames();
			sortingColumns.RemoveDuplications();
			if (sortingColumns.Count > 0)
			{
				sq = sq + " ORDER BY " + sortingColumns.ToCommaString();
			}
			//limit max count of received records
			int maxCount = source.RecordsMaxCount;
			// Limits of zero or less, or above RecordsDefaultMaxCount, are replaced by that
			// default; with a default of 1000, both 0 and 5000 become 1000 while 200 stays.
			if (maxCount <= 0 || maxCount > source.RecordsDefaultMaxCount)
			{
				maxCount = source.RecordsDefaultMaxCount;
			}
			sq = db.GetSqlWithLimit(sq, maxCount);
			AlfaDataSet ds = db.GetDataSet(sq);
			for (int i = 0; i < ds.Count; i++)
			{
				// Row i gets the object id -(i+1), so the first row is -1, the second -2, and so
				// on.
				ds[i].Reference = new AlfaReference(alfaClass.Id, -(i + 1), 0);
			}
			if (ds != null)
			{
				// The sort list is read again and stored on the data set as its sort columns, this
				// time without removing duplicates.
				AlfaStrArray sortingColumns2 = currExtObject.GetSortAttributeNames();
				if (sortingColumns2.Count > 0)
				{
					ds.SortColumns.Adjoin(sortingColumns2);
				}
			}
			return ds;
		}
    }
}
