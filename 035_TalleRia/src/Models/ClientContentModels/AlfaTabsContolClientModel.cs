/*
 * Tab control model typed "tab-control" that combines tabs options, an array of child control
 * models and an optional parent view id.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaTabsContolClientModel : AlfaControlClientModelBase
    {
        public AlfaTabsContolClientModel()
        {
            Type = "tab-control";
        }

        public DxTabsClientModel DxOptions { get; set; }

        public AlfaControlClientModelBase[] Controls { get; set; }

        public string? ParentViewId { get; set; }
    }
}
