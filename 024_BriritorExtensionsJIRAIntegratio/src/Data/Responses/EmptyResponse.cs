using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// The answer of a call that returns no data.
    /// </summary>
    public class EmptyResponse
    {

    }
}
