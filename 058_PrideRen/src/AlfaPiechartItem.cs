using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// One slice of a pie or doughnut chart. A Data of double.MinValue marks "no value": the chart
    /// leaves it out of totals and writes no value for it. Items of a multi-level pie carry the
    /// slices of the next ring in <see cref="Items"/>.
    /// </summary>
    public class AlfaPiechartItem : AlfaSvgBusinessGraphicItem
    {
        private double data;

        public AlfaPiechartItem(double aValue)
        {
            // Unlike the bar item, the missing-value marker is kept, the pie chart tests for it.
            data = aValue;
        }

        public AlfaPiechartItem(double aValue, AlfaReference aRef) : this(aValue)
        {
            reference = aRef;
        }

        /// <summary>
        /// The value of the slice, or double.MinValue when there is none.
        /// </summary>
        public double Data
        {
            get => data;
            set => data = value;
        }

        /// <summary>
        /// The slices of the next ring that divide this one; null when there are none.
        /// </summary>
        public AlfaPiechartItemArray Items { get; set; }

        /// <summary>
        /// <c>true</c> when the item has slices on the next ring.
        /// </summary>
        public bool HasSubItems => Items != null && Items.Count > 0;
    }
}
