using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A custom attribute of an API product.
    /// </summary>
    public class ApigeeProductAttribute
    {
        public string ProductName { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
    }
}
