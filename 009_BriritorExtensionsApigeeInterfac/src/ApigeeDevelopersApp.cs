using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// An app registered by a developer.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeDevelopersApp : ConnectionInfo
    {
        public string DeveloperId { get; set; }
        public string AppName { get; set; }
    }
}
