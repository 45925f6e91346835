using TorlafenCore;

namespace PrideRen
{
	/// <summary>
	/// Fetches a data table row by its number when it is needed.
	/// </summary>
	public delegate TorlafenDataSetRow DataTableRowProvider(int rowNum);
}
