using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// The create meta of one issue type.
    /// </summary>
    public class IssueTypeMeta
    {
        public string IssueTypeName { get; set; }

        public List<IssueFieldMeta> FieldsMeta { get; set; } = new List<IssueFieldMeta>();
    }
}
