/*
 * Maps the ProxyEndpoints element to a single ProxyEndpoint child read as a string.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.ApigeeInterface
{
    [XmlRoot(ElementName = "ProxyEndpoints")]
    public class ProxyEndpoints
    {
        [XmlElement(ElementName = "ProxyEndpoint")]
        public string ProxyEndpoint { get; set; }
    }

}
