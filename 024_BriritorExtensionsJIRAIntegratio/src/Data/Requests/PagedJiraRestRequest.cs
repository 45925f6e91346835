using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// A GET call that returns one page: StartAt is moved on by the caller after each page and
    /// sent as the startAt and maxResults parameters.
    /// </summary>
    public abstract class PagedJiraRestRequest : JiraRestRequest
    {
        public int StartAt { get; set; }

        public int MaxResults { get; set; }

        protected PagedJiraRestRequest(string serverUrl, string username, string password, int startAt, int maxResults)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            StartAt = startAt;
            MaxResults = maxResults;
        }

        protected override void AddParameters(IDictionary<string, string> parameters)
        {
            parameters["startAt"] = StartAt.ToString(CultureInfo.InvariantCulture);
            parameters["maxResults"] = MaxResults.ToString(CultureInfo.InvariantCulture);
        }
    }
}
