/*
 * Describes one version of a project; the flags are nullable, so an unset state stays null, and
 * the dates are kept as strings.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A version of a project.
    /// </summary>
    public class ProjectVersion
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool? Archived { get; set; }

        public bool? Released { get; set; }

        public bool? Overdue { get; set; }

        public string UserStartDate { get; set; }

        public string UserReleaseDate { get; set; }

        /// <summary>
        /// The create request sends this as a numeric projectId when it parses as a long, and
        /// otherwise as a project key.
        /// </summary>
        public string ProjectId { get; set; }
    }
}
