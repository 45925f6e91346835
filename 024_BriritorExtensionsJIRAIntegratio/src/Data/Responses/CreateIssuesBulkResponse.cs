using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The issues created by a bulk call and the errors of those that failed.
    /// </summary>
    public class CreateIssuesBulkResponse
    {
        public List<Issue> Issues { get; set; } = new List<Issue>();

        public List<BulkIssueError> Errors { get; set; } = new List<BulkIssueError>();
    }
}
