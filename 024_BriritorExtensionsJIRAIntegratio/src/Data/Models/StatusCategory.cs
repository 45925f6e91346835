/*
 * Describes one status category of a data connection by id, key and name.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A status category.
    /// </summary>
    public class StatusCategory
    {
        public string DataConnectionName { get; set; }

        public string Id { get; set; }

        public string Key { get; set; }

        public string Name { get; set; }
    }
}
