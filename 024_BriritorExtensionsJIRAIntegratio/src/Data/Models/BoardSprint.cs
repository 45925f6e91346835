using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// Links a board to one of its sprints.
    /// </summary>
    public class BoardSprint
    {
        public string BoardId { get; set; }

        public string SprintId { get; set; }
    }
}
