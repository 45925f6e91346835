using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// The create meta: the projects with their issue types and fields.
    /// </summary>
    public class CreateIssueMeta
    {
        public List<ProjectMeta> ProjectsMeta { get; set; } = new List<ProjectMeta>();
    }
}
