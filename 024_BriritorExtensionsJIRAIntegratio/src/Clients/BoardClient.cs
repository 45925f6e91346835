using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    /// <summary>
    /// Board operations of the agile API. The sprint and project pages are read with the board id
    /// of their request, which the answer itself does not repeat.
    /// </summary>
    public class BoardClient : JiraClient, IBoardClient
    {
        public BoardClient(IHttpHelper httpHelper, string tempDir) : base(httpHelper, tempDir) { }

        public GetBoardsResponse GetBoards(GetBoardsRequest request)
        {
            var unmarshaller = new GetBoardsUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        public GetBoardSprintsResponse GetBoardSprints(GetBoardSprintsRequest request)
        {
            var unmarshaller = new GetBoardSprintsUnmarshaller(request.BoardId);
            return ExecuteRequest(request, unmarshaller);
        }

        public GetBoardProjectsResponse GetBoardProjects(GetBoardProjectsRequest request)
        {
            var unmarshaller = new GetBoardProjectsUnmarshaller(request.BoardId);
            return ExecuteRequest(request, unmarshaller);
        }
    }
}
