// Stand-in for Aspose.Svg.Saving.ImageSaveOptions (paid licence, not to use).
using Aspose.Svg.Rendering;
using Aspose.Svg.Rendering.Image;

namespace Aspose.Svg.Saving
{
    public class ImageSaveOptions
    {
        public ImageSaveOptions()
        {
        }

        public ImageSaveOptions(ImageFormat format)
        {
            Format = format;
        }

        public ImageFormat Format { get; set; } = ImageFormat.Png;

        public PageSetup PageSetup { get; } = new PageSetup();
    }
}
