// Stand-in for Aspose.Svg.Converters.Converter (paid licence, not to use): only ConvertSVG to an image file.
using System.IO;
using Aspose.Svg.Rendering.Image;
using Aspose.Svg.Saving;

namespace Aspose.Svg.Converters
{
    public static class Converter
    {
        public static void ConvertSVG(SVGDocument document, ImageSaveOptions options, string outputPath)
        {
            options = options ?? new ImageSaveOptions();
            using (var bitmap = document.Draw(options.PageSetup))
            using (var fs = File.Create(outputPath))
            {
                bitmap.Save(fs, ImageFormats.ToDrawing(options.Format));
            }
        }
    }
}
