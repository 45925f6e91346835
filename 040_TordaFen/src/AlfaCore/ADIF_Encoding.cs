using System;

namespace AlfaCore
{
	/// <summary>
	/// Text encoding of an ADIF import or export file, stored by name in the scheme XML; see
	/// ADIF_Entry.GetRealEncoding for the System.Text.Encoding each one stands for.
	/// </summary>
	public enum ADIF_Encoding
	{
		UTF8,
		ASCII,
		Unicode,
		UTF32,
		UTF7,
	}
}
