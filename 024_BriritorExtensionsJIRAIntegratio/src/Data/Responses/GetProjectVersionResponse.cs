/*
 * Response object that wraps a single project version.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// One project version.
    /// </summary>
    public class GetProjectVersionResponse
    {
        /// <summary>
        /// Null until assigned, as it has no initialiser; callers should check it.
        /// </summary>
        public ProjectVersion ProjectVersion { get; set; }
    }
}
