using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A transition an issue can take, with the fields it asks for.
    /// </summary>
    public class Transition
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string To { get; set; }

        public List<IssueFieldMeta> FieldsMeta { get; set; } = new List<IssueFieldMeta>();
    }
}
