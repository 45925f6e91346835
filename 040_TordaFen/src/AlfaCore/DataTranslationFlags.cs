using System;

namespace AlfaCore
{
	/// <summary>
	/// Which values of a data set are translated for display (AlfaDataSet.TranslateEnumValues):
	/// RegularValues are user-interface texts, translated with the regular translation table.
	/// </summary>
	[Flags]
	public enum DataTranslationFlags
	{
		None = 0,
		RegularValues = 1
	}
}
