/*
 * Builds the paged GET call for all boards. It has no filter of its own, so only the base's
 * startAt and maxResults parameters are sent.
 */
namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists a page of the boards.
    /// </summary>
    public class GetBoardsRequest : PagedJiraRestRequest
    {
        public GetBoardsRequest(string serverUrl, string username, string password, int startAt, int maxResults)
            : base(serverUrl, username, password, startAt, maxResults)
        {
            Uri = string.Format(Constants.RequestUrls.GetBoards, ServerUrl);
        }
    }
}
