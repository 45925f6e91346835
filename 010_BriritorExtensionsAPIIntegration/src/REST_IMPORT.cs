/*
 * XML serialization root named REST_IMPORT whose resources are DataTables, each written as a
 * REST_IMPORT element.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIIntegration
{
    [XmlRootAttribute(ElementName = "REST_IMPORT")]
    public class REST_IMPORT
    {

        [XmlElement("REST_IMPORT")]
        public List<DataTable> Resources { get; set; }
    }
}
