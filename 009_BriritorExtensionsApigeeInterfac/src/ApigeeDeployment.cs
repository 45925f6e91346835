using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// One deployment of an API proxy revision to an environment.
    /// </summary>
    public class ApigeeDeployment
    {
        public string ApiId { get; set; }
        public string ApiName { get; set; }
        public string Environment { get; set; }
        public string Revision { get; set; }
    }
}
