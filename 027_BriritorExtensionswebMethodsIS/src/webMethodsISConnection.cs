using System.Xml.Serialization;

namespace Briritor.Extensions.webMethodsIS
{
    /// <summary>
    /// One Integration Server connection and the data connections it imports.
    /// </summary>
    public class webMethodsISConnection
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlElement("DataImport")]
        public DataImport dataImport { get; set; }
    }
}
