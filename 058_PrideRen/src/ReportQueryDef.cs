using System;
using System.Xml;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// A named report query (e.g. the root query of a cards view), stored as a "Query" element
    /// with a Name attribute and the query text as CDATA. Inferred from CardsViewReportDef, which
    /// reads it when it meets a "Query" element, and from the designers, which copy its Name.
    /// </summary>
    public class ReportQueryDef : IReportQuery, IAlfaXmlSerializable, INameable
    {
        public const string XMLTAG = "Query";

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        public string Name { get; set; } = String.Empty;

        public string Query { get; set; } = String.Empty;

        /// <summary>The query text as the native SQL editor shows it; stored trimmed.</summary>
        public string NativeSqlEditor
        {
            get { return Query; }
            set { Query = (value ?? String.Empty).Trim(); }
        }

        /// <summary>The query text as the AQL editor shows it; stored trimmed.</summary>
        public string AQLEditor
        {
            get { return Query; }
            set { Query = (value ?? String.Empty).Trim(); }
        }

        /// <summary>
        /// Reads the Name attribute and the CDATA (or text) content of the current "Query" element,
        /// up to its end tag; an empty element leaves the query text unchanged.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            string name = reader.GetAttribute("Name");
            if (name != null)
                Name = name;
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.CDATA:
                    case XmlNodeType.Text:
                        Query = reader.Value;
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>Writes the "Query" element that <see cref="ReadXml"/> reads back.</summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XmlElementTag);
            if (!String.IsNullOrEmpty(Name))
                writer.WriteAttributeString("Name", Name);
            if (!String.IsNullOrEmpty(Query))
                writer.WriteCData(Query);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return String.IsNullOrEmpty(Name) ? XMLTAG : Name;
        }
    }
}
