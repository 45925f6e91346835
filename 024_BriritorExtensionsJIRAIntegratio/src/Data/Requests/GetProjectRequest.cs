/*
 * Builds an unpaged GET call for one project. The id or key is URL-escaped into the path, and the
 * call sends no parameters or body beyond the base's headers.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Reads one project by id or key.
    /// </summary>
    public class GetProjectRequest : JiraRestRequest
    {
        public GetProjectRequest(string serverUrl, string username, string password, string projectIdOrKey)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetProject, ServerUrl, System.Uri.EscapeDataString(projectIdOrKey));
        }
    }
}
