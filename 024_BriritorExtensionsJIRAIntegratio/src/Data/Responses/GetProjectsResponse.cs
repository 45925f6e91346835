/*
 * Response object that carries a list of projects.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The projects.
    /// </summary>
    public class GetProjectsResponse
    {
        /// <summary>
        /// Starts empty, so having no projects gives zero items rather than null.
        /// </summary>
        public List<Project> Projects { get; set; } = new List<Project>();
    }
}
