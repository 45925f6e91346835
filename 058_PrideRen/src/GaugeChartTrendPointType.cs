/*
 * Draw style of a gauge chart trend point: marker, arc or sector, numbered from 1.
 */
namespace PrideRen
{
	public enum GaugeChartTrendPointType
	{
		Marker = 1,
		Arc = 2,
		Sector = 3
	}
}
