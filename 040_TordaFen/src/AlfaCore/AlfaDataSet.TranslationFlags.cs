using QuanoLix;

namespace AlfaCore;

public partial class AlfaDataSet
{
	/// <summary>
	/// Shows the data set's text values translated, as the flags say (RegularValues: with the
	/// regular translation table); the values themselves stay, so a selection still finds them.
	/// </summary>
	public void TranslateEnumValues(DataTranslationFlags flags)
	{
		if ((flags & DataTranslationFlags.RegularValues) == 0)
			return;
		for (int iRow = 0; iRow < Count; iRow++)
		{
			for (int iCol = 0; iCol < Columns.Count; iCol++)
			{
				AlfaValue value = this[iRow][iCol];
				if (value is AlfaStrValue && value.Defined())
					value.TranslatedDatum = Tr.Translate(value.ToString());
			}
		}
	}
}
