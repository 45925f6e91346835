using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The names of the projects.
    /// </summary>
    public class ProjectNamesResponse
    {
        public List<string> ProjectNames { get; set; } = new List<string>();
    }
}
