/*
 * Describes one sprint with its state and its start, end and completion dates, which are kept as
 * strings, and the id of the board it began on.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A sprint of a board.
    /// </summary>
    public class Sprint
    {
        public string Id { get; set; }

        public string State { get; set; }

        public string Name { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }

        public string CompleteDate { get; set; }

        public string OriginBoardId { get; set; }
    }
}
