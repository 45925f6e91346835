using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists the projects with their description and lead.
    /// </summary>
    public class GetProjectsRequest : JiraRestRequest
    {
        public GetProjectsRequest(string serverUrl, string username, string password)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetProjects, ServerUrl);
        }
    }
}
