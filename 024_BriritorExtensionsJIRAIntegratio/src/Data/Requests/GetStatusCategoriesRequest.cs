/*
 * Builds an unpaged GET call listing the status categories. It sends no parameters and no body,
 * only the headers the base class sets in PrepareRequest.
 */
using System.Net.Http;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists the status categories.
    /// </summary>
    public class GetStatusCategoriesRequest : JiraRestRequest
    {
        public GetStatusCategoriesRequest(string serverUrl, string username, string password)
            : base(serverUrl, username, password, HttpMethod.Get)
        {
            Uri = string.Format(Constants.RequestUrls.GetStatusCategories, ServerUrl);
        }
    }
}
