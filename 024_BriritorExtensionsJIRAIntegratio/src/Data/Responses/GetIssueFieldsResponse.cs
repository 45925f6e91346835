using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The ids of the fields of an issue.
    /// </summary>
    public class GetIssueFieldsResponse
    {
        public List<string> IssueFieldsIds { get; set; } = new List<string>();
    }
}
