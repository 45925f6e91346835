// Stand-in for Aspose.Svg.Rendering.Image.ImageDevice (paid licence, not to use): writes the drawn document to the stream in the asked format.
using System.IO;

namespace Aspose.Svg.Rendering.Image
{
    public class ImageDevice : IDevice
    {
        private readonly ImageRenderingOptions options;
        private readonly Stream stream;

        public ImageDevice(ImageRenderingOptions options, Stream stream)
        {
            this.options = options ?? new ImageRenderingOptions();
            this.stream = stream;
        }

        public void Render(SVGDocument document)
        {
            using (var bitmap = document.Draw(options.PageSetup))
            {
                bitmap.Save(stream, ImageFormats.ToDrawing(options.Format));
            }
            stream.Flush();
        }

        public void Dispose()
        {
        }
    }
}
