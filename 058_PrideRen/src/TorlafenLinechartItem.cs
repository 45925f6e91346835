/*
 * A single line-chart point with a numeric value and, optionally, a reference; the series treats
 * double.MinValue in Value as a missing point.
 */
using QuanoLix;

namespace PrideRen
{
    public class AlfaLinechartItem : AlfaSvgBusinessGraphicItem
    {
        private double val = double.MinValue;

        public AlfaLinechartItem(double aVal)
        {
            val = aVal;
        }

        public AlfaLinechartItem(double aVal, AlfaReference aRef)
            : this(aVal)
        {
            reference = aRef;
        }

        public double Value
        {
            get { return val; }
            set { val = value; }
        }
    }
}
