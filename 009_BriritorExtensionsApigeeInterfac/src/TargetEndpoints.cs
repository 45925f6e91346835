/*
 * Maps the TargetEndpoints element so that its TargetEndpoint child is read as one string.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Xml.Linq;

namespace Briritor.Extensions.ApigeeInterface
{
    [XmlRoot(ElementName = "TargetEndpoints")]
    public class TargetEndpoints
    {
        [XmlElement(ElementName = "TargetEndpoint")]
        public string TargetEndpoint { get; set; }
    }

}
