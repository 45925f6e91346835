using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The transitions of an issue.
    /// </summary>
    public class GetIssueTransitionMetaResponse
    {
        public TransitionIssueMeta TransitionMeta { get; set; } = new TransitionIssueMeta();
    }
}
