/*
 * Builds an unpaged GET call for one project's versions. The project id or key is URL-escaped into
 * the path, and no paging parameters or body are sent.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists the versions of a project.
    /// </summary>
    public class GetProjectVersionsRequest : JiraRestRequest
    {
        public GetProjectVersionsRequest(string serverUrl, string username, string password, string projectIdOrKey)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetProjectVersions, ServerUrl, System.Uri.EscapeDataString(projectIdOrKey));
        }
    }
}
