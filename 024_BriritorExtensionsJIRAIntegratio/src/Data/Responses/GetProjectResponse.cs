/*
 * Response object that wraps a single project.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// One project.
    /// </summary>
    public class GetProjectResponse
    {
        /// <summary>
        /// Null until assigned, unlike the list properties of the sibling responses.
        /// </summary>
        public Project Project { get; set; }
    }
}
