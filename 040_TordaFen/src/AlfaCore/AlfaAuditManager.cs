using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The audit trail kept in audit tables whose names start with AuditTablePrefix (one row per
	/// audited change, with the columns ALFA_INST and ALFA_IMAGE that AlfaAuditSearch reads), and
	/// the audit definitions of the classes (ClassAudit).
	/// </summary>
	public class AlfaAuditManager
	{
		/// <summary>
		/// Every audit table name starts with it; emptying a database keeps such tables unless
		/// asked to clear the audit.
		/// </summary>
		public const string AuditTablePrefix = "ALFAAUDIT";

		protected AlfaModelSource ms;
		protected Dictionary<string, ClassAudit> classDefs = new Dictionary<string, ClassAudit>(StringComparer.OrdinalIgnoreCase);
		protected int maxSearchCount = 1000;

		public AlfaAuditManager(AlfaModelSource aMS)
		{
			ms = aMS;
		}

		public AlfaModelSource ModelSource
		{
			get { return ms; }
		}

		/// <summary>
		/// The most rows one search reads from one audit table.
		/// </summary>
		public int MaxSearhCount
		{
			get { return maxSearchCount; }
			set { maxSearchCount = value; }
		}

		/// <summary>
		/// The names of the audit tables of the database, in name order.
		/// </summary>
		public AlfaStrArray GetAuditTableNames()
		{
			AlfaStrArray result = new AlfaStrArray();
			AlfaStrArray tableNames = ms.DB.GetAllTableNames();
			if (tableNames == null)
				return result;
			List<string> names = new List<string>();
			foreach (string tableName in tableNames)
			{
				if (tableName.StartsWith(AuditTablePrefix, StringComparison.OrdinalIgnoreCase))
					names.Add(tableName);
			}
			names.Sort(StringComparer.OrdinalIgnoreCase);
			foreach (string name in names)
				result.Add(name);
			return result;
		}

		/// <summary>
		/// The audit definition of the class, or null when the class has none.
		/// </summary>
		public ClassAudit GetClassDef(string className)
		{
			ClassAudit def;
			if (className != null && classDefs.TryGetValue(className, out def))
				return def;
			return null;
		}

		/// <summary>
		/// Reads the audit definitions: every ClassAudit element below the current one.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (reader.IsEmptyElement)
				return;
			int depth = reader.Depth;
			while (reader.Read() && reader.Depth > depth)
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "ClassAudit")
				{
					ClassAudit def = new ClassAudit();
					def.ReadXml(reader);
					if (def.Name != "")
						classDefs[def.Name] = def;
				}
			}
		}

		/// <summary>
		/// Writes the number of audit tables, then for each its name, its row count and its rows.
		/// </summary>
		public void ArchiveAuditTables(BinaryWriter aWriter)
		{
			AlfaStrArray names = GetAuditTableNames();
			aWriter.Write(names.Count);
			foreach (string tableName in names)
			{
				aWriter.Write(tableName);
				long countPos = aWriter.BaseStream.Position;
				int count = 0;
				aWriter.Write(count);
				AlfaDbReader dbReader = ms.DB.CreateReader();
				try
				{
					dbReader.Open(tableName);
					while (dbReader.NextRecord())
					{
						AlfaStrArray colNames;
						AlfaValArray values = ms.DB.AuditManager.ReadAuditRecord(dbReader, out colNames);
						values.PutIntoStream(aWriter);
						count++;
					}
				}
				finally
				{
					dbReader.Close();
				}
				aWriter.BaseStream.Position = countPos;
				aWriter.Write(count);
				aWriter.Seek(0, SeekOrigin.End);
			}
		}

		/// <summary>
		/// Joins small audit tables: the rows of each table are moved into the table before it
		/// (in name order) as long as that one stays within maxRowsPerTable rows; the emptied
		/// tables are dropped.
		/// </summary>
		public void ConsolidateAuditTables(int maxRowsPerTable)
		{
			AlfaStrArray names = GetAuditTableNames();
			if (names.Count < 2)
				return;
			string target = names[0];
			int targetCount = CountRows(target);
			for (int i = 1; i < names.Count; i++)
			{
				string source = names[i];
				int sourceCount = CountRows(source);
				if (targetCount + sourceCount <= maxRowsPerTable)
				{
					ms.DB.ExecuteSql("INSERT INTO " + target + " SELECT * FROM " + source);
					ms.DB.DeleteTable(source);
					targetCount += sourceCount;
				}
				else
				{
					target = source;
					targetCount = sourceCount;
				}
			}
		}

		private int CountRows(string aTableName)
		{
			AlfaDataSet ds = ms.GetDataSetSql("SELECT COUNT(*) CNT FROM " + aTableName);
			return ds.Count > 0 ? ds.GetInt(0, "CNT") : 0;
		}
	}
}
