/*
 * Base for portfolio markers: holds the center and one size value r, and drives SVG output in a
 * fixed order. GenerateSvgMarkup has the subclass create the element, stamps the type name and the
 * centerx/centery attributes, then lets the subclass add its own, so a subclass attribute with the
 * same key would overwrite a common one.
 */
using System.Globalization;

using QuanoLix;
using PrideRen.Html;


namespace PrideRen.PortfolioElements
{
    public abstract class PortfolioItemShape
    {
        public string ExternalId { get; set; }

        protected double x; 
        protected double y; 
        protected double r; // circum radius; it is an "owner" of the shape base size

        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double R { get { return r; } }
        public AlfaDPoint CenterPoint { get { return new AlfaDPoint(x, y); } }

        /// <summary>
        /// The value passed as aCircumference is stored unchanged as r; each shown subclass places
        /// its outline from it.
        /// </summary>
        internal PortfolioItemShape(AlfaDPoint aCenter, double aCircumference)
        {
            x = aCenter.X; y = aCenter.Y;
            r = aCircumference;
        }
        
        public HtmlGenericControl GenerateSvgMarkup(HtmlGenericControl aParent)
        {
            var result = GenerateSvgElement(aParent);
            result.Attributes["shape_type"] = GetElementTypeName();
            GenerateCommonSvgAttributes(result);
            GenerateSpecificSvgAttributes(result);
            return result;
        }

        public abstract HtmlGenericControl GenerateSvgElement(HtmlGenericControl aParent);
        public abstract string GetElementTypeName();

        public void GenerateCommonSvgAttributes(HtmlGenericControl anElement)
        {
            anElement.Attributes["centerx"] = x.ToString(CultureInfo.InvariantCulture);
            anElement.Attributes["centery"] = y.ToString(CultureInfo.InvariantCulture);
        }

        public abstract void GenerateSpecificSvgAttributes(HtmlGenericControl anElement);

        /// <summary>
        /// Subclasses return a point on the line from the center toward the given point, on or
        /// within the outline, in the same coordinates.
        /// </summary>
        public abstract AlfaDPoint GetCenterLineIntersectionPoint(AlfaDPoint otherEndOfLine);

        public abstract AlfaDSize BoundingRectangleSize { get; }
    }
}
