/*
 * Carries one class entry of a TreeMap report to and from XML. ReadXml sets the four string
 * properties from the element's attributes, then walks the element's children and appends a
 * ReportQueryDef for each Query element. WriteXml writes the same element back, attributes first
 * and then the queries in list order.
 */
using System;
using System.Collections;
using System.Xml;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Per-class entry of a TreeMap report: the class (with stereotype) it applies to, the icon and
    /// the diagram item template of its nodes, the parameter name passed to its queries and the
    /// queries that read its child nodes. Stored as a "ClassEntry" element holding "Query" children.
    /// </summary>
    public class ReportClassEntry : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ClassEntry";

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        public string ClassName { get; set; } = "";
        public string Picture { get; set; } = "";
        public string ParamName { get; set; } = "";
        public string ShapeTemplate { get; set; } = "";

        /// <summary>
        /// The list is created once and never replaced; ReadXml appends to it without clearing it,
        /// so an entry that already holds queries keeps them.
        /// </summary>
        private NameableObjectArray queries = new NameableObjectArray();
        /// <summary>Queries of this entry (ReportQueryDef items).</summary>
        public NameableObjectArray Queries { get { return queries; } }

        public ReportClassEntry()
        {
        }

        //------------------------------- XML serialization -------------------------------

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            // A missing attribute leaves the property as it was, so on a new entry it stays the
            // empty-string default.
            string val = reader.GetAttribute("ClassName");
            if (val != null) this.ClassName = val;
            val = reader.GetAttribute("Picture");
            if (val != null) this.Picture = val;
            val = reader.GetAttribute("ParamName");
            if (val != null) this.ParamName = val;
            val = reader.GetAttribute("ShapeTemplate");
            if (val != null) this.ShapeTemplate = val;
            reader.MoveToElement();
            // This is checked on the element node itself. A self-closing ClassEntry has no
            // children, and reading on would run past the element.
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == ReportQueryDef.XMLTAG)
                        {
                            ReportQueryDef query = new ReportQueryDef();
                            query.ReadXml(reader);
                            queries.Add(query);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the entry's own end tag ends the loop, so the end tag of a skipped
                        // child, such as a Note element, does not stop it early.
                        if (reader.Name == XMLTAG)
                            return;
                        break;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            // ClassName is always written, empty or not. The other three are written only when
            // set, and ReadXml turns their absence back into empty strings on a new entry.
            writer.WriteAttributeString("ClassName", ClassName ?? "");
            if (!String.IsNullOrEmpty(Picture))
                writer.WriteAttributeString("Picture", Picture);
            if (!String.IsNullOrEmpty(ParamName))
                writer.WriteAttributeString("ParamName", ParamName);
            if (!String.IsNullOrEmpty(ShapeTemplate))
                writer.WriteAttributeString("ShapeTemplate", ShapeTemplate);
            for (int i = 0; i < queries.Count; i++)
                ((ReportQueryDef)queries[i]).WriteXml(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return String.IsNullOrEmpty(ClassName) ? XMLTAG : ClassName;
        }
    }
}
