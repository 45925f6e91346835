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
		/// CreateNewSchema creates itself: the binary data table.
		/// </summary>
		public void InitDefaultSchema()
		{
			tables.Clear();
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
