/*
 * Holds one page of boards. The paging counts and IsLast are nullable, so an absent value differs
 * from zero or false, and the board list starts empty.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// A page of boards.
    /// </summary>
    public class GetBoardsResponse
    {
        public int? MaxResults { get; set; }

        public int? StartAt { get; set; }

        public int? Total { get; set; }

        public bool? IsLast { get; set; }

        public List<Board> Boards { get; set; } = new List<Board>();
    }
}
