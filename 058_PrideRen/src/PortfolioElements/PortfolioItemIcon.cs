/*
 * Places a picture as an SVG image element sized by the icon info, reusing the rectangle's half
 * sizes and its center-line intersection. The base receives the half diagonal as r.
 */
using System.Globalization;

using QuanoLix;
using AlfaCore;

using PrideRen.Html;

namespace PrideRen.PortfolioElements
{
    internal class PortfolioItemIcon : PortfolioItemRectangle
    {
        readonly string hRef;

        public PortfolioItemIcon(AlfaDPoint aCenter, DSIconInfo anIconInfo)
            : base(aCenter, new AlfaDSize(anIconInfo.width, anIconInfo.height))
        {
            hRef = anIconInfo.picPath;
        }

        public override HtmlGenericControl GenerateSvgElement(HtmlGenericControl aParent)
        {
            return aParent.CreateControl("image");
        }

        public override string GetElementTypeName()
        {
            return "icon";
        }

        public override void GenerateSpecificSvgAttributes(HtmlGenericControl anElement)
        {
            anElement.Attributes["xlink:href"] = hRef;

            // SVG images are positioned by their top-left corner, so x and y here are the center
            // minus the half sizes, unlike the rectangle path, which writes the center.
            string sx = (x - l).ToString(CultureInfo.InvariantCulture);
            string sy = (y - h).ToString(CultureInfo.InvariantCulture);

            anElement.Attributes["x"] = sx;
            anElement.Attributes["y"] = sy;

            // Full height and width are twice the halves; e.g. a 32 by 24 icon gives l=16, h=12
            // and r=20.
            anElement.Attributes["height"] = (h * 2.0).ToString(CultureInfo.InvariantCulture);
            anElement.Attributes["width"] = (l * 2.0).ToString(CultureInfo.InvariantCulture);

            anElement.Attributes["halfwidth"] = l.ToString(CultureInfo.InvariantCulture);
            anElement.Attributes["halfheight"] = h.ToString(CultureInfo.InvariantCulture);

            anElement.AddClass("alfashape_icon");
        }

        public override AlfaDSize BoundingRectangleSize
        {
            get { return new AlfaDSize(l + l, h + h); }
        }
    }
}
