/*
 * Maps the Resources element to a single Resource child read as a string.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.ApigeeInterface
{


    [XmlRoot(ElementName = "Resources")]
    public class Resources
    {
        [XmlElement(ElementName = "Resource")]
        public string Resource { get; set; }
    }

}
