namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Options of a plain text label; ElementAttr holds the HTML attributes (the tooltip as title).
    /// </summary>
    public class DxLabelClientModel : DxBaseControlClientModel
    {
        public string? Label { get; set; }

        public IDictionary<string, string?>? ElementAttr { get; set; }
    }
}
