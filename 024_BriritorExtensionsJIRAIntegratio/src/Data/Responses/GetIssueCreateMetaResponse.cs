/*
 * Holds the create meta, which starts as an empty object rather than null.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The create meta.
    /// </summary>
    public class GetIssueCreateMetaResponse
    {
        public CreateIssueMeta CreateMeta { get; set; } = new CreateIssueMeta();
    }
}
