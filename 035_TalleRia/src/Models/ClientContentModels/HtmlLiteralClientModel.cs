namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// HTML written into the page as it is (a literal or embedded HTML control).
    /// </summary>
    public class HtmlLiteralClientModel : AlfaControlClientModelBase
    {
        public string? HtmlContent { get; set; }
    }
}
