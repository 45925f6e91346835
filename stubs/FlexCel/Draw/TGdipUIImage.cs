// Stand-in for FlexCel's TGdipUIImage (not served by NuGet): only the members this product calls.
// Wraps a System.Drawing image so that XlsFile.AddImage can take it.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FlexCel.Core;

namespace FlexCel.Draw
{
    public class TGdipUIImage : TUIImage
    {
        private Image image;
        private readonly bool ownsImage;

        /// <param name="anImage">The image.</param>
        /// <param name="anOwnsImage">True: disposing the wrapper disposes the image too.</param>
        public TGdipUIImage(Image anImage, bool anOwnsImage)
        {
            image = anImage;
            ownsImage = anOwnsImage;
        }

        internal override byte[] GetPngData()
        {
            return ToPng(image);
        }

        internal static byte[] ToPng(Image anImage)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                anImage.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && ownsImage && image != null)
                image.Dispose();
            image = null;
        }
    }
}
