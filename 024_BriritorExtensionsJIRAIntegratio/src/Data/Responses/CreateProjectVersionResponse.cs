using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The id of the version created.
    /// </summary>
    public class CreateProjectVersionResponse
    {
        public string VersionId { get; set; }
    }
}
