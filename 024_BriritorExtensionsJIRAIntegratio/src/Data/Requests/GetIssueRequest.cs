/*
 * Builds an unpaged GET call for one issue. The id or key is URL-escaped into the path, so a key
 * such as "ABC-1" passes unchanged.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Reads one issue by id or key.
    /// </summary>
    public class GetIssueRequest : JiraRestRequest
    {
        public GetIssueRequest(string serverUrl, string username, string password, string issueIdOrKey)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetIssue, ServerUrl, System.Uri.EscapeDataString(issueIdOrKey));
        }
    }
}
