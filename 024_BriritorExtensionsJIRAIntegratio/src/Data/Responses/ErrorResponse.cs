using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The error messages of a failed call, in the order they came.
    /// </summary>
    public class ErrorResponse
    {
        public List<string> Errors { get; set; } = new List<string>();
    }
}
