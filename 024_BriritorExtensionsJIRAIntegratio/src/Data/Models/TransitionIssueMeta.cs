using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// The transitions of an issue.
    /// </summary>
    public class TransitionIssueMeta
    {
        public List<Transition> Transitions { get; set; } = new List<Transition>();
    }
}
