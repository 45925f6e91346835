using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace PrideRen
{
    /// <summary>
    /// A metafile recorded with GDI+ (e.g. one page of a diagram). Inferred from DiagramPagePresenter,
    /// which takes the converter's metafile picture (an AlfaPOImage, null when none could be made)
    /// as a GDIGraphicsMetafile and reads its Image.
    /// </summary>
    public class GDIGraphicsMetafile : IDisposable
    {
        private Image image;

        public GDIGraphicsMetafile(Image anImage)
        {
            image = anImage;
        }

        public Image Image { get { return image; } }

        public Metafile Metafile { get { return image as Metafile; } }

        /// <summary>Takes the recorded image of the picture; null stays null.</summary>
        public static implicit operator GDIGraphicsMetafile(AlfaPOImage aPOImage)
        {
            return aPOImage == null ? null : new GDIGraphicsMetafile(aPOImage.Image);
        }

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
