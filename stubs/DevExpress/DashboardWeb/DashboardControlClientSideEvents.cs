// Stand-in for DevExpress.DashboardWeb.DashboardControlClientSideEvents (not served by NuGet): the
// JavaScript handlers of the dashboard control.
namespace DevExpress.DashboardWeb
{
    public class DashboardControlClientSideEvents
    {
        public string Init { get; set; }

        public string ItemClick { get; set; }

        public string DashboardStateChanged { get; set; }

        public string DashboardEndUpdate { get; set; }

        public string DashboardTitleToolbarUpdated { get; set; }

        public string BeforeRender { get; set; }
    }
}
