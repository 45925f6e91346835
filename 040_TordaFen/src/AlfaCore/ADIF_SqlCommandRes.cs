using System;

namespace AlfaCore
{
	/// <summary>
	/// What the result of an ADIF SQL command is used for, stored by name in the scheme XML
	/// (attribute "ResultType"): nothing (Undefined), a check that must return rows
	/// (PositiveCheck) or no rows (NegativeCheck), or a message or data set shown in the debug
	/// log.
	/// </summary>
	public enum ADIF_SqlCommandRes
	{
		Undefined,
		PositiveCheck,
		NegativeCheck,
		DebugMessage,
		DebugDataSet,
	}
}
