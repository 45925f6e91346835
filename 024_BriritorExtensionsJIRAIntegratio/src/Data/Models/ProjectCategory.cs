/*
 * Describes one project category of a data connection by id, name and description.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A project category.
    /// </summary>
    public class ProjectCategory
    {
        public string DataConnectionName { get; set; }

        public string Id { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }
    }
}
