// Stand-in for Aspose.Svg.SVGDocument (paid licence, not to use): the SVG is read and drawn by the Svg package.
using System;
using System.IO;
using Aspose.Svg.Rendering;

namespace Aspose.Svg
{
    public class SVGDocument : IDisposable
    {
        public SVGDocument(Stream source, string baseUri)
        {
            Inner = global::Svg.SvgDocument.Open<global::Svg.SvgDocument>(source);
        }

        public SVGDocument(string address)
        {
            Inner = global::Svg.SvgDocument.Open<global::Svg.SvgDocument>(address);
        }

        internal global::Svg.SvgDocument Inner { get; }

        public SVGSVGElement RootElement => new SVGSVGElement(Inner);

        public void RenderTo(IDevice device) => device.Render(this);

        /// <summary>Draws the document into a bitmap of the page size, or of its own size when none is given.</summary>
        internal System.Drawing.Bitmap Draw(PageSetup pageSetup)
        {
            var size = pageSetup?.AnyPage?.Size;
            var own = Inner.GetDimensions();
            int w = (int)Math.Round(size != null && size.Width > 0 ? size.Width : own.Width);
            int h = (int)Math.Round(size != null && size.Height > 0 ? size.Height : own.Height);
            return Inner.Draw(Math.Max(1, w), Math.Max(1, h));
        }

        public void Dispose()
        {
        }
    }
}
