using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// The error of one element of a bulk create call.
    /// </summary>
    public class BulkIssueError
    {
        public int? Status { get; set; }

        public int? FailedElementNumber { get; set; }

        public List<string> ElementErrors { get; set; } = new List<string>();
    }
}
