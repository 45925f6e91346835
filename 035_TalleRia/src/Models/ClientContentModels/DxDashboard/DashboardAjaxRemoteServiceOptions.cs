/*
 * Header name and value pairs for the dashboard's AJAX remote service.
 */
namespace TalleRia.Models.ClientContentModels.DxDashboard
{
    public class DashboardAjaxRemoteServiceOptions
    {
        public IDictionary<string,string>? Headers { get; set; }
    }
}
