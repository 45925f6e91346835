using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// A page of the projects of a board.
    /// </summary>
    public class GetBoardProjectsResponse
    {
        public int? MaxResults { get; set; }

        public int? StartAt { get; set; }

        public int? Total { get; set; }

        public bool? IsLast { get; set; }

        public List<BoardProject> BoardProjects { get; set; } = new List<BoardProject>();
    }
}
