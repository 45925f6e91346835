namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A multi-line text input; Options are passed to the client text area.
    /// </summary>
    public class TextAreaClientModel : AlfaControlClientModelBase
    {
        public DxTextAreaClientModel Options { get; set; }
    }
}
