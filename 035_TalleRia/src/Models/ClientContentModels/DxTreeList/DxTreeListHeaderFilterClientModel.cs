/*
 * Header filter settings, carrying just the inherited Visible switch.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    public class DxTreeListHeaderFilterClientModel : DxTreeListFeatureVisibilityClientModel
    {
    }
}
