/*
 * Presentation object model for a dashboard. Its override reports the client presentation type
 * "devexp-dashboard". It carries dashboard options and three optional notification names, each
 * null by default.
 */
using TalleRia.Models.ClientContentModels.DxDashboard;
using TalleRia.Models.PresentationObjectsClientModels;

namespace TalleRia.Models.ClientContentModels
{
    public class AlfaDevExpDashboardControlClientModel : PresentationObjectClientModelBase
    {
        public override string ClientPresentationType => "devexp-dashboard";

        public DashboardControlOptionsClientModel Options { get; set; }

        public string? DashboardNotificationEventTypeName { get; set; } = null;

        public string? DashboardSavedNotificationName { get; set; } = null;

        public string? DashboardChangedNotificationName { get; set; } = null;
    }
}
