using System.Collections.Generic;

namespace AlfaCore
{
	/// <summary>
	/// The tables to create in a new database (AlfaDatabase.CreateNewSchema creates them after
	/// emptying the database), and whether emptying it removes the audit tables too.
	/// </summary>
	public class AlfaDbCreationSchema
	{
		protected List<AlfaDbTable> tables = new List<AlfaDbTable>();

		/// <summary>
		/// True: EmptyDatabase drops the audit tables as well; false (the default): they are kept.
		/// </summary>
		public bool ClearAudit { get; set; }

		public AlfaDbCreationSchema()
		{
		}

		/// <summary>
		/// Fills the schema with the tables every new model base needs beside the ones that
		/// CreateNewSchema creates itself: the class table (ALFACLASS: id, name and the definition
		/// AlfaDatabase.ReadAllClasses reads), the instance-id counters (ALFAINSTID) and the binary
		/// data table.
		/// </summary>
		public void InitDefaultSchema()
		{
			tables.Clear();

			AlfaDbTable classTable = new AlfaDbTable("ALFACLASS");
			classTable.AddColumn(new AlfaDbColumn("CLASSID", AlfaDbColumnType.Integer, 0, false));
			classTable.AddColumn(new AlfaDbColumn("CLASSNAME", AlfaDbColumnType.String, 64, false));
			classTable.AddColumn(new AlfaDbColumn(AlfaDatabase.ClassDefColumnName, AlfaDbColumnType.Text));
			AlfaDbIndex classKey = new AlfaDbIndex("ALFACLASS_KEY", AlfaDbIndexType.Primary, false, false);
			classKey.AddColumn("CLASSID", 1);
			classTable.AddIndex(classKey);
			AddTable(classTable);

			AlfaDbTable idTable = new AlfaDbTable("ALFAINSTID");
			idTable.AddColumn(new AlfaDbColumn("CLASSID", AlfaDbColumnType.Integer, 0, false));
			idTable.AddColumn(new AlfaDbColumn("INSTCOUNTER", AlfaDbColumnType.Integer, 0, false));
			AlfaDbIndex idKey = new AlfaDbIndex("ALFAINSTID_KEY", AlfaDbIndexType.Primary, false, false);
			idKey.AddColumn("CLASSID", 1);
			idTable.AddIndex(idKey);
			AddTable(idTable);

			AddTable(AlfaBindataManager.CreateDbTable());
		}

		public void AddTable(AlfaDbTable aTable)
		{
			if (aTable != null)
				tables.Add(aTable);
		}

		public int GetTablesCount()
		{
			return tables.Count;
		}

		public AlfaDbTable GetTable(int index)
		{
			return tables[index];
		}
	}
}
