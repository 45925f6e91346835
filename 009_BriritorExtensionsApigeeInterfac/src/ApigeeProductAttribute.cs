using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A custom attribute of an API product.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeProductAttribute : ConnectionInfo
    {
        public string ProductName { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
    }
}
