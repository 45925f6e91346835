// Stand-in helper for Aspose.Slides' autofit (paid licence, not to use): measures a text frame with System.Drawing.
using System;
using System.Drawing;
using System.Linq;

namespace Aspose.Slides
{
    internal static class TextMeasure
    {
        private static readonly object sync = new object();

        /// <summary>The extent of the text in points; wrapWidth (points) limits the line length when given.</summary>
        internal static SizeF Measure(ITextFrame frame, float? wrapWidth)
        {
            float width = 0, height = 0;
            lock (sync)
            {
                using (var bmp = new Bitmap(1, 1))
                using (var g = Graphics.FromImage(bmp))
                {
                    g.PageUnit = GraphicsUnit.Point;
                    foreach (var p in frame.Paragraphs)
                    {
                        var pf = p.Portions.Count > 0 ? p.Portions[0].PortionFormat : new PortionFormat();
                        float size = float.IsNaN(pf.FontHeight) || pf.FontHeight <= 0 ? 18f : pf.FontHeight;
                        var style = (pf.FontBold == NullableBool.True ? FontStyle.Bold : FontStyle.Regular)
                            | (pf.FontItalic == NullableBool.True ? FontStyle.Italic : FontStyle.Regular);
                        using (var font = new Font(pf.LatinFont?.FontName ?? "Arial", size, style, GraphicsUnit.Point))
                        {
                            var text = p.Text.Length == 0 ? " " : p.Text;
                            var s = wrapWidth.HasValue
                                ? g.MeasureString(text, font, new SizeF(Math.Max(1, wrapWidth.Value), float.MaxValue))
                                : g.MeasureString(text, font, new PointF(0, 0), StringFormat.GenericTypographic);
                            width = Math.Max(width, s.Width);
                            height += Math.Max(s.Height, font.GetHeight(g));
                        }
                    }
                }
            }
            return new SizeF(width, height);
        }
    }
}
