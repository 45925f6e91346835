/*
 * Filter panel settings: inherited visibility plus the texts the panel shows.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    public class DxTreeListFilterPanelClientModel : DxTreeListFeatureVisibilityClientModel
    {
        public DxTreeListFilterPanelTextClientModel Texts { get; set; }
    }
}
