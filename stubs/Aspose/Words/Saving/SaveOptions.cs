// Stand-in for Aspose.Words.Saving save options (paid licence, not to use): SaveOptions and HtmlSaveOptions.
namespace Aspose.Words.Saving
{
    public abstract class SaveOptions
    {
        public abstract SaveFormat SaveFormat { get; }
    }

    public class HtmlSaveOptions : SaveOptions
    {
        private readonly SaveFormat format;

        public HtmlSaveOptions() : this(SaveFormat.Html)
        {
        }

        public HtmlSaveOptions(SaveFormat saveFormat)
        {
            format = saveFormat;
        }

        public override SaveFormat SaveFormat => format;

        public bool ExportImagesAsBase64 { get; set; }
    }
}
