using System.Drawing;
using System.Globalization;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// The SVG line caps of the connector arrow styles. A cap is drawn in local units of the line
    /// width with its base at the shortened line end (local origin) and its tip at (length, 0) for
    /// an end cap, or (-length, 0) for a start cap, so the tip reaches the line's true endpoint.
    /// </summary>
    public static class SvgLineCaps
    {
        private static readonly ILineCap none = new NoCap();

        /// <summary>
        /// The cap for the start of a line (pointing backwards, to the line's start point).
        /// </summary>
        public static ILineCap GetStartLineCap(AlfaSvgLinkArrowStyle aStyle)
        {
            return GetCap(aStyle, -1);
        }

        /// <summary>
        /// The cap for the end of a line (pointing forwards, to the line's end point).
        /// </summary>
        public static ILineCap GetEndLineCap(AlfaSvgLinkArrowStyle aStyle)
        {
            return GetCap(aStyle, 1);
        }

        private static ILineCap GetCap(AlfaSvgLinkArrowStyle aStyle, int aDirection)
        {
            switch (aStyle)
            {
                case AlfaSvgLinkArrowStyle.Angle:
                    return new PolygonCap(0, aDirection, false, new double[] { -5, -2.5, 0, 0, -5, 2.5 });
                case AlfaSvgLinkArrowStyle.Triangle:
                    return new PolygonCap(5, aDirection, true, new double[] { 0, -2.5, 5, 0, 0, 2.5 });
                case AlfaSvgLinkArrowStyle.Square:
                    return new PolygonCap(4, aDirection, true, new double[] { 0, -2, 4, -2, 4, 2, 0, 2 });
                case AlfaSvgLinkArrowStyle.Rhomb:
                    return new PolygonCap(6, aDirection, true, new double[] { 0, 0, 3, -2, 6, 0, 3, 2 });
                case AlfaSvgLinkArrowStyle.Circle:
                    return new CircleCap(4, aDirection);
                default:
                    return none;
            }
        }

        /// <summary>
        /// The SVG arrow style closest to an arrow style of the bitmap diagram: the filled and
        /// arrowed triangle variants and the one-to-n mark become a triangle, the left and right
        /// half angles an angle, the coloured rhomb a rhomb.
        /// </summary>
        public static AlfaSvgLinkArrowStyle GetSvgArrowStylrFromBitmapArrowStyle(AlfaLinkArrowStyle aStyle)
        {
            switch (aStyle)
            {
                case AlfaLinkArrowStyle.Angle:
                case AlfaLinkArrowStyle.LeftAngle:
                case AlfaLinkArrowStyle.RightAngle:
                    return AlfaSvgLinkArrowStyle.Angle;
                case AlfaLinkArrowStyle.Triangle:
                case AlfaLinkArrowStyle.ColoredTriangle:
                case AlfaLinkArrowStyle.ArrowedTriangle:
                case AlfaLinkArrowStyle.ColoredArrowedTriangle:
                case AlfaLinkArrowStyle.RelationOneToN:
                    return AlfaSvgLinkArrowStyle.Triangle;
                case AlfaLinkArrowStyle.Circle:
                    return AlfaSvgLinkArrowStyle.Circle;
                case AlfaLinkArrowStyle.Square:
                    return AlfaSvgLinkArrowStyle.Square;
                case AlfaLinkArrowStyle.Rhomb:
                case AlfaLinkArrowStyle.ColoredRhomb:
                    return AlfaSvgLinkArrowStyle.Rhomb;
                default:
                    return AlfaSvgLinkArrowStyle.None;
            }
        }

        private class NoCap : ILineCap
        {
            public double GetLength(double lineWidth)
            {
                return 0;
            }

            public AlfaSvgElement BuildCap(SvgPathTransformData t, Color color)
            {
                return null;
            }
        }

        /// <summary>
        /// A cap drawn as a polygon (filled) or an open polyline; points are (u, v) pairs of the
        /// end-cap shape, mirrored along u for a start cap.
        /// </summary>
        private class PolygonCap : ILineCap
        {
            private readonly double length;
            private readonly int direction;
            private readonly bool filled;
            private readonly double[] points;

            public PolygonCap(double aLength, int aDirection, bool aFilled, double[] aPoints)
            {
                length = aLength;
                direction = aDirection;
                filled = aFilled;
                points = aPoints;
            }

            public double GetLength(double lineWidth)
            {
                return length * lineWidth;
            }

            public AlfaSvgElement BuildCap(SvgPathTransformData t, Color color)
            {
                AlfaSvgElement e = new AlfaSvgElement(filled ? "polygon" : "polyline");
                string[] list = new string[points.Length / 2];
                for (int i = 0; i < list.Length; i++)
                {
                    list[i] = t.TransformPoint(direction * points[2 * i], points[2 * i + 1]);
                }
                e.AddAttribute("points", string.Join(" ", list));
                string html = AlfaColorTranslator.ToHtml(color);
                if (filled)
                {
                    e.AddAttribute("fill", html);
                }
                else
                {
                    e.AddAttribute("fill", "none");
                    e.AddAttribute("stroke", html);
                    e.AddAttribute("stroke-width", t.scaleX.ToString(CultureInfo.InvariantCulture));
                }
                return e;
            }
        }

        /// <summary>
        /// A filled circle whose diameter is the cap length.
        /// </summary>
        private class CircleCap : ILineCap
        {
            private readonly double diameter;
            private readonly int direction;

            public CircleCap(double aDiameter, int aDirection)
            {
                diameter = aDiameter;
                direction = aDirection;
            }

            public double GetLength(double lineWidth)
            {
                return diameter * lineWidth;
            }

            public AlfaSvgElement BuildCap(SvgPathTransformData t, Color color)
            {
                AlfaSvgElement e = new AlfaSvgElement("circle");
                double r = diameter / 2;
                e.AddAttribute("cx", t.TransformX(direction * r, 0).ToString(CultureInfo.InvariantCulture));
                e.AddAttribute("cy", t.TransformY(direction * r, 0).ToString(CultureInfo.InvariantCulture));
                e.AddAttribute("r", (r * t.scaleX).ToString(CultureInfo.InvariantCulture));
                e.AddAttribute("fill", AlfaColorTranslator.ToHtml(color));
                return e;
            }
        }
    }
}
