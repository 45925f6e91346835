namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Whether pictures in the rich text editor can be resized.
    /// </summary>
    public class DxHtmlEditorMediaResizingClientModel
    {
        public bool? Enabled { get; set; }
    }
}
