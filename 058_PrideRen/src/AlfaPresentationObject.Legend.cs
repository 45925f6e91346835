using System.Drawing;

namespace PrideRen
{
    public partial class AlfaPresentationObject
    {
        /// <summary>
        /// A new, empty legend (see CreateLegend()) shown aHeight pixels high.
        /// </summary>
        public AlfaPOLegend CreateLegend(int aHeight)
        {
            AlfaPOLegend newLegend = CreateLegend();
            newLegend.VisibleSize = new Size(0, aHeight);
            return newLegend;
        }
    }
}
