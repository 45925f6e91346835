using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists the statuses of a project by issue type.
    /// </summary>
    public class GetProjectStatusesRequest : JiraRestRequest
    {
        public GetProjectStatusesRequest(string serverUrl, string username, string password, string projectIdOrKey)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetProjectStatuses, ServerUrl, System.Uri.EscapeDataString(projectIdOrKey));
        }
    }
}
