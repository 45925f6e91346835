using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.HtmlViewControl;

namespace TalleRia.Models.PresentationObjectsClientModels
{
    /// <summary>
    /// An HTML view: its HTML, with picture paths and the nonce filled in, and the events its
    /// elements raise.
    /// </summary>
    public class HtmlViewControlClientModel : PresentationObjectClientModelBase
    {
        public override string ClientPresentationType => "html-view";

        public string? HtmlContent { get; set; }

        public IList<HtmlViewEventModel>? CustomEvents { get; set; }
    }
}
