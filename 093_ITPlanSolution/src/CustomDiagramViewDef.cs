/*
 * Holds one named custom diagram view, made of queries, indicator rules, filter rules and view
 * items plus an indicator fill policy, and round-trips it through XML. ReadXml takes attributes
 * from the start element and then walks the child elements. It hands each recognised child to a
 * fresh object's own ReadXml, which consumes that child's subtree, and it stops at the matching
 * end tag. WriteXml emits the same element with the child collections in a fixed order. Reading
 * dispatches on tag name, so that order does not have to match when the XML is read back.
 */
using System;
using System.Xml;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	public class CustomDiagramViewDef : INameable, IAlfaXmlSerializable
    {
		public const string XMLTAG = "CustomDiagramViewDef" ;

		// Data members ...
        public string Name { get; set; } = "";
        /// <summary>
        /// Each collection is created up front, so ReadXml can add to it and WriteXml can enumerate
        /// it without null checks. Reading only appends to these collections and never clears them.
        /// </summary>
        public ReportQueryDefArray Queries { get; set; } = new ReportQueryDefArray();
        public NameableObjectArray IndicatorRules { get; set; } = new NameableObjectArray();
        public NameableObjectArray FilterRules { get; set; } = new NameableObjectArray();
        public NameableObjectArray Items { get; set; } = new NameableObjectArray();

        /// <summary>
        /// There is no initializer, so this holds the enum's zero value until it is set or read.
        /// </summary>
        public IndicatorFillPolicy IndicatorFillPolicy { get; set; }

        #region IAlfaXmlSerializable implementation ...

        public string XmlElementTag { get { return XMLTAG; } }

        public void ReadXml(XmlReader reader)
        {
            // read the attributes
            for( int i = 0; i < reader.AttributeCount; i++ )
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    Name = reader.Value;
                }
                else if( reader.Name == "IndicatorFillPolicy" &&
                        Enum.TryParse( reader.Value, out IndicatorFillPolicy pol ))
                {
                    // Enum.TryParse accepts the name that WriteXml produces through ToString. A
                    // value that fails to parse is ignored, and the previous policy stays.
                    IndicatorFillPolicy = pol;
                }
            }

            // MoveToAttribute leaves the reader on an attribute node, where IsEmptyElement is
            // false. Moving back to the element lets the check below see a self-closing tag.
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;

            while (reader.Read())
            {
                // Note: when the routine is called the current reader pos is on the starting element.
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element: // The node is an element.
                        if (reader.Name == "Query")
                        {
                            ReportQueryDef r = new ReportQueryDef();
                            r.ReadXml(reader);
                            Queries.Add(r);
                        }
                        else if (reader.Name == "IndicatorRule")
                        {
                            ReportIndicatorRule r = new ReportIndicatorRule();
                            r.ReadXml(reader);
                            IndicatorRules.Add(r);
                        }
                        else if (reader.Name == "FilterRule")
                        {
                            CustomDiagramViewFilterRule r = new CustomDiagramViewFilterRule();
                            r.ReadXml(reader);
                            FilterRules.Add(r);
                        }
                        else if (reader.Name == "ViewItem")
                        {
                            CustomDiagramViewItem r = new CustomDiagramViewItem();
                            r.ReadXml(reader);
                            Items.Add(r);
                        }
                        break;
                    // for an end element we do not have to worry, since we return from the initializing point only, hence this is fine.
                    case XmlNodeType.EndElement:
                        // Only the view's own closing tag ends the loop. End tags of unrecognised
                        // children just fall through, for example </Foo> after an ignored <Foo>.
                        if (reader.Name == XMLTAG) return;
                        break;
                } // switch
            } // while
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            // write the attributes
            if (!string.IsNullOrEmpty(Name))
                writer.WriteAttributeString("Name", Name);
            // This is written even when it holds the default, so every element WriteXml produces
            // carries a policy attribute.
            writer.WriteAttributeString("IndicatorFillPolicy", IndicatorFillPolicy.ToString());

            // write the actual data
            foreach (Object o in Queries)
                ((ReportQueryDef)o).WriteXml(writer);

            foreach (CustomDiagramViewFilterRule r in FilterRules.Cast<CustomDiagramViewFilterRule>())
                r.WriteXml(writer);
            foreach (ReportIndicatorRule r in IndicatorRules.Cast<ReportIndicatorRule>())
                    r.WriteXml(writer);

            foreach (CustomDiagramViewItem r in Items.Cast<CustomDiagramViewItem>())
                r.WriteXml(writer);

            writer.WriteEndElement();
        }

        #endregion
    }
}
