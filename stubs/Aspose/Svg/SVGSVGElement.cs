// Stand-in for Aspose.Svg.SVGSVGElement (paid licence, not to use): the outermost svg element's size.
using Aspose.Svg.DataTypes;

namespace Aspose.Svg
{
    public class SVGSVGElement
    {
        private readonly global::Svg.SvgDocument doc;

        internal SVGSVGElement(global::Svg.SvgDocument doc)
        {
            this.doc = doc;
        }

        public SVGAnimatedLength Width => new SVGAnimatedLength(Length(doc.Width, doc.ViewBox.Width));

        public SVGAnimatedLength Height => new SVGAnimatedLength(Length(doc.Height, doc.ViewBox.Height));

        /// <summary>An absolute length in pixels; a percentage falls back to the view box; none at all gives null.</summary>
        private static SVGLength Length(global::Svg.SvgUnit unit, float viewBoxLength)
        {
            if (unit.IsNone || unit.IsEmpty || unit.Type == global::Svg.SvgUnitType.Percentage)
            {
                return viewBoxLength > 0 ? new SVGLength(viewBoxLength) : null;
            }
            return new SVGLength(unit.ToDeviceValue(null, global::Svg.UnitRenderingType.Other, null));
        }
    }
}
