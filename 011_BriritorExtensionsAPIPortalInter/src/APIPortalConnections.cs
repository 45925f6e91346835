/*
 * Wraps the repeated APIPortalConnection elements into a list, with no extra wrapper element per
 * item.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "APIPortalConnections")]
    public class APIPortalConnections
    {
        [XmlElement(ElementName = "APIPortalConnection")]
        public List<APIPortalConnection> APIPortalConnection { get; set; }
    }
}
