using System.Collections.Generic;
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Searches a page of the issues of a sprint in rank order (the JQL says so); only the ids
    /// are asked for.
    /// </summary>
    public class GetSprintIssueRankRequest : JiraRestRequest
    {
        public string Jql { get; private set; }

        public int StartAt { get; set; }

        public int MaxResults { get; set; }

        public GetSprintIssueRankRequest(string serverUrl, string username, string password, string jql, int startAt, int maxResults)
            : base(serverUrl, username, password, HttpMethod.Post)
        {
            Jql = jql;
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
                { "fields", new List<string> { "id" } }
            };
        }
    }
}
