/*
 * Describes a DataExport element that has no attributes or children.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.APIGatewayInterface.Config.Models
{
    [XmlRoot(ElementName = "DataExport")]
    public class DataExport
    {

    }
}
