/*
 * Holds the list of data connections of one Cumulocity connection, nested under a
 * DataConnectivityInfo element in XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    [XmlRoot(ElementName = "DataConnectivityInfo")]
    public class DataConnectivityInfo
    {
        [XmlElement("DataConnection")]
        public List<DataConnection> DataConnection { get; set; } = new List<DataConnection>();
    }
}
