/*
 * Describes the main proxy setting: url, user, password and domain attributes, plus an optional
 * AdditionalProxies child that holds one further proxy.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.APIGatewayInterface.Config.Models
{
    [XmlRoot(ElementName = "Proxy")]
    public class Proxy
    {

        [XmlElement(ElementName = "AdditionalProxies")]
        public AdditionalProxies AdditionalProxies { get; set; }

        [XmlAttribute(AttributeName = "url")]
        public string Url { get; set; }

        [XmlAttribute(AttributeName = "user")]
        public string User { get; set; }

        [XmlAttribute(AttributeName = "password")]
        public string Password { get; set; }

        [XmlAttribute(AttributeName = "domain")]
        public string Domain { get; set; }


    }
}
