/*
 * A use case read from XML attributes. Its Active flag, true when the attribute is absent, sets
 * Active_RT on the item with the same name.
 */
using System.Xml;
using System.Xml.Serialization;

namespace AlfaCore.Licensing
{

    public class UseCase
    {

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; } = "";

        [XmlAttribute(AttributeName = "Active")]
        public bool Active { get; set; } = true;

        public override string ToString()
        {
            return $"{Name} ({Active})";
        }
    }
}
