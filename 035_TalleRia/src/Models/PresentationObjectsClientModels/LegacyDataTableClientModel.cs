using TalleRia.Models.ClientContentModels;

namespace TalleRia.Models.PresentationObjectsClientModels
{
    /// <summary>
    /// A data table drawn as server-made HTML with its scripts.
    /// </summary>
    public class LegacyDataTableClientModel : PresentationObjectClientModelBase
    {
        public override string ClientPresentationType => "legacy-datatable";

        public LegacyHTMLRenderingClientModel? Content { get; set; }
    }
}
