/*
 * Builds an unpaged GET call listing the issue types. It sends no parameters and no body, only the
 * headers the base class sets in PrepareRequest.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists the issue types.
    /// </summary>
    public class GetIssueTypesRequest : JiraRestRequest
    {
        public GetIssueTypesRequest(string serverUrl, string username, string password)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetIssueTypes, ServerUrl);
        }
    }
}
