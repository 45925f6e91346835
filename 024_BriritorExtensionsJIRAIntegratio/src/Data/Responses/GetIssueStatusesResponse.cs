/*
 * Holds the issue statuses, in a list that starts empty rather than null.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The issue statuses.
    /// </summary>
    public class GetIssueStatusesResponse
    {
        public List<IssueStatus> IssueStatuses { get; set; } = new List<IssueStatus>();
    }
}
