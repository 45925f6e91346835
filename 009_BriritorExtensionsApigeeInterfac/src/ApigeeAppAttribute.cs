using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A custom attribute of an app.
    /// </summary>
    public class ApigeeAppAttribute
    {
        public string appId { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
    }
}
