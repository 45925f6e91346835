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
		/// <summary>Selection of every kind (a flags combination).</summary>
		All = DMLStatement | DDLStatement | StoredProcedure,
	}
}
