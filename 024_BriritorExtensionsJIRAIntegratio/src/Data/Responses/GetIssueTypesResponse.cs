/*
 * Response object that carries a list of issue types.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The issue types.
    /// </summary>
    public class GetIssueTypesResponse
    {
        /// <summary>
        /// Starts empty rather than null, so callers can iterate it directly.
        /// </summary>
        public List<IssueType> IssueTypes { get; set; } = new List<IssueType>();
    }
}
