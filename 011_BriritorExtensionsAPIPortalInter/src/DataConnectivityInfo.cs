/*
 * Holds the DataConnection list that GetConfig filters in place to the names given in an execution
 * instruction.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "DataConnectivityInfo")]
    public class DataConnectivityInfo
    {
        [XmlElement(ElementName = "DataConnection")]
        public List<DataConnection> DataConnection { get; set; }
    }
}
