using System;

namespace AlfaCore
{
	/// <summary>
	/// Kind of an ADIF SQL command. The values are flags, so a selection of commands can ask for
	/// several kinds at once (DMLStatement | StoredProcedure); a command itself has one kind.
	/// </summary>
	[Flags]
	public enum ADIF_SqlCommandType
	{
		DMLStatement = 1,
		DDLStatement = 2,
		StoredProcedure = 4,
		/// <summary>Names that the callers use for DMLStatement (a plain SQL statement, select or not).</summary>
		Sql = DMLStatement, SQL = DMLStatement, ExecSql = DMLStatement, Command = DMLStatement, CommandList = DMLStatement,
		SqlNoSelect = DMLStatement, SqlSelect = DMLStatement, Select = DMLStatement, DataExportSql = DMLStatement, Assignment = DMLStatement,
		/// <summary>Names that the callers use for DDLStatement (scripts that prepare the database).</summary>
		Script = DDLStatement, Preparation = DDLStatement,
		/// <summary>Selection of every kind (a flags combination).</summary>
		All = DMLStatement | DDLStatement | StoredProcedure,
		/// <summary>No meaning readable from the callers: the default kind.</summary>
		UNKNOWN = DMLStatement,
	}
}
