// Stand-in for Aspose.Svg.Rendering.Image.ImageRenderingOptions (paid licence, not to use).
namespace Aspose.Svg.Rendering.Image
{
    public class ImageRenderingOptions
    {
        public ImageRenderingOptions()
        {
        }

        public ImageRenderingOptions(ImageFormat format)
        {
            Format = format;
        }

        public ImageFormat Format { get; set; } = ImageFormat.Png;

        /// <summary>
        /// ImageDevice.Render draws without reading this flag, unlike Aspose.Svg, where it turns
        /// antialiasing of the rendered image on or off.
        /// </summary>
        public bool UseAntialiasing { get; set; } = true;

        public PageSetup PageSetup { get; } = new PageSetup();
    }
}
