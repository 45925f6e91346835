using System.Drawing;

namespace PrideRen
{
    public partial class AlfaPOLegendGroup
    {
        /// <summary>
        /// Hangs the group under aLegend, whose font and colours it then inherits.
        /// </summary>
        public void SetLegend(AlfaPOLegend aLegend)
        {
            parent = aLegend;
        }

        /// <summary>
        /// A borderless rectangle of aSize in aBackColor with the caption, followed by the text.
        /// </summary>
        public AlfaPOLegendItem CreateRectangleWithCaption(string aCaption, string aText, Color aBackColor, Size aSize)
        {
            AlfaPOLegendItem item = CreateRectangleWithCaption(aCaption, aText);
            item.BackgroundColor = aBackColor;
            item.RectangleSize = aSize;
            return item;
        }
    }
}
