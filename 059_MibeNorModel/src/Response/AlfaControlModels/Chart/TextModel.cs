/*
 * Text settings: font, format, indent and display text, with Indent held as a string.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class TextModel
    {
        public ChartFontModel Font { get; set; }
        public string Format { get; set; }
        public string Indent { get; set; }
        public string DisplayText { get; set; }
    }
}
