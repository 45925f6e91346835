/*
 * A chart point whose Value starts at double.MinValue, which marks it unset and keeps it out of
 * the map data.
 */
using System.Drawing.Text;

namespace PrideRen
{
	public class ChartPoint : ChartEntityBase
	{
		protected double value = double.MinValue;

		public ChartPoint()
		{
		}

		public double Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}
	}
}
