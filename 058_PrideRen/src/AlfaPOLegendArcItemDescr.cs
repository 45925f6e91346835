using System.Drawing;
using System.Drawing.Drawing2D;

using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Describes the line sample of an ArcImage legend item: width, colour, dash style and the
    /// arrows at both ends.
    /// </summary>
    public class AlfaPOLegendArcItemDescr
    {
        public AlfaPOLegendArcItemDescr()
        {
        }

        /// <summary>
        /// Takes the look of a connector line. The SVG arrow styles have the same numbers as the
        /// link arrow styles.
        /// </summary>
        public AlfaPOLegendArcItemDescr(AlfaSvgConnectorLineDef aLine)
        {
            Width = (float)aLine.LineWidth;
            Color = aLine.LineColor;
            DashStyle = aLine.LineStyle;
            StartCap = new AlfaLinkArrow((AlfaLinkArrowStyle)(int)aLine.StartLineArrowStyle, AlfaLinkArrowSize.Middle);
            EndCap = new AlfaLinkArrow((AlfaLinkArrowStyle)(int)aLine.EndLineArrowStyle, AlfaLinkArrowSize.Middle);
        }

        /// <summary>Takes the look of a diagram link: its pen (width, colour, dash style) and its arrows.</summary>
        public AlfaPOLegendArcItemDescr(AlfaDiagramLink aLink)
        {
            Width = aLink.PenAttr.Width;
            Color = aLink.PenAttr.Color;
            DashStyle = aLink.PenAttr.Style;
            StartCap = aLink.StartArrow;
            EndCap = aLink.EndArrow;
        }

        public float Width { get; set; } = 1;

        public Color Color { get; set; } = Color.Black;

        public DashStyle DashStyle { get; set; } = DashStyle.Solid;

        public AlfaLinkArrow StartCap { get; set; } = new AlfaLinkArrow();

        public AlfaLinkArrow EndCap { get; set; } = new AlfaLinkArrow();
    }
}
