/*
 * Maps the ConfigurationVersion element, reading its major and minor version attributes as strings
 * for APIProxy.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.ApigeeInterface
{

    [XmlRoot(ElementName = "ConfigurationVersion")]
    public class ConfigurationVersion
    {
        [XmlAttribute(AttributeName = "majorVersion")]
        public string MajorVersion { get; set; }
        [XmlAttribute(AttributeName = "minorVersion")]
        public string MinorVersion { get; set; }
    }

}
