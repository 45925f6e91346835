using System.Drawing;

namespace PrideRen
{
    public partial class AlfaPOLegendGroup
    {
        /// <summary>
        /// As the four-argument form, drawn as the given milestone shape instead of a rectangle.
        /// </summary>
        public AlfaPOLegendItem CreateRectangleWithCaption(string aCaption, string aText, Color aBackColor, Color aBorderColor, AlfaMilestoneShape aShape)
        {
            AlfaPOLegendItem item = CreateRectangleWithCaption(aCaption, aText, aBackColor, aBorderColor);
            item.Shape = aShape;
            return item;
        }

        /// <summary>A legend entry drawn as the given milestone shape in the given colour, followed by the text.</summary>
        public AlfaPOLegendItem CreateShape(AlfaMilestoneShape aShape, string aText, Color aColor)
        {
            return CreateRectangleWithCaption("", aText, aColor, aColor, aShape);
        }
    }
}
