using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// A page of the issue ids of a sprint, in rank order.
    /// </summary>
    public class GetSprintIssuesRankResponse
    {
        public int? MaxResults { get; set; }

        public int? StartAt { get; set; }

        public int? Total { get; set; }

        public List<string> SprintIssueIds { get; set; } = new List<string>();
    }
}
