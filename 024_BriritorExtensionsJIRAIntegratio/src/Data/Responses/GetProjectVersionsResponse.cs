using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The versions of a project.
    /// </summary>
    public class GetProjectVersionsResponse
    {
        public List<ProjectVersion> ProjectVersions { get; set; } = new List<ProjectVersion>();
    }
}
