/*
 * Line end cap that reports its length for a line width and builds its SVG element from path
 * transform data and a color.
 */
using QuanoLix;

namespace PrideRen
{
    public interface ILineCap
    {
        double GetLength(double lineWidth);
        AlfaSvgElement BuildCap(SvgPathTransformData t, System.Drawing.Color color);
    }
}
