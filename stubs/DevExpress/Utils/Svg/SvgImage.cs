// Stand-in for DevExpress.Utils.Svg.SvgImage (not served by NuGet): only the members this product
// calls; the SVG is read and written by the Svg package.
using System;
using System.IO;
using Svg;

namespace DevExpress.Utils.Svg
{
    public class SvgImage
    {
        private readonly SvgDocument document;

        private SvgImage(SvgDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// Reads an SVG document from the stream. Throws when the stream holds no valid SVG.
        /// </summary>
        public static SvgImage FromStream(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            return new SvgImage(SvgDocument.Open<SvgDocument>(stream));
        }

        /// <summary>
        /// Writes the SVG document to the file.
        /// </summary>
        public void Save(string fileName)
        {
            document.Write(fileName);
        }
    }
}
