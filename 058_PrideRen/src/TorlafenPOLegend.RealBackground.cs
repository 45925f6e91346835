using System.Drawing;

namespace PrideRen
{
    public partial class AlfaPOLegendItem
    {
        /// <summary>
        /// The background colour set on the item itself; Color.Empty when it inherits the
        /// parent's (BackgroundColor gives the inherited one).
        /// </summary>
        public Color RealBackgroundColor { get { return backColor; } }
    }
}
