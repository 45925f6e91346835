/*
 * Search panel settings: inherited visibility plus its placeholder, search text and optional
 * width.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    public class DxTreeListSearchPanelClientModel : DxTreeListFeatureVisibilityClientModel
    {
        public string Placeholder { get; set; }
        public string Text { get; set; }
        public int? Width { get; set; }
    }
}
