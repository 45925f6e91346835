using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A custom attribute of an app.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeAppAttribute : ConnectionInfo
    {
        public string appId { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
    }
}
