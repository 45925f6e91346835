using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A standard issue field of the import: what to drop from the standard import scheme when the
    /// user does not select it. Type "importAttribute" names columns of the Issues entry, type
    /// "importEntry" names whole entries; Values holds those names.
    /// </summary>
    public class IssueFieldImportDefinition
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public List<string> Values { get; set; } = new List<string>();
    }
}
