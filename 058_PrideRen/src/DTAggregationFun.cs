/*
 * Aggregation functions for data table fields with explicit numbers; Count is 0 and None sits at
 * 4, before Sum.
 */
namespace PrideRen
{
	public enum DTAggregationFun
	{
		Count = 0,
		Min = 1,
		Max = 2,
		Average = 3,
		None = 4,
		Sum = 5
	}
}
