using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The id of the component created.
    /// </summary>
    public class CreateProjectComponentResponse
    {
        public string ComponentId { get; set; }
    }
}
