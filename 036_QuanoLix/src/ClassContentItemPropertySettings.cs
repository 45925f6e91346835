/*
 * Stores one Name value and serializes it to and from XML under the CCIPS element, counting as
 * empty whenever Name is empty or null.
 */
using QuanoLix.Utilities;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QuanoLix
{
    //--------------------------------------------------------------------------------
    public class ClassContentItemPropertySettings : IAlfaXmlSerializable
    {
        public const string XMLTAG = "CCIPS";
        public string XmlElementTag { get { return XMLTAG; } }
        public bool IsEmpty { get { return Name.IsEmptyOrNull(); } }
        /// <summary>
        /// Starts as an empty string, so a new instance reports IsEmpty until a name is assigned.
        /// </summary>
        public string Name { get; set; } = "";
        //--------------------------------------------------------------------------------
        public void ReadXml(XmlReader xmlReader)
        {
            Name = xmlReader.GetString("Name");
        }
        //--------------------------------------------------------------------------------
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Name is written inside the CCIPS element opened here and closed by the end call
            // below.
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteString("Name", Name, false);
            xmlWriter.WriteEndElement();
        }
    }
}
