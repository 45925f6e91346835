using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Searches a page of issues by JQL, returning only the given fields. The query goes in the
    /// body, so long JQL (many keys) does not lengthen the URL.
    /// </summary>
    public class SearchIssueRequest : JiraRestRequest
    {
        public string Jql { get; private set; }

        public List<string> Fields { get; private set; }

        public int StartAt { get; set; }

        public int MaxResults { get; set; }

        public SearchIssueRequest(string serverUrl, string username, string password, string jql, List<string> fields, int startAt, int maxResults)
            : base(serverUrl, username, password, HttpMethod.Post)
        {
            Jql = jql;
            Fields = fields ?? new List<string>();
            StartAt = startAt;
            MaxResults = maxResults;
            Uri = string.Format(Constants.RequestUrls.SearchIssue, ServerUrl);
        }

        protected override object GetBody()
        {
            return new Dictionary<string, object>
            {
                { "jql", Jql },
                { "startAt", StartAt },
                { "maxResults", MaxResults },
                { "fields", Fields }
            };
        }
    }
}
