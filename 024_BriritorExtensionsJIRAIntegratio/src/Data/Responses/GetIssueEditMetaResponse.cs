using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The edit meta of an issue.
    /// </summary>
    public class GetIssueEditMetaResponse
    {
        public EditIssueMeta EditMeta { get; set; } = new EditIssueMeta();
    }
}
