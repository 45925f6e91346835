/*
 * Header name and value pairs for the dashboard's fetch remote service, with the same shape as the
 * AJAX options.
 */
namespace TalleRia.Models.ClientContentModels.DxDashboard
{
    public class DashboardFetchRemoteServiceOptions
    {
        public IDictionary<string, string>? Headers { get; set; }
    }
}
