/*
 * Place of a data table field: row, column or data, numbered 0 to 2.
 */
namespace PrideRen
{
	public enum DTFieldType
	{
		Row = 0,
		Column = 1,
		Data = 2
	}
}
