using System.Xml.Serialization;

namespace Briritor.Extensions.webMethodsIS
{
    /// <summary>
    /// The webMethods Integration Server configuration (XML object webMethodsISConfig): its server
    /// connections.
    /// </summary>
    [XmlRoot("webMethodsISConfig")]
    public class webMethodsISConfig
    {
        [XmlElement("webMethodsISConnections")]
        public webMethodsISConnections wMISConnections { get; set; }
    }
}
