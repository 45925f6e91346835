/*
 * Pager settings: its own nullable Visible, not inherited from the feature base.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    public class DxTreeListPagerClientModel
    {
        public bool? Visible { get; set; }
    }
}
