using QuanoLix;

namespace PrideRen
{
    public class TorlafenLinechartItem : TorlafenSvgBusinessGraphicItem
    {
        /// <summary>
        /// double.MinValue marks a missing point for the serie's IsEmpty and Approximate methods.
        /// </summary>
        private double val = double.MinValue;

        public TorlafenLinechartItem(double aVal)
        {
            val = aVal;
        }

        public TorlafenLinechartItem(double aVal, TorlafenReference aRef)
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
