using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace QuanoLix
{
    /// <summary>
    /// Saves images so that their transparent parts stay transparent: the image is first copied
    /// into a 32-bit ARGB bitmap (an indexed or 24-bit source would otherwise lose its alpha
    /// channel or its transparent palette entry), and that copy is written in the wanted format.
    /// </summary>
    public static class QuanoLixImageUtils
    {
        /// <summary>
        /// Writes the image as PNG to the file, replacing a file of that name.
        /// </summary>
        public static void SaveTransparentPNG(Image anImage, string aFileName)
        {
            SaveTransparentImage(anImage, aFileName, ImageFormat.Png);
        }

        /// <summary>
        /// Writes the image as GIF to the file, replacing a file of that name.
        /// </summary>
        public static void SaveTransparentGIF(Image anImage, string aFileName)
        {
            SaveTransparentImage(anImage, aFileName, ImageFormat.Gif);
        }

        public static void SaveTransparentImage(Image anImage, string aFileName, ImageFormat aFormat)
        {
            if (aFileName == null) throw new ArgumentNullException("aFileName");
            using (FileStream fs = new FileStream(aFileName, FileMode.Create, FileAccess.Write))
            {
                SaveTransparentImage(anImage, fs, aFormat);
            }
        }

        /// <summary>
        /// Writes the image to the stream at its current position; the stream stays open.
        /// </summary>
        public static void SaveTransparentImage(Image anImage, Stream aStream, ImageFormat aFormat)
        {
            if (anImage == null) throw new ArgumentNullException("anImage");
            if (aStream == null) throw new ArgumentNullException("aStream");
            using (Bitmap copy = new Bitmap(anImage.Width, anImage.Height, PixelFormat.Format32bppArgb))
            {
                copy.SetResolution(anImage.HorizontalResolution, anImage.VerticalResolution);
                using (Graphics g = Graphics.FromImage(copy))
                {
                    g.Clear(Color.Transparent);
                    g.DrawImage(anImage, new Rectangle(0, 0, anImage.Width, anImage.Height), 0, 0, anImage.Width, anImage.Height, GraphicsUnit.Pixel);
                }
                copy.Save(aStream, aFormat ?? ImageFormat.Png);
            }
        }
    }
}
