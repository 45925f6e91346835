/*
 * Builds a DELETE to the URL of the issue named by its escaped id or key; nothing here overrides
 * GetBody.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Deletes an issue together with its subtasks.
    /// </summary>
    public class DeleteIssueRequest : JiraRestRequest
    {
        public DeleteIssueRequest(string serverUrl, string username, string password, string issueIdOrKey)
            : base(serverUrl, username, password, HttpMethod.Delete)
        {
            Uri = string.Format(Constants.RequestUrls.DeleteIssue, ServerUrl, System.Uri.EscapeDataString(issueIdOrKey));
        }
    }
}
