/*
 * Declares board lookups. Each takes a request object and returns a typed response: boards, the
 * sprints of a board, or the projects of a board.
 */
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    public interface IBoardClient
    {
        GetBoardsResponse GetBoards(GetBoardsRequest request);
        GetBoardSprintsResponse GetBoardSprints(GetBoardSprintsRequest request);
        GetBoardProjectsResponse GetBoardProjects(GetBoardProjectsRequest request);
    }
}
