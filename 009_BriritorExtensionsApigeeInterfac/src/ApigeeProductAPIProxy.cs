using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// An API proxy bundled in an API product.
    /// </summary>
    public class ApigeeProductAPIProxy
    {
        public string ApiName { get; set; }
        public string ProductName { get; set; }
    }
}
