/*
 * Draws an equilateral triangle with its apex at y+r and its base at y-r/2 as an SVG path, and
 * finds where a line from its center meets the outline. Every vertex lies at distance r from the
 * center, the base corners at (±r·√3/2, -r/2). Intersection shifts the other end so the center is
 * the origin, chooses the base or one of the two slanted sides, then shifts back.
 */
using System;
using System.Text;
using QuanoLix;
using PrideRen.Html;

namespace PrideRen.PortfolioElements
{
    internal class PortfolioItemFlippedTriangle : PortfolioItemShape
    {
        static double sq3 = Math.Sqrt(3.0);
        double r2; // half of r

        public PortfolioItemFlippedTriangle(AlfaDPoint aCenter, double aCircumference)
            : base(aCenter, aCircumference)
        {
            r2 = r / 2.0;
        }

        public override HtmlGenericControl GenerateSvgElement(HtmlGenericControl aParent)
        {
            return aParent.CreateControl("path");
        }

        public override string GetElementTypeName()
        {
            return "flipped_triangle";
        }

        public override void GenerateSpecificSvgAttributes(HtmlGenericControl anElement)
        {
            double halfA = r2 * sq3;

            var topPoint = new AlfaDPoint(x, y + r);
            var leftPoint = new AlfaDPoint(x - halfA, y - r2);
            var rightPoint = new AlfaDPoint(x + halfA, y - r2);

            var pathBuilder = new StringBuilder();
            pathBuilder.Append("M ").Append(topPoint.ToXmlString()).Append(" L ").
                Append(leftPoint.ToXmlString()).Append(" L ").Append(rightPoint.ToXmlString()).
                Append(" Z");

            anElement.Attributes["d"] = pathBuilder.ToString();

            // centertopoint is the center-to-apex distance r and base the side length r·√3; no x
            // or y attribute is written.
            anElement.Attributes["centertopoint"] = r.ToString(System.Globalization.CultureInfo.InvariantCulture);
            anElement.Attributes["base"] = (r * sq3).ToString(System.Globalization.CultureInfo.InvariantCulture);

            anElement.AddClass("alfashape_path");
        }

        AlfaDPoint GetIntersectionPointCenteredAtShape(AlfaDPoint otherEndOffsetted)
        {
            double dX = otherEndOffsetted.X;
            double dY = otherEndOffsetted.Y;

            // On a vertical line the point is returned as is when inside, else clamped to the apex
            // (r) or the base (-r2).
            if (Math.Abs(dX) <= double.Epsilon)
            {
                if (dY < 0)
                {
                    return dY > -r2 ? new AlfaDPoint(0, dY) : new AlfaDPoint(0, -r2);
                }
                else
                {
                    return dY < r ? new AlfaDPoint(0, dY) : new AlfaDPoint(0, r);
                }
            }

            var ratio = dY / dX;

            if (dX > 0)
            {
                // The right base corner lies on slope -1/√3, so above it the ray meets the side y
                // = r - √3·x, giving x = r/(s + √3); e.g. r=10, offset (1,1) gives (3.66, 3.66).
                if (dY > -dX / sq3)
                {
                    double qX = r / (ratio + sq3);
                    double qY = qX * ratio;
                    return new AlfaDPoint(qX, qY);
                }
                else
                {
                    // Below that corner the ray meets the base y = -r2, so x = -r2/s; s is
                    // negative and non-zero here.
                    return new AlfaDPoint(-r2 / ratio, -r2);
                }
            }

            // dX < 0
            if (dY > dX / sq3)
            {
                double qX = r / (ratio - sq3); // note: dX is negative
                double qY = qX * ratio; // note: dX is negative
                return new AlfaDPoint(qX, qY);
            }
            else
            {
                return new AlfaDPoint(-r2 / ratio, -r2);
            }
        }

        public override AlfaDPoint GetCenterLineIntersectionPoint(AlfaDPoint otherEndOfLine)
        {
            AlfaDPoint otherEndOffsetted = otherEndOfLine.OffsetBy(-x, -y);
            return GetIntersectionPointCenteredAtShape(otherEndOffsetted).OffsetBy(x, y);
        }

        public override AlfaDSize BoundingRectangleSize
        {
            get { return new AlfaDSize(r + r, r + r); }
        }
    }
}
