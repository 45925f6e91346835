/*
 * Describes one component of a tracker project with its lead and assignee details. The create
 * request sends Name, ProjectKey and Description, and the edit request puts Id into its URL.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A component of a project.
    /// </summary>
    public class ProjectComponent
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// ProjectId and ProjectKey both name the owning project, but the create request reads only
        /// ProjectKey.
        /// </summary>
        public string ProjectId { get; set; }

        public string ProjectKey { get; set; }

        public string Lead { get; set; }

        public string LeadAccountId { get; set; }

        public string LeadDisplayName { get; set; }

        public string AssigneeType { get; set; }

        public string Assignee { get; set; }

        public string AssigneeDisplayName { get; set; }

        public string RealAssigneeType { get; set; }

        public string RealAssignee { get; set; }

        public string RealAssigneeDisplayName { get; set; }

        public string IsAssigneeTypeValid { get; set; }
    }
}
