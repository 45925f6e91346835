using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// Links a board to one of its projects.
    /// </summary>
    public class BoardProject
    {
        public string BoardId { get; set; }

        public string ProjectId { get; set; }
    }
}
