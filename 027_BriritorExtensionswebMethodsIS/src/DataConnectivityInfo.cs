/*
 * Holds the DataConnection elements nested in the XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.webMethodsIS
{
    public class DataConnectivityInfo
    {
        /// <summary>
        /// Repeated DataConnection elements map straight to the list, with no wrapper element.
        /// </summary>
        [XmlElement("DataConnection")]
        public List<DataConnection> dataConnection { get; set; }
    }
}
