using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A policy of an API proxy revision.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeePolicy : ConnectionInfo
    {
        public string ApiName { get; set; }
        public string Revision { get; set; }
        public string PolicyName { get; set; }
        public string PolicyType { get; set; }
        public string PolicyDisplayName { get; set; }
        public bool Async { get; set; }
        public bool Enabled { get; set; }
        public bool ContinueOnError { get; set; }
    }
}
