using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// One statistics value: a metric of a dimension in an environment at a time.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeStat : ConnectionInfo
    {
        public string Name { get; set; }
        public string Dimension { get; set; }
        public string Environment { get; set; }
        public string Metric { get; set; }
        public string Timestamp { get; set; }
        public string Value { get; set; }
    }
}
