/*
 * Gauge chart shapes numbered 1 to 6, from half circle to cylinder.
 */
namespace PrideRen
{
	public enum GaugeChartType
	{
		HalfCircle = 1,
		FullCircle = 2,
		Linear = 3,
		LED = 4,
		Thermometer = 5,
		Cylinder=6
	}
}
