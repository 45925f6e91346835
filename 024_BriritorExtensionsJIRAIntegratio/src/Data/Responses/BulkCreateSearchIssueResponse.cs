/*
 * Holds one page of the search made after a bulk create. The paging counts are nullable, so a
 * missing count can be told from zero, and the issue list starts empty rather than null.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The issues found after a bulk create.
    /// </summary>
    public class BulkCreateSearchIssueResponse
    {
        public int? MaxResults { get; set; }

        public int? StartAt { get; set; }

        public int? Total { get; set; }

        public List<BulkCreateIssue> BulkCreateIssues { get; set; } = new List<BulkCreateIssue>();
    }
}
