using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// An API proxy bundled in an API product.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeProductAPIProxy : ConnectionInfo
    {
        public string ApiName { get; set; }
        public string ProductName { get; set; }
    }
}
