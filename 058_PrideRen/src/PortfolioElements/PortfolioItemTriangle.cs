/*
 * Draws an equilateral triangle with its apex at y-r and its base at y+r/2 as an SVG path, the
 * vertical mirror of the flipped triangle, and finds where a line from its center meets the
 * outline. The base corners sit at (±r·√3/2, r/2), so every vertex is r from the center.
 * Intersection shifts to center-relative coordinates, chooses the base or a slanted side by
 * comparing the slope with the corner directions, and shifts back.
 */
using System;
using System.Text;

using QuanoLix;

using PrideRen.Html;

namespace PrideRen.PortfolioElements
{
    internal class PortfolioItemTriangle : PortfolioItemShape
    {
        static double sq3 = Math.Sqrt(3.0);
        double r2; // half of r
        
        public PortfolioItemTriangle(AlfaDPoint aCenter, double aCircumference)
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
            return "triangle";
        }

        public override void GenerateSpecificSvgAttributes(HtmlGenericControl anElement)
        {
            double halfA = r2 * sq3;

            var topPoint = new AlfaDPoint(x, y - r);
            var leftPoint = new AlfaDPoint(x - halfA, y + r2);
            var rightPoint = new AlfaDPoint(x + halfA, y + r2);

            var pathBuilder = new StringBuilder();
            pathBuilder.Append("M ").Append(topPoint.ToXmlString()).Append(" L ").
                Append(leftPoint.ToXmlString()).Append(" L ").Append(rightPoint.ToXmlString()).
                Append(" Z");

            anElement.Attributes["d"] = pathBuilder.ToString();

            // centertopoint is the center-to-apex distance and base the side length r·√3.
            anElement.Attributes["centertopoint"] = r.ToString(System.Globalization.CultureInfo.InvariantCulture);
            anElement.Attributes["base"] = (r * sq3).ToString(System.Globalization.CultureInfo.InvariantCulture);

            anElement.AddClass("alfashape_path");
        }

        AlfaDPoint GetIntersectionPointCenteredAtShape(AlfaDPoint otherEndOffsetted)
        {
            double dX = otherEndOffsetted.X;
            double dY = otherEndOffsetted.Y;

            // On a vertical line the point is kept when inside, else clamped to the apex (-r) or
            // the base (r2).
            if (Math.Abs(dX) <= double.Epsilon)
            {
                if (dY < 0)
                {
                    return dY > -r ? new AlfaDPoint(0, dY) : new AlfaDPoint(0, -r);
                }
                else
                {
                    return dY < r2 ? new AlfaDPoint(0, dY) : new AlfaDPoint(0, r2);
                }
            }

            if (dX < 0)
            {
                // The left base corner lies on slope -1/√3; at or past it the ray heads into the
                // base, and dY is then strictly positive, so the lower-sector helper never divides
                // by zero.
                if (dY >= -dX / sq3)
                {
                    return GetIntersectionPointForLowerSector(otherEndOffsetted);
                }
                else
                {
                    // Left side y = -r - √3·x met by y = s·x gives x = -r/(s + √3).
                    double qX = -r / (sq3 + dY / dX); // note: dX is negative
                    double qY = qX * dY / dX;         // note: dX is negative
                    return new AlfaDPoint(qX, qY);
                }
            }
            else
            {
                if (dY >= dX / sq3)
                {
                    return GetIntersectionPointForLowerSector(otherEndOffsetted);
                }
                else
                {
                    // Right side y = -r + √3·x gives x = r/(√3 - s); e.g. r=10, offset (1,-1)
                    // gives (3.66, -3.66).
                    double qX = r / (sq3 - dY / dX);
                    double qY = qX * dY / dX;
                    return new AlfaDPoint(qX, qY);
                }
            }
        }

        private AlfaDPoint GetIntersectionPointForLowerSector(AlfaDPoint otherEndOffsetted)
        {
            double dX = otherEndOffsetted.X;
            double dY = otherEndOffsetted.Y;
            // The ray y = s·x meets the base y = r2 at x = r2/s; e.g. r=10, offset (1,2) gives
            // (2.5, 5).
            return new AlfaDPoint(r2 * dX / dY, r2);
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
