using System;

namespace AlfaCore
{
	/// <summary>
	/// Data type of an ADIF attribute (column of an import or export entry). It is stored by name
	/// in the scheme XML (attribute "DataType"); None is the default and is not written.
	/// </summary>
	public enum ADIF_DataType
	{
		None,
		String,
		Integer,
		Real,
		Date,
		DateTime,
		Boolean,
		Reference,
		Text,
		Email,
		StringArray,
		/// <summary>Text written to XML exports as a CDATA section.</summary>
		CData,
		/// <summary>New kind: a colour value (indicator flags); the callers mean a type of its own.</summary>
		Color = 12,
	}
}
