/*
 * Builds the paged GET call for one board's sprints. The board id is URL-escaped into the path,
 * and the paging base adds startAt and maxResults when the request is prepared.
 */
namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists a page of the sprints of a board.
    /// </summary>
    public class GetBoardSprintsRequest : PagedJiraRestRequest
    {
        public string BoardId { get; private set; }

        public GetBoardSprintsRequest(string serverUrl, string username, string password, string boardId, int startAt, int maxResults)
            : base(serverUrl, username, password, startAt, maxResults)
        {
            BoardId = boardId;
            // Escaping keeps an id such as "a b" as one path segment ("a%20b").
            Uri = string.Format(Constants.RequestUrls.GetBoardSprints, ServerUrl, System.Uri.EscapeDataString(boardId));
        }
    }
}
