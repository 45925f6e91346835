using System.Globalization;

namespace PrideRen
{
    /// <summary>
    /// Places a shape drawn in local coordinates onto the drawing: the local x-axis runs along the
    /// line direction (cosAngle, sinAngle), local units are scaled by scaleX/scaleY (for line caps:
    /// the line width) and the local origin lands at (offsetX, offsetY).
    /// </summary>
    public class SvgPathTransformData
    {
        public double cosAngle = 1;
        public double sinAngle;
        public double scaleX = 1;
        public double scaleY = 1;
        public double offsetX;
        public double offsetY;

        /// <summary>
        /// The drawing x of the local point (u, v): scale, rotate, then move.
        /// </summary>
        public double TransformX(double u, double v)
        {
            return offsetX + u * scaleX * cosAngle - v * scaleY * sinAngle;
        }

        /// <summary>
        /// The drawing y of the local point (u, v).
        /// </summary>
        public double TransformY(double u, double v)
        {
            return offsetY + u * scaleX * sinAngle + v * scaleY * cosAngle;
        }

        /// <summary>
        /// The local point (u, v) transformed, as "x,y" for an SVG points list (invariant culture).
        /// </summary>
        public string TransformPoint(double u, double v)
        {
            return TransformX(u, v).ToString(CultureInfo.InvariantCulture) + "," + TransformY(u, v).ToString(CultureInfo.InvariantCulture);
        }
    }
}
