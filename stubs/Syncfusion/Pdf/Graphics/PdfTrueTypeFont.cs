// Stand-in for Syncfusion PDF's PdfTrueTypeFont (not served by NuGet): a TrueType font made from a
// System.Drawing font's name, size and style.
using System;
using System.Drawing;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfTrueTypeFont : PdfFont, IDisposable
    {
        private readonly XFont font;

        public PdfTrueTypeFont(Font font)
        {
            FontResolver.Ensure();
            var style = XFontStyleEx.Regular;
            if (font.Bold)
            {
                style |= XFontStyleEx.Bold;
            }
            if (font.Italic)
            {
                style |= XFontStyleEx.Italic;
            }
            if (font.Underline)
            {
                style |= XFontStyleEx.Underline;
            }
            if (font.Strikeout)
            {
                style |= XFontStyleEx.Strikeout;
            }
            this.font = new XFont(font.Name, font.SizeInPoints, style);
        }

        internal override XFont XFont => font;

        public void Dispose()
        {
        }
    }
}
