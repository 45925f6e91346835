using System;
using System.Drawing;

namespace PrideRen
{
    /// <summary>
    /// A bitmap drawn with GDI+ (e.g. one page of a diagram). Inferred from DiagramPagePresenter,
    /// which takes the converter's picture (an AlfaPOImage) as a GDIBitmap and reads its Image.
    /// </summary>
    public class GDIBitmap : IDisposable
    {
        private Image image;

        public GDIBitmap(Image anImage)
        {
            image = anImage;
        }

        public Image Image { get { return image; } }

        public Bitmap Bitmap { get { return image as Bitmap; } }

        /// <summary>Takes the drawn image of the picture; null stays null.</summary>
        public static implicit operator GDIBitmap(AlfaPOImage aPOImage)
        {
            return aPOImage == null ? null : new GDIBitmap(aPOImage.Image);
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
