/*
 * Describes an extra proxy entry with a name, URL, user, password and domain, mapped to XML
 * attributes. AdditionalProxies wraps exactly one such entry, not a list.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.APIGatewayInterface.Config.Models
{
    [XmlRoot(ElementName = "AdditionalProxy")]
    public class AdditionalProxy
    {

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "url")]
        public string Url { get; set; }

        [XmlAttribute(AttributeName = "user")]
        public string User { get; set; }

        [XmlAttribute(AttributeName = "password")]
        public string Password { get; set; }

        [XmlAttribute(AttributeName = "domain")]
        public string Domain { get; set; }


    }

    [XmlRoot(ElementName = "AdditionalProxies")]
    public class AdditionalProxies
    {

        /// <summary>
        /// A single property, so this wrapper holds at most one AdditionalProxy.
        /// </summary>
        [XmlElement(ElementName = "AdditionalProxy")]
        public AdditionalProxy AdditionalProxy { get; set; }

    }
}
