/*
 * Response object that carries the list of components of a project.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The components of a project.
    /// </summary>
    public class GetProjectComponentsResponse
    {
        /// <summary>
        /// Starts as an empty list, so a project with no components gives zero items rather than
        /// null.
        /// </summary>
        public List<ProjectComponent> ProjectComponents { get; set; } = new List<ProjectComponent>();
    }
}
