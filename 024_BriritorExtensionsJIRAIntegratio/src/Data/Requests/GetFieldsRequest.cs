/*
 * Builds an unpaged GET call for the tracker's field list. The base class sends only the Accept
 * header, plus basic authorization when a username is given.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists the fields the tracker knows.
    /// </summary>
    public class GetFieldsRequest : JiraRestRequest
    {
        public GetFieldsRequest(string serverUrl, string username, string password)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetFields, ServerUrl);
        }
    }
}
