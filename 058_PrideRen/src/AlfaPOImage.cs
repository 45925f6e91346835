using System;
using System.Drawing;

namespace PrideRen
{
    /// <summary>
    /// The picture of a presentation object: either a drawn image (bitmap or metafile) or SVG
    /// markup with the size it was laid out for.
    /// </summary>
    public class AlfaPOImage : IDisposable
    {
        private Image image;
        private readonly string svgText;
        private readonly Size svgSize;

        /// <summary>
        /// Wraps the image (which may be null); the AlfaPOImage owns it from then on.
        /// </summary>
        public AlfaPOImage(Image anImage)
        {
            image = anImage;
        }

        public AlfaPOImage(string aSvgText, Size aSize)
        {
            svgText = aSvgText;
            svgSize = aSize;
        }

        public Image Image { get { return image; } }

        public bool IsImage { get { return image != null; } }

        public bool IsSvg { get { return image == null && !string.IsNullOrEmpty(svgText); } }

        public string SvgText { get { return svgText; } }

        /// <summary>
        /// The image's size, or for SVG the size given with the markup.
        /// </summary>
        public Size Size { get { return image != null ? image.Size : svgSize; } }

        public int Width { get { return Size.Width; } }

        public int Height { get { return Size.Height; } }

        public void Dispose()
        {
            if (image != null)
            {
                image.Dispose();
                image = null;
            }
        }
    }
}
