using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// A page of issues found, with what was read from their fields; Errors holds one message per
    /// field id that could not be read, Sprints each sprint once by its id.
    /// </summary>
    public class SearchIssuesResponse
    {
        public int? MaxResults { get; set; }

        public List<Issue> Issues { get; set; } = new List<Issue>();

        public List<CustomField> IssueCustomFields { get; set; } = new List<CustomField>();

        public Dictionary<string, string> Errors { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, Sprint> Sprints { get; set; } = new Dictionary<string, Sprint>();

        public List<IssueSprint> IssueSprints { get; set; } = new List<IssueSprint>();

        public List<string> GroupNames { get; set; } = new List<string>();

        public List<IssueVersion> IssueAffectsVersions { get; set; } = new List<IssueVersion>();

        public List<IssueVersion> IssueFixVersions { get; set; } = new List<IssueVersion>();

        public List<IssueLink> IssueLinks { get; set; } = new List<IssueLink>();

        public List<IssueComponent> IssueComponents { get; set; } = new List<IssueComponent>();
    }
}
