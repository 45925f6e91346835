// Helper of the PDF stand-in (not a Syncfusion type): breaks text into lines that fit a width.
using System.Collections.Generic;
using System.Text;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    /// <summary>
    /// Splits text at newlines and packs words greedily while the measured line fits; an over-wide
    /// word keeps a line to itself, unbroken.
    /// </summary>
    internal static class TextLayout
    {
        internal static List<string> Wrap(XGraphics g, string text, XFont font, double width, bool wrap)
        {
            var lines = new List<string>();
            foreach (string para in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (!wrap || width <= 0)
                {
                    lines.Add(para);
                    continue;
                }
                var line = new StringBuilder();
                foreach (string word in para.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && g.MeasureString(candidate, font).Width > width)
                    {
                        lines.Add(line.ToString());
                        line.Clear().Append(word);
                    }
                    else
                    {
                        line.Clear().Append(candidate);
                    }
                }
                lines.Add(line.ToString());
            }
            return lines;
        }
    }
}
