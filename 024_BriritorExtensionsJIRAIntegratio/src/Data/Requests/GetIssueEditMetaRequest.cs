using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Reads the fields that can be edited on an issue.
    /// </summary>
    public class GetIssueEditMetaRequest : JiraRestRequest
    {
        public GetIssueEditMetaRequest(string serverUrl, string username, string password, string issueIdOrKey)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetIssueEditMeta, ServerUrl, System.Uri.EscapeDataString(issueIdOrKey));
        }
    }
}
