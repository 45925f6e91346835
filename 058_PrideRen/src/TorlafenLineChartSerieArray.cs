using System.Collections;

namespace PrideRen {

public class TorlafenLineChartSerieArray : ArrayList
{
	public TorlafenLineChartSerieArray() : base() {} 

	/// <summary>
	/// The cast throws InvalidCastException for any element that is not a line chart serie.
	/// </summary>
	public TorlafenLineChartSerie this[int index]
	{
		get { return (TorlafenLineChartSerie)(base[index]); }
		set { base[index] = value; }
	}
}
}
