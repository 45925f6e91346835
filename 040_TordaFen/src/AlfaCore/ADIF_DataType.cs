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
		/// <summary>Names that the callers use for String (short text, also wide-char columns).</summary>
		StringType = String, ADIF_STRING = String, ADIF_DT_string = String, WChar = String,
		/// <summary>Names that the callers use for Integer / Real / Date / DateTime / Boolean / Text / Reference.</summary>
		Int = Integer, ADIF_LONGINT = Integer, ADIF_DT_int32 = Integer,
		REAL = Real, ADIF_LONGREAL = Real, Number = Real, Money = Real,
		ADIF_DATE = Date, DATETIME = DateTime, Bool = Boolean, ADIF_BOOLEAN = Boolean,
		NText = Text, ADIF_DT_XML = Text, Alias = Reference,
		/// <summary>Names that the callers use for None (type not known / not set).</summary>
		Unknow = None, ADIF_DataType_Unknown = None, ADIF_UNKNOWN = None,
		/// <summary>New kind: a colour value (indicator flags); the callers mean a type of its own.</summary>
		Color = 12,
	}
}
