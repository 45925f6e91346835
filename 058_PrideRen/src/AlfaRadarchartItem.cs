using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// One point of a radar series. double.MinValue marks a missing point (the radar graphic skips
    /// it), as for AlfaLinechartItem.
    /// </summary>
    public class AlfaRadarchartItem : AlfaSvgBusinessGraphicItem
    {
        private double val = double.MinValue;

        public AlfaRadarchartItem(double aVal)
        {
            val = aVal;
        }

        public AlfaRadarchartItem(double aVal, AlfaReference aRef)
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
