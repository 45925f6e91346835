/*
 * Wraps DataConnectivityInfo. When either of them is absent, GetConfig skips data connection
 * filtering.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "DataImport")]
    public class DataImport
    {
        [XmlElement(ElementName = "DataConnectivityInfo")]
        public DataConnectivityInfo DataConnectivityInfo { get; set; }
    }
}
