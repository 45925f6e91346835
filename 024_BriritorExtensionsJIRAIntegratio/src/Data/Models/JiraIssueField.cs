using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A field as the tracker lists it.
    /// </summary>
    public class JiraIssueField
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string ArrayItem { get; set; }

        public string CustomType { get; set; }
    }
}
