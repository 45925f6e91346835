using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// The description of one field in the create, edit or transition meta of an issue.
    /// </summary>
    public partial class IssueFieldMeta
    {
        public string FieldId { get; set; }

        public FieldMetaType Type { get; set; }

        public bool? Required { get; set; }

        public List<string> Operations { get; set; } = new List<string>();

        public string FieldName { get; set; }

        public string JiraType { get; set; }

        public string JiraArrayItem { get; set; }

        public string JiraCustomType { get; set; }
    }
}
