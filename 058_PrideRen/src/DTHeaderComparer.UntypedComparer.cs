using System.Collections;

using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// The untyped form of the row comparer, for the row arrays of a data set, which sort through
	/// IComparer.
	/// </summary>
	public partial class DTRowsComparer : IComparer
	{
		/// <summary>
		/// Compares two rows as Compare(AlfaDataSetRow, AlfaDataSetRow) does; an object that is not
		/// a row counts as a missing row.
		/// </summary>
		int IComparer.Compare(object x, object y)
		{
			return Compare(x as AlfaDataSetRow, y as AlfaDataSetRow);
		}
	}
}
