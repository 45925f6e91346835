/*
 * ArrayList of line-chart series whose indexer casts each element, so storing another type makes
 * reads throw.
 */
using System.Collections;

namespace PrideRen {

public class AlfaLineChartSerieArray : ArrayList
{
	public AlfaLineChartSerieArray() : base() {} 

	public AlfaLineChartSerie this[int index]
	{
		get { return (AlfaLineChartSerie)(base[index]); }
		set { base[index] = value; }
	}
}
}
