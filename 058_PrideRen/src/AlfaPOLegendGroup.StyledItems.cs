using System;
using System.Drawing;

using QuanoLix;

using AlfaCore;

namespace PrideRen
{
    public partial class AlfaPOLegendGroup
    {
        /// <summary>A rectangle with the caption, followed by the text, with or without its border.</summary>
        public AlfaPOLegendItem CreateRectangleWithCaption(string aCaption, string aText, bool bDrawBorder)
        {
            AlfaPOLegendItem item = CreateRectangleWithCaption(aCaption, aText);
            item.DrawBorder = bDrawBorder;
            return item;
        }

        /// <summary>As the three-argument border form, with the rectangle's size set to aSize.</summary>
        public AlfaPOLegendItem CreateRectangleWithCaption(string aCaption, string aText, bool bDrawBorder, Size aSize)
        {
            AlfaPOLegendItem item = CreateRectangleWithCaption(aCaption, aText, bDrawBorder);
            item.RectangleSize = aSize;
            return item;
        }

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

        /// <summary>
        /// A sample of the diagram link (width, colour, dash style, arrows), followed by the text,
        /// as CreateArcImage draws a connector line.
        /// </summary>
        public AlfaPOLegendItem CreateArcImage(AlfaDiagramLink aLink, string aText, Color aForeColor, Color aBackColor, Color aBorderColor)
        {
            AlfaPOLegendItem item = CreateArcImage(new AlfaSvgConnectorLineDef(), aText, aForeColor, aBackColor, aBorderColor);
            item.ArcItemDescr = new AlfaPOLegendArcItemDescr(aLink);
            return item;
        }

        /// <summary>
        /// As the three-argument form, with the item's text, background and border colours.
        /// </summary>
        public AlfaPOLegendItem CreateIcon(string anIconName, AlfaIconType anIconType, string aText, Color aForeColor, Color aBackColor, Color aBorderColor)
        {
            AlfaPOLegendItem item = CreateIcon(anIconName, anIconType, aText);
            item.ForeColor = aForeColor;
            item.BackgroundColor = aBackColor;
            item.BorderColor = aBorderColor;
            return item;
        }

        /// <summary>
        /// As the three-argument form, with the item's text colour.
        /// </summary>
        public AlfaPOLegendItem CreateRectangle(string aText, Color aBackColor, Color aBorderColor, Color aForeColor)
        {
            AlfaPOLegendItem item = CreateRectangle(aText, aBackColor, aBorderColor);
            item.ForeColor = aForeColor;
            return item;
        }
    }
}
