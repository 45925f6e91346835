using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// One revision of an API proxy and the environments it is deployed to.
    /// </summary>
    public class RevisionInfo
    {
        public string name { get; set; }
        public List<string> deployedEnvironments { get; set; } = new List<string>();
    }
}
