using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// The create meta of one project.
    /// </summary>
    public class ProjectMeta
    {
        public string ProjectKey { get; set; }

        public List<IssueTypeMeta> IssueTypesMeta { get; set; } = new List<IssueTypeMeta>();
    }
}
