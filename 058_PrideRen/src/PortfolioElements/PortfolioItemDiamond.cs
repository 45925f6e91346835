/*
 * Draws a rhomb portfolio marker as an SVG path and finds where a line from its center crosses its
 * outline. The vertical half-axis is r and the horizontal half-axis h is r times the axis ratio,
 * which is 0.8 unless given. Intersection works in coordinates shifted so the center is the
 * origin, picks one of four edges by the signs of the offsets, then shifts the result back.
 */
using System;
using System.Text;

using QuanoLix;

using PrideRen.Html;

namespace PrideRen.PortfolioElements
{
    internal class PortfolioItemDiamond : PortfolioItemShape
    {
        const double defaultAxesRatio = 0.8; // relation small/big axis

        double eps;
        double h; // half width of rhomb

        public PortfolioItemDiamond(AlfaDPoint aCenter, double aCircumference)
            : this(aCenter, aCircumference, defaultAxesRatio)
        {
        }

        public PortfolioItemDiamond(AlfaDPoint aCenter, double aCircumference, double anAxesRatio)
            : base(aCenter, aCircumference)
        {
            // eps equals r/h; the edge formulas below add it to or subtract it from the slope.
            // With r=10 and ratio 0.8, h=8 and eps=1.25.
            eps = 1.0 / anAxesRatio;
            h = r * anAxesRatio;
        }

        public override HtmlGenericControl GenerateSvgElement(HtmlGenericControl aParent)
        {
            return aParent.CreateControl("path");
        }

        public override string GetElementTypeName()
        {
            return "rhomb";
        }

        public override void GenerateSpecificSvgAttributes(HtmlGenericControl anElement)
        {
            var pathBuilder = new StringBuilder().Append("M ");
            var point = new AlfaDPoint(x + h, y);
            pathBuilder.Append(point.ToXmlString());

            point.X = x;
            point.Y = y - r;
            pathBuilder.Append(" L ").Append(point.ToXmlString());

            point.X = x - h;
            point.Y = y;
            pathBuilder.Append(" L ").Append(point.ToXmlString());

            point.X = x;
            point.Y = y + r;
            pathBuilder.Append(" L ").Append(point.ToXmlString()).Append(" Z");

            anElement.Attributes["d"] = pathBuilder.ToString();

            // Besides the path, the center and half sizes are written as plain numbers, formatted
            // with the invariant culture so the decimal separator does not follow the machine's
            // locale.
            anElement.Attributes["x"] = x.ToString(System.Globalization.CultureInfo.InvariantCulture);
            anElement.Attributes["y"] = y.ToString(System.Globalization.CultureInfo.InvariantCulture);
            anElement.Attributes["halfheight"] = r.ToString(System.Globalization.CultureInfo.InvariantCulture);
            anElement.Attributes["halfwidth"] = h.ToString(System.Globalization.CultureInfo.InvariantCulture);

            anElement.AddClass("alfashape_path");
        }

        AlfaDPoint GetIntersectionPointCenteredAtShape(AlfaDPoint otherEndOffsetted)
        {
            double dX = otherEndOffsetted.X;
            double dY = otherEndOffsetted.Y;

            // On a vertical line the point itself is returned if it lies within the shape,
            // otherwise the top or bottom vertex; every other branch returns the edge point.
            if (Math.Abs(dX) < double.Epsilon)
            {
                return new AlfaDPoint(0, Math.Sign(dY) * Math.Min(r, Math.Abs(dY)));
            }

            if (dX > 0)
            {
                if (dY >= 0)
                {
                    // Edge x/h + y/r = 1 met by y = s·x gives x = r/(s + eps). Example: r=10,
                    // eps=1.25, offset (1,1) gives (4.44, 4.44), and 4.44/8 + 4.44/10 = 1.
                    double qX = r / (dY / dX + eps);
                    double qY = qX * dY / dX;
                    return new AlfaDPoint(qX, qY);
                }

                double pX = r / (eps - dY / dX);
                double pY = pX * dY / dX;
                return new AlfaDPoint(pX, pY);
            }
            else
            {
                if (dY > 0)
                {
                    double qX = r / (dY / dX - eps); // note: dX is negative
                    double qY = qX * dY / dX; // note: dX is negative
                    return new AlfaDPoint(qX, qY);
                }

                // For dX<0 and dY≤0 the edge is -x/h - y/r = 1, so x = -r/(s + eps); dY=0 lands
                // here and yields (-h, 0).
                double pX = -r / (dY / dX + eps); // note: dX is negative
                double pY = pX * dY / dX; // note: dX is negative
                return new AlfaDPoint(pX, pY);
            }
        }

        public override AlfaDPoint GetCenterLineIntersectionPoint(AlfaDPoint otherEndOfLine)
        {
            AlfaDPoint otherEndOffsetted = otherEndOfLine.OffsetBy(-x, -y);
            return GetIntersectionPointCenteredAtShape(otherEndOffsetted).OffsetBy(x, y);
        }

        public override AlfaDSize BoundingRectangleSize
        {
            // A 2r by 2r square whatever the axis ratio.
            get { return new AlfaDSize(r + r, r + r); }
        }
    }
}
