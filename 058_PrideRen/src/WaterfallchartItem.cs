using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// One bar of a waterfall chart. The value is stored as given; callers skip rows whose value is
	/// double.MinValue before creating an item (BusinessChart_ReportView).
	/// </summary>
	public class WaterfallchartItem : AlfaSvgBusinessGraphicItem
	{
		private double val;

		public WaterfallchartItem(double aValue)
		{
			val = aValue;
		}

		public WaterfallchartItem(double aValue, AlfaReference aRef) : this(aValue)
		{
			reference = aRef;
		}

		public double Value
		{
			get { return val; }
			set { val = value; }
		}

		/// <summary>
		/// The kind of bar, upper-cased text of the report's sum info column: a total or subtotal
		/// bar (WaterfallchartGraphics.TotalSubTypes, SubtotalSubType), or a value bar (any other text).
		/// </summary>
		public string SubType { get; set; } = string.Empty;
	}
}
