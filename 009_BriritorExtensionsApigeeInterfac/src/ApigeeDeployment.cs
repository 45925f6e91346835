using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// One deployment of an API proxy revision to an environment.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeDeployment : ConnectionInfo
    {
        public string ApiId { get; set; }
        public string ApiName { get; set; }
        public string Environment { get; set; }
        public string Revision { get; set; }
    }
}
