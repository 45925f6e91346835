/*
 * Builds an unpaged GET call for one component by id. The id is URL-escaped into the path, and the
 * call sends no parameters or body beyond the base's headers.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Reads one component by id.
    /// </summary>
    public class GetProjectComponentRequest : JiraRestRequest
    {
        public GetProjectComponentRequest(string serverUrl, string username, string password, string componentId)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetComponent, ServerUrl, System.Uri.EscapeDataString(componentId));
        }
    }
}
