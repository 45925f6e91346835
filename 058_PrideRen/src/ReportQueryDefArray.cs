using System;
using System.Xml;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// The named queries of a report definition (lane, diagram list, aspect indicators ...), in the
    /// order they are written; the designers give new queries a name unique in the array and show
    /// it as a group of nameable objects (NameableObjectArray).
    /// </summary>
    public class ReportQueryDefArray : NameableObjectArray
    {
        public new ReportQueryDef this[int index]
        {
            get { return (ReportQueryDef)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Adds the "Query" children of the current group element, in document order, to the array
        /// and returns at the group's end tag; other children are skipped, an empty group adds nothing.
        /// </summary>
        public static void ReadQueryListXml(XmlReader reader, ReportQueryDefArray queries)
        {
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
                        return;
                }
            }
        }
    }
}
