namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// An HTML input: its HTML content and the class that marks its editor.
    /// </summary>
    public class HtmlInputClientModel : AlfaControlClientModelBase
    {
        public string? HtmlContent { get; set; }

        public string? EditorIndicatorClass { get; set; }

        public string? Caption { get; set; }

        public string? Hint { get; set; }
    }
}
