using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;
using QuanoLix;
using PrideRen.Html;

namespace PrideRen
{
    /// <summary>
    /// Turns a GDI+ dash style into the SVG stroke-dasharray of a line. The patterns are in pixels
    /// (dash, gap, ...) with the same proportions the SVG graphics use for a pen of width 2.
    /// </summary>
    public static class SvgLineStyleManager
    {
        /// <summary>
        /// The dash pattern of the style; null for a solid line. A custom style has no pattern of
        /// its own here and is drawn dashed.
        /// </summary>
        private static double[] GetPattern(DashStyle aStyle)
        {
            switch (aStyle)
            {
                case DashStyle.Dash:
                case DashStyle.Custom:
                    return new double[] { 6, 2 };
                case DashStyle.Dot:
                    return new double[] { 2, 2 };
                case DashStyle.DashDot:
                    return new double[] { 6, 2, 2, 2 };
                case DashStyle.DashDotDot:
                    return new double[] { 6, 2, 2, 2, 2, 2 };
                default:
                    return null;
            }
        }

        private static string GetDashArray(DashStyle aStyle)
        {
            double[] pattern = GetPattern(aStyle);
            if (pattern == null) return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < pattern.Length; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(pattern[i].ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sets stroke-dasharray on the element; a solid style removes it.
        /// </summary>
        public static void SetDashStyle(AlfaSvgElement anElement, DashStyle aStyle)
        {
            if (anElement == null) return;
            string dash = GetDashArray(aStyle);
            if (dash != null) anElement.Attributes["stroke-dasharray"] = dash;
            else anElement.Attributes.Remove("stroke-dasharray");
        }

        /// <summary>
        /// Sets stroke-dasharray on the control; a solid style removes it.
        /// </summary>
        public static void SetDashStyle(HtmlGenericControl aControl, DashStyle aStyle)
        {
            if (aControl == null) return;
            string dash = GetDashArray(aStyle);
            if (dash != null) aControl.Attributes["stroke-dasharray"] = dash;
            else aControl.Attributes.Remove("stroke-dasharray");
        }

        /// <summary>
        /// The shortest line length that still shows the style: two full repeats of its dash
        /// pattern (DashDot: 2 * 12 = 24). A solid line needs no length of its own (0).
        /// </summary>
        public static double GetMinimumSampleSize(DashStyle aStyle)
        {
            double[] pattern = GetPattern(aStyle);
            if (pattern == null) return 0;
            double sum = 0;
            foreach (double d in pattern) sum += d;
            return 2 * sum;
        }
    }
}
