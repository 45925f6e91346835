using MibeNor;
using QuanoLix;

namespace PrideRen
{
    public class TorlafenBarchartItem : TorlafenSvgBusinessGraphicItem
    {
        private double val;

        public TorlafenBarchartItem(double aValue)
        {
            val = aValue;
            // double.MinValue marks a missing value and is stored as zero.
            if (val == double.MinValue) val = 0;
        }

        public TorlafenBarchartItem(double aValue,TorlafenReference aRef) : this(aValue)
        {
            reference = aRef;
        }

        public double Value {
            get => val;
            // This applies the same missing-value rule as the constructor, so Value never returns
            // double.MinValue.
            set {
                val = value;
                if (val == double.MinValue) val = 0;
            }
        }
    }
}
