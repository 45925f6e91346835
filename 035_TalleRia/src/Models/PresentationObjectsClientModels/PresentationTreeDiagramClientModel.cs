/*
 * Tree diagram presentation object that reports client type "tree-diagram", with an optional
 * transition and selected item plus a string-to-string color map.
 */
namespace TalleRia.Models.PresentationObjectsClientModels
{
    public class PresentationTreeDiagramClientModel : PresentationObjectClientModelBase
    {
        public override string ClientPresentationType => "tree-diagram";

        public string? Transition { get; set; }

        public string? SelectedItem { get; set; }

        public Dictionary<string, string> Colors { get; set; }
    }
}
