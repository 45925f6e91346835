// Stand-in for Aspose.Svg.Rendering.Image.ImageFormat (paid licence, not to use).
namespace Aspose.Svg.Rendering.Image
{
    public enum ImageFormat
    {
        Jpeg = 0,
        Png = 1,
        Bmp = 2,
        Gif = 3,
        Tiff = 4
    }

    internal static class ImageFormats
    {
        internal static System.Drawing.Imaging.ImageFormat ToDrawing(ImageFormat format)
        {
            switch (format)
            {
                case ImageFormat.Jpeg: return System.Drawing.Imaging.ImageFormat.Jpeg;
                case ImageFormat.Bmp: return System.Drawing.Imaging.ImageFormat.Bmp;
                case ImageFormat.Gif: return System.Drawing.Imaging.ImageFormat.Gif;
                case ImageFormat.Tiff: return System.Drawing.Imaging.ImageFormat.Tiff;
                default: return System.Drawing.Imaging.ImageFormat.Png;
            }
        }
    }
}
