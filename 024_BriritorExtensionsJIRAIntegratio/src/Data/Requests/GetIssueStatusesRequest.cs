/*
 * Builds an unpaged GET call listing the issue statuses. It sends no parameters and no body, only
 * the headers the base class sets in PrepareRequest.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists the issue statuses.
    /// </summary>
    public class GetIssueStatusesRequest : JiraRestRequest
    {
        public GetIssueStatusesRequest(string serverUrl, string username, string password)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetIssueStatuses, ServerUrl);
        }
    }
}
