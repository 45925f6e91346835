/*
 * Holds one page of a board's sprints. The paging counts and IsLast are nullable, so an absent
 * value differs from zero or false, and both sprint lists start empty rather than null.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// A page of the sprints of a board.
    /// </summary>
    public class GetBoardSprintsResponse
    {
        public int? MaxResults { get; set; }

        public int? StartAt { get; set; }

        public int? Total { get; set; }

        public bool? IsLast { get; set; }

        public List<Sprint> Sprints { get; set; } = new List<Sprint>();

        public List<BoardSprint> BoardSprints { get; set; } = new List<BoardSprint>();
    }
}
