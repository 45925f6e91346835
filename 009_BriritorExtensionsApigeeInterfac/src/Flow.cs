using System.Xml.Serialization;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// A conditional flow of a proxy endpoint: one operation of the API proxy.
    /// </summary>
    public class Flow
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        public string Condition { get; set; }
        public string Description { get; set; }
    }
}
