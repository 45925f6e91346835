/*
 * Builds a POST to the issue's comment URL whose body is a single "body" entry holding the comment
 * text.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Adds one comment to an issue.
    /// </summary>
    public class CreateIssueCommentRequest : JiraRestRequest
    {
        public string Comment { get; private set; }

        public CreateIssueCommentRequest(string serverUrl, string username, string password, string issueIdOrKey, string comment)
            : base(serverUrl, username, password, HttpMethod.Post)
        {
            Comment = comment;
            // The id or key is escaped, so a key such as PRJ-12 goes into the path unchanged and
            // reserved characters are encoded.
            Uri = string.Format(Constants.RequestUrls.CreateIssueComment, ServerUrl, System.Uri.EscapeDataString(issueIdOrKey));
        }

        protected override object GetBody()
        {
            return new Dictionary<string, object> { { "body", Comment } };
        }
    }
}
