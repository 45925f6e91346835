/*
 * Builds an unpaged GET call for one version by id. The id is URL-escaped into the path, and the
 * call sends no parameters or body beyond the base's headers.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Reads one version by id.
    /// </summary>
    public class GetProjectVersionRequest : JiraRestRequest
    {
        public GetProjectVersionRequest(string serverUrl, string username, string password, string versionId)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetVersion, ServerUrl, System.Uri.EscapeDataString(versionId));
        }
    }
}
