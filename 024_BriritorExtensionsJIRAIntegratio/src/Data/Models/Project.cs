/*
 * Describes one tracker project read from a data connection, with its components, issue types,
 * versions and role names as nested lists that start empty rather than null.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A tracker project with the components, issue types and versions that come with it.
    /// </summary>
    public class Project
    {
        public string DataConnectionName { get; set; }

        public string Id { get; set; }

        public string Key { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public string Lead { get; set; }

        public string LeadAccountId { get; set; }

        public string LeadDisplayName { get; set; }

        /// <summary>
        /// This id is a nullable int, while ProjectCategory.Id is a string, so matching a project
        /// to its category needs a conversion; null means no category is set.
        /// </summary>
        public int? ProjectCategoryId { get; set; }

        public string ProjectCategoryName { get; set; }

        public List<ProjectComponent> Components { get; set; } = new List<ProjectComponent>();

        public List<IssueType> IssueTypes { get; set; } = new List<IssueType>();

        public List<ProjectVersion> Versions { get; set; } = new List<ProjectVersion>();

        public List<string> Roles { get; set; } = new List<string>();
    }
}
