// Stand-in for DevExpress.DashboardWeb.DashboardBootstrapper (not served by NuGet): the session access
// of dashboard requests.
using System.Web.SessionState;

namespace DevExpress.DashboardWeb
{
    public static class DashboardBootstrapper
    {
        public static SessionStateBehavior SessionState { get; set; } = SessionStateBehavior.Default;
    }
}
