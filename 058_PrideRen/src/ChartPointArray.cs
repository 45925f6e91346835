/*
 * An ArrayList whose indexer casts each element to ChartPoint, so reading an element of any other
 * type throws InvalidCastException.
 */
using System.Collections;

namespace PrideRen
{
	public class ChartPointArray : ArrayList
	{
		public ChartPointArray()
		{
		}
		public ChartPointArray(int aSize)
		: base(aSize)
		{
		}

		public new ChartPoint this[int index]
		{
			get { return (ChartPoint)base[index]; }
			set { base[index] = value; }
		}
	}
}
