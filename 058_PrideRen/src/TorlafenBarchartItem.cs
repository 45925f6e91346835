/*
 * Keeps the numeric value of one bar, optionally with a reference, on top of the base graphic
 * item.
 */
using MibeNor;
using QuanoLix;

namespace PrideRen
{
    public class AlfaBarchartItem : AlfaSvgBusinessGraphicItem
    {
        private double val;

        public AlfaBarchartItem(double aValue)
        {
            val = aValue;
            // double.MinValue counts as no value and is stored as 0; the Value setter does the
            // same.
            if (val == double.MinValue) val = 0;
        }

        public AlfaBarchartItem(double aValue,AlfaReference aRef) : this(aValue)
        {
            reference = aRef;
        }

        public double Value {
            get => val;
            set {
                val = value;
                if (val == double.MinValue) val = 0;
            }
        }
    }
}
