using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Reads the create meta of one project: its issue types with the fields each one takes.
    /// </summary>
    public class GetIssueCreateMetaRequest : JiraRestRequest
    {
        public GetIssueCreateMetaRequest(string serverUrl, string username, string password, string projectKey)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            // The template's second slot takes the optional filter with its trailing "&".
            string projectFilter = string.IsNullOrEmpty(projectKey) ? string.Empty : "projectKeys=" + System.Uri.EscapeDataString(projectKey) + "&";
            Uri = string.Format(Constants.RequestUrls.GetIssueCreateMeta, ServerUrl, projectFilter);
        }
    }
}
