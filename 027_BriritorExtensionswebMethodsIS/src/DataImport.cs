/*
 * XML-serialisable element that wraps the DataConnectivityInfo of an import.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.webMethodsIS
{
    public class DataImport
    {
        [XmlElement("DataConnectivityInfo")]
        public DataConnectivityInfo dataConnectivityInfo { get; set; }
    }
}
