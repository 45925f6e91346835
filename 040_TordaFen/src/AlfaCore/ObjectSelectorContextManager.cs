using System;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Keeps the table ALFA_OBJSEL_CONTEXT, in which an object selector stores the context it was
	/// opened with (selector name and context text) under a 32-character id, so that a later
	/// request can find it again. CreateTable is called at model source start and creates the
	/// table only when the database does not hold it yet.
	/// </summary>
	public class ObjectSelectorContextManager
	{
		public const string TableName = "ALFA_OBJSEL_CONTEXT";

		private readonly AlfaModelSource ms;

		public ObjectSelectorContextManager(AlfaModelSource aSource)
		{
			ms = aSource;
		}

		/// <summary>
		/// Creates the context table when it is missing; an existing table is left as it is.
		/// A failure raises AlfaCoreException.
		/// </summary>
		public void CreateTable()
		{
			AlfaDatabase db = ms.DB;
			if (db == null || db.IsTableInDatabase(TableName))
				return;

			string sqlCmd = "CREATE TABLE " + TableName + "(\r\n";
			sqlCmd += " CONTEXTUID " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 33, false) + ", \r\n";
			sqlCmd += " SELECTOR " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 255, true) + ", \r\n";
			sqlCmd += " CONTEXT " + db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ", \r\n";
			sqlCmd += " CREATED " + db.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true) + ", \r\n";
			sqlCmd += " CONSTRAINT ALFA_OBJSEL_CONTEXT_PK PRIMARY KEY(CONTEXTUID)";
			sqlCmd += " )";

			try
			{
				db.ExecuteSql(sqlCmd);
			}
			catch (Exception e)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot create object selector context table. ") + e.Message);
			}
		}
	}
}
