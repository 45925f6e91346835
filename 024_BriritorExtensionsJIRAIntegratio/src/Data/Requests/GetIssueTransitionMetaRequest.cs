using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Reads the transitions of an issue with the fields each one asks for.
    /// </summary>
    public class GetIssueTransitionMetaRequest : JiraRestRequest
    {
        public GetIssueTransitionMetaRequest(string serverUrl, string username, string password, string issueIdOrKey)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetIssueTransitionMeta, ServerUrl, System.Uri.EscapeDataString(issueIdOrKey));
        }
    }
}
