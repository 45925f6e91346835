using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A custom attribute of a developer.
    /// </summary>
    public class ApigeeDeveloperAttribute
    {
        public string DeveloperId { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
    }
}
