/*
 * Typed collection of waterfall chart items: its indexer hides the base one and reads and writes
 * the underlying ArrayList slots directly.
 */
namespace PrideRen
{
	public class WaterfallchartItemArray : AlfaSvgBusinessGraphicItemArray
	{
		public WaterfallchartItemArray() : base()
		{
		}
		public WaterfallchartItemArray(int aSize) : base(aSize)
		{
		}
		public new WaterfallchartItem this[int index]
		{
			get
			{
				// A slot holding any other type throws InvalidCastException on read.
				return (WaterfallchartItem) ((System.Collections.ArrayList) this)[index];
			}
			set
			{
				((System.Collections.ArrayList) this)[index] = value;
			}
		}
	}
}
