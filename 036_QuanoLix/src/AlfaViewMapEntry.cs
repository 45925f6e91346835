/*
 * Holds one kind, name and target, all kept non-null, and matches lookups on kind and name while
 * ignoring case. The entry round-trips through XML as the three attributes of one element. ReadXml
 * sets the fields directly and stops on the entry's own end tag, or on the element itself when it
 * is empty, so a parent loop reading siblings can go on from there.
 */
using System;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// One entry of a view map: redirects the object of a kind ("View", "Selector", "Picture" ...)
    /// and name to a target name.
    /// </summary>
    [Serializable]
    public class AlfaViewMapEntry : IAlfaMap, IAlfaXmlSerializable
    {
        public const string XMLTAG = "AlfaViewMapEntry";
        public string XmlElementTag { get { return XMLTAG; } }

        private string type = "";
        private string name = "";
        private string target = "";

        public AlfaViewMapEntry()
        {
        }

        public AlfaViewMapEntry(string aType, string aName, string aTarget)
        {
            Type = aType;
            Name = aName;
            Target = aTarget;
        }

        public string Type
        {
            get { return type; }
            // Null becomes "", so Matches, WriteXml and ToString never see null.
            set { type = value ?? ""; }
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public string Target
        {
            get { return target; }
            set { target = value ?? ""; }
        }

        /// <summary>True when the entry maps the given kind and name (both ignoring case).</summary>
        public bool Matches(string aType, string aName)
        {
            // Since the fields are never null, a null argument never matches, not even an empty
            // field.
            return string.Equals(type, aType, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(name, aName, StringComparison.InvariantCultureIgnoreCase);
        }

        public void ReadXml(XmlReader reader)
        {
            type = reader.GetAttribute("Type") ?? "";
            name = reader.GetAttribute("Name") ?? "";
            target = reader.GetAttribute("Target") ?? "";
            // IsEmptyElement is only meaningful on the element node, so the reader goes back there
            // first.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // Skips any content up to the end of the entry.
            int depth = reader.Depth;
            while (reader.Read())
            {
                // A nested child's end tag has a greater depth, so only the entry's own end tag
                // ends the loop.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Type", type);
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Target", target);
            xmlWriter.WriteEndElement();
        }

        public override string ToString()
        {
            return type + ":" + name + " -> " + target;
        }
    }
}
