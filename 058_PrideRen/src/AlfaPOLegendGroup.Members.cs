using System;
using System.Drawing;

using QuanoLix;

using AlfaCore;

namespace PrideRen
{
    public partial class AlfaPOLegendGroup
    {
        /// <summary>A rectangle in aBackColor with the caption, followed by the text; the border as the group's.</summary>
        public AlfaPOLegendItem CreateRectangleWithCaption(string aCaption, string aText, Color aBackColor)
        {
            return CreateRectangleWithCaption(aCaption, aText, aBackColor, Color.Empty);
        }

        /// <summary>
        /// A rectangle with the caption, in aBackColor with an aBorderColor border, followed by
        /// the text; sized to its caption.
        /// </summary>
        public AlfaPOLegendItem CreateRectangleWithCaption(string aCaption, string aText, Color aBackColor, Color aBorderColor)
        {
            AlfaPOLegendItem item = CreateRectangleWithCaption(aCaption, aText);
            item.BackgroundColor = aBackColor;
            item.BorderColor = aBorderColor;
            return item;
        }

        /// <summary>
        /// As the four-argument form, with the rectangle's size set to aSize.
        /// </summary>
        public AlfaPOLegendItem CreateRectangleWithCaption(string aCaption, string aText, Color aBackColor, Color aBorderColor, Size aSize)
        {
            AlfaPOLegendItem item = CreateRectangleWithCaption(aCaption, aText, aBackColor, aBorderColor);
            item.RectangleSize = aSize;
            return item;
        }
    }
}
