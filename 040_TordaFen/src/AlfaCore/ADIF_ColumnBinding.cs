using System;

namespace AlfaCore
{
	/// <summary>
	/// How an import entry binds the columns of its source to its ADIF attributes: by the column
	/// name in the header, or by the 0-based column position written as text ("0" for the first
	/// column). Stored by name in the scheme XML (attribute "ColumnBinding").
	/// </summary>
	public enum ADIF_ColumnBinding
	{
		ColumnName,
		ColumnIndex,
	}
}
