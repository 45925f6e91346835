using System;
using QuanoLix;
using PrideRen.Html;

namespace PrideRen.PortfolioElements
{
    /// <summary>
    /// Represents a circle that can be drawn in a PortfolioItem.
    /// </summary>
    internal class PortfolioItemCircle : PortfolioItemShape
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PortfolioItemCircle"/> class.
        /// </summary>
        /// <param name="aCenter">The center of the circle.</param>
        /// <param name="aCircumference">The circumference.</param>
        internal PortfolioItemCircle(AlfaDPoint aCenter, double aCircumference)
            : base(aCenter, aCircumference)
        {
        }

        /// <summary>
        /// Generates a svg element for a shape.
        /// </summary>
        /// <param name="aParent">The parent.</param>
        /// <returns>
        /// The generated svg element.
        /// </returns>
        public override HtmlGenericControl GenerateSvgElement(HtmlGenericControl aParent)
        {
            // A circle is drawn as an ellipse whose two radii are equal.
            return aParent.CreateControl("ellipse");
        }

        /// <summary>
        /// Gets the type of the element.
        /// </summary>
        /// <returns>The type of the svg element.</returns>
        public override string GetElementTypeName()
        {
            return "ellipse";
        }

        /// <summary>
        /// Generates the shapes specific svg attributes.
        /// </summary>
        /// <param name="anElement">The generated svg element where the attributes will be assigned.</param>
        public override void GenerateSpecificSvgAttributes(HtmlGenericControl anElement)
        {
            // Invariant culture keeps '.' as the decimal separator, which SVG requires whatever
            // the server locale.
            var rStr = r.ToString(System.Globalization.CultureInfo.InvariantCulture);
            anElement.Attributes["cx"] = x.ToString(System.Globalization.CultureInfo.InvariantCulture);
            anElement.Attributes["cy"] = y.ToString(System.Globalization.CultureInfo.InvariantCulture);

            anElement.Attributes["rx"] = rStr;
            anElement.Attributes["ry"] = rStr;

            // The halfwidth and halfheight attributes equal the radius, which is half the bounding
            // size.
            anElement.Attributes["halfwidth"] = rStr;
            anElement.Attributes["halfheight"] = rStr;
            anElement.AddClass("alfashape_circle");
        }

        /// <summary>
        /// Gets the center connection point intersecting the line forwarded to this method. The point is typically used to start drawing a connection line.
        /// </summary>
        /// <param name="otherEndOfLine">
        /// Represents the line connection end point that is the other end of a line connection.
        /// </param>
        /// <returns>
        /// The center connection point.
        /// </returns>
        public override AlfaDPoint GetCenterLineIntersectionPoint(AlfaDPoint otherEndOfLine)
        {
            AlfaDPoint intersection;

            double dist = Math.Sqrt(Math.Pow(otherEndOfLine.X - x, 2) + Math.Pow(otherEndOfLine.Y - y, 2));
            // A zero distance or radius leaves no direction, so the center is returned instead of
            // dividing by zero.
            if (dist <= double.Epsilon || r <= double.Epsilon)
            {
                // Avoid division by zero by returning the center point itself if there is no direction.
                return new AlfaDPoint(x, y);
            }

            // The center is moved toward the other point by a fraction of the distance equal to
            // the radius; with center (0,0), r 5 and other end (6,8), the distance is 10 and the
            // result is (3,4).
            var per = r / dist;
            var newX = x + (otherEndOfLine.X - x) * per;
            var newY = y + (otherEndOfLine.Y - y) * per;
            intersection = new AlfaDPoint(newX, newY);

            return intersection;
        }

        /// <summary>
        /// Gets the bounding rectangle size.
        /// </summary>
        public override AlfaDSize BoundingRectangleSize
        {
            get
            {
                // The bounding box is a square with sides equal to the diameter, for example 10 by
                // 10 for r 5.
                double size = r + r;
                return new AlfaDSize(size, size);
            }
        }
    }
}
