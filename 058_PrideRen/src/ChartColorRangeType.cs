/*
 * Byte-backed chart color range kind; values start at 1, so a zero-initialized field holds no
 * named value.
 */
namespace PrideRen
{
	public enum ChartColorRangeType : byte
	{
		Simple = 1,
		Gradient = 2
	}
}
