using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// The edit meta of an issue.
    /// </summary>
    public class EditIssueMeta
    {
        public List<IssueFieldMeta> FieldsMeta { get; set; } = new List<IssueFieldMeta>();
    }
}
