/*
 * XML-serialisable data connection known only by its name.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.webMethodsIS
{
    public class DataConnection
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }
}
