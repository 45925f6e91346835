using System;
using System.Collections.Generic;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// A named list of view-map entries, held by a view scheme (and, merged from all schemes, by
    /// the view manager): it redirects the names of views, selectors, pictures ... to others.
    /// </summary>
    [Serializable]
    public class AlfaViewMap : List<AlfaViewMapEntry>, IAlfaXmlSerializable
    {
        public const string XMLTAG = "AlfaViewMap";
        public string XmlElementTag { get { return XMLTAG; } }

        private string name = "";

        public AlfaViewMap()
        {
        }

        public AlfaViewMap(string aName)
        {
            Name = aName;
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        /// <summary>
        /// The first entry that maps the given kind and name (ignoring case); null when there is
        /// none.
        /// </summary>
        public AlfaViewMapEntry GetViewMapEntry(string aType, string aName)
        {
            return Find(e => e != null && e.Matches(aType, aName));
        }

        /// <summary>
        /// Adds the entries of another map whose kind and name this map does not map yet, so the
        /// entries already held win.
        /// </summary>
        public void Merge(AlfaViewMap aMap)
        {
            if (aMap == null)
                return;
            foreach (AlfaViewMapEntry entry in aMap)
            {
                if (entry != null && GetViewMapEntry(entry.Type, entry.Name) == null)
                    Add(entry);
            }
        }

        public void ReadXml(XmlReader reader)
        {
            Clear();
            name = reader.GetAttribute("Name") ?? "";
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == AlfaViewMapEntry.XMLTAG)
                    {
                        AlfaViewMapEntry entry = new AlfaViewMapEntry();
                        entry.ReadXml(reader);
                        Add(entry);
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Name", name);
            for (int i = 0; i < Count; i++)
                this[i].WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        public override string ToString()
        {
            return name;
        }
    }
}
