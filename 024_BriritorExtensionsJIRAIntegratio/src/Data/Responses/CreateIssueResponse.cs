using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The issue created, with its id and key.
    /// </summary>
    public class CreateIssueResponse
    {
        public Issue Issue { get; set; } = new Issue();
    }
}
