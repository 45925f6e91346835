using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The fields the tracker knows.
    /// </summary>
    public class GetFieldsResponse
    {
        public List<JiraIssueField> Fields { get; set; } = new List<JiraIssueField>();
    }
}
