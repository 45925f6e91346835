/*
 * Draws an axis-aligned rectangle as a closed SVG path and finds where a line from its center
 * meets its border. It keeps half width l, half height h and their ratio h/l, the slope of the
 * corner diagonal. The intersection shifts the other end so the center is the origin, compares its
 * slope with that diagonal in each quadrant to choose a vertical or horizontal side, and shifts
 * back.
 */
using System;
using System.Text;
using QuanoLix;
using PrideRen.Html;

namespace PrideRen.PortfolioElements
{
    internal class PortfolioItemRectangle : PortfolioItemShape
    {
        protected double l; // half width of shape
        protected double h; // half height of shape
        /// <summary>
        /// Slope of the line from the center to a corner; decides side versus top/bottom hits.
        /// </summary>
        protected double ratio;

        public PortfolioItemRectangle(AlfaDPoint aCenter, double aCircumference)
            : base(aCenter, aCircumference)
        {
            // A square whose corners lie on the circle of radius r: r=10 gives l=h≈7.07.
            l = h = aCircumference / Math.Sqrt(2);
            ratio = 1.0;
        }

        /// <summary>
        /// r becomes the half diagonal, so the corners again lie at distance r from the center.
        /// </summary>
        public PortfolioItemRectangle(AlfaDPoint aCenter, AlfaDSize aSize)
            : base(aCenter, Math.Sqrt((aSize.Width * aSize.Width) / 4.0 + (aSize.Height * aSize.Height) / 4.0))
        {
            l = aSize.Width / 2.0; h = aSize.Height / 2.0;
            ratio = h / l;
        }

        public override HtmlGenericControl GenerateSvgElement(HtmlGenericControl aParent)
        {
            return aParent.CreateControl("path");
        }

        public override string GetElementTypeName()
        {
            return "rectangle";
        }

        public override void GenerateSpecificSvgAttributes(HtmlGenericControl anElement)
        {
            var topLeftPoint = new AlfaDPoint(x - l, y - h);
            var topRightPoint = new AlfaDPoint(x + l, y - h);
            var bottomLeftPoint = new AlfaDPoint(x - l, y + h);
            var bottomRightPoint = new AlfaDPoint(x + l, y + h);

            var pathBuilder = new StringBuilder();
            pathBuilder.Append("M ").Append(topLeftPoint.ToXmlString()).Append(" L ").
                Append(topRightPoint.ToXmlString()).Append(" L ").Append(bottomRightPoint.ToXmlString()).
                Append(" L ").Append(bottomLeftPoint.ToXmlString()).Append(" Z");

            anElement.Attributes["d"] = pathBuilder.ToString();

            // Here x and y are the center, not the top-left corner.
            anElement.Attributes["x"] = x.ToString(System.Globalization.CultureInfo.InvariantCulture);
            anElement.Attributes["y"] = y.ToString(System.Globalization.CultureInfo.InvariantCulture);
            anElement.Attributes["halfheight"] = h.ToString(System.Globalization.CultureInfo.InvariantCulture);
            anElement.Attributes["halfwidth"] = l.ToString(System.Globalization.CultureInfo.InvariantCulture);

            anElement.AddClass("alfashape_path");
        }

        AlfaDPoint GetCenterLineIntersectionPointForCentered(AlfaDPoint otherEndOfLineWithOffset)
        {
            double dX = otherEndOfLineWithOffset.X;
            double dY = otherEndOfLineWithOffset.Y;

            if (Math.Abs(dX) <= double.Epsilon)
            {
                // These locals hide the center fields x and y within this block. On vertical or
                // horizontal lines the point is clamped to the border only when it lies outside;
                // every other branch returns the border point.
                double x = 0; // impossible chance
                double y = Math.Sign(dY) * Math.Min(h, Math.Abs(dY));
                return new AlfaDPoint(x, y);
            }

            if (Math.Abs(dY) <= double.Epsilon)
                return new AlfaDPoint(Math.Sign(dX) * Math.Min(l, Math.Abs(dX)), 0);

            double slope = dY / dX;

            // With s the slope, a ray hits a left or right side when |s| is at most ratio and the
            // top or bottom otherwise. Example: l=20, h=10, ratio 0.5: offset (4,1) has s=0.25 and
            // gives (20, 5); offset (1,4) has s=4 and gives (2.5, 10).
            if (dY > 0)
            {
                if (dX > 0)
                {
                    if (dY <= dX * ratio)
                    {
                        return new AlfaDPoint(l, slope * l);
                    }
                    else
                    {
                        return new AlfaDPoint(h / slope, h);
                    }
                }
                else
                {
                    if (dY <= -dX * ratio)
                    {
                        return new AlfaDPoint(-l, -slope * l);
                    }
                    else
                    {
                        return new AlfaDPoint(h / slope, h);
                    }
                }
            }
            else
            {
                if (dX > 0)
                {
                    if (dY >= -dX * ratio)
                    {
                        return new AlfaDPoint(l, slope * l);
                    }
                    else
                    {
                        return new AlfaDPoint(-h / slope, -h);
                    }
                }
                else
                {
                    // Both offsets negative: dividing by dX flips the test, so this means s ≥
                    // ratio and the ray hits y = -h.
                    if (dY <= dX * ratio)
                    {
                        return new AlfaDPoint(-h / slope, -h);
                    }
                    else
                    {
                        return new AlfaDPoint(-l, -l * slope);
                    }
                }
            }
        }

        public override AlfaDPoint GetCenterLineIntersectionPoint(AlfaDPoint otherEndOfLine)
        {
            AlfaDPoint otherEndOfLineWithOffset = otherEndOfLine.OffsetBy(-x, -y);
            return GetCenterLineIntersectionPointForCentered(otherEndOfLineWithOffset).OffsetBy(x, y);
        }

        public override AlfaDSize BoundingRectangleSize
        {
            get { return new AlfaDSize(l + l, h + h); }
        }
    }
}
