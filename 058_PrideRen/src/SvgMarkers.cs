using System.Drawing;
using System.Globalization;
using QuanoLix;
using PrideRen.Html;

namespace PrideRen
{
    /// <summary>
    /// SVG marker definitions for the arrow ends of lines drawn as SVG "line" elements (legends,
    /// chart axes). The markers draw the same shapes as SvgLineCaps, in units of the line's
    /// stroke width, oriented along the line.
    /// </summary>
    public static class SvgMarkers
    {
        /// <summary>
        /// Adds to aDefs a marker with id anId for the arrow style aStyle in aColor: a start
        /// marker (bStart) points back to the line's start, an end marker forward to its end. The
        /// marker's base sits at the line end, so the line must be cut short by the returned
        /// length, in units of the stroke width, for the tip to reach the true end point. No
        /// marker is added for a style without a shape; it returns 0.
        /// </summary>
        public static double AddMarkerDefinition(HtmlGenericControl aDefs, AlfaLinkArrowStyle aStyle, bool bStart, string anId, Color aColor)
        {
            AlfaSvgLinkArrowStyle svgStyle = SvgLineCaps.GetSvgArrowStylrFromBitmapArrowStyle(aStyle);
            ILineCap cap = bStart ? SvgLineCaps.GetStartLineCap(svgStyle) : SvgLineCaps.GetEndLineCap(svgStyle);
            // Identity transform: the shape is drawn in stroke-width units around the origin.
            AlfaSvgElement shape = cap.BuildCap(new SvgPathTransformData(), aColor);
            if (shape == null || aDefs == null)
                return 0;

            HtmlGenericControl marker = aDefs.CreateControl("marker");
            marker.Attributes["id"] = anId;
            marker.Attributes["markerUnits"] = "strokeWidth";
            marker.Attributes["orient"] = "auto";
            marker.Attributes["refX"] = "0";
            marker.Attributes["refY"] = "0";
            // The shapes reach to both sides of the origin, so the marker box is not clipped.
            marker.Attributes["overflow"] = "visible";
            marker.Attributes["markerWidth"] = "1";
            marker.Attributes["markerHeight"] = "1";
            HtmlGenericControl element = marker.CreateControl(shape.Name);
            foreach (string key in shape.Attributes.AllKeys)
            {
                element.Attributes[key] = shape.Attributes[key];
            }
            return cap.GetLength(1);
        }
    }
}
