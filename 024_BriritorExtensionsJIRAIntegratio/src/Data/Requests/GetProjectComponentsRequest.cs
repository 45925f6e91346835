/*
 * Builds an unpaged GET call for one project's components. The project id or key is URL-escaped
 * into the path, and no paging parameters or body are sent.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists the components of a project.
    /// </summary>
    public class GetProjectComponentsRequest : JiraRestRequest
    {
        public GetProjectComponentsRequest(string serverUrl, string username, string password, string projectIdOrKey)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetProjectComponents, ServerUrl, System.Uri.EscapeDataString(projectIdOrKey));
        }
    }
}
