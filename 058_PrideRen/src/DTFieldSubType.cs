/*
 * Source of a data table field: a DSColumn (0) or an AQLProperty (1).
 */
namespace PrideRen
{
	public enum DTFieldSubType
	{
		DSColumn = 0,
		AQLProperty = 1
	}
}
