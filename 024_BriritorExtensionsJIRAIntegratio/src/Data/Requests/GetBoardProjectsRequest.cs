/*
 * Builds the paged GET call for one board's projects. The board id is URL-escaped into the path,
 * and the paging base adds startAt and maxResults when the request is prepared.
 */
namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists a page of the projects of a board.
    /// </summary>
    public class GetBoardProjectsRequest : PagedJiraRestRequest
    {
        public string BoardId { get; private set; }

        public GetBoardProjectsRequest(string serverUrl, string username, string password, string boardId, int startAt, int maxResults)
            : base(serverUrl, username, password, startAt, maxResults)
        {
            BoardId = boardId;
            // Escaping keeps an id such as "a/b" as one path segment ("a%2Fb").
            Uri = string.Format(Constants.RequestUrls.GetBoardProjects, ServerUrl, System.Uri.EscapeDataString(boardId));
        }
    }
}
