using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The statuses of a project by issue type.
    /// </summary>
    public class GetProjectStatusesResponse
    {
        public List<IssueTypeStatuses> ProjectStatuses { get; set; } = new List<IssueTypeStatuses>();
    }
}
