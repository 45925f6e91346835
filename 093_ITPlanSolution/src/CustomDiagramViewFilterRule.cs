/*
 * Describes one filter rule of a diagram view: a view control, a class name, a data set column and
 * a comparison operator, all stored as attributes of a single FilterRule element. ReadXml takes
 * the attributes and then skips any content up to the closing FilterRule tag. WriteXml writes the
 * non-empty strings and always writes the operator.
 */
using System;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class CustomDiagramViewFilterRule : INameable, IAlfaXmlSerializable
    {
        /// <summary>
        /// The explicit values start at 1, so the enum's zero value has no name. The property below
        /// sets Equals as its default explicitly.
        /// </summary>
        public enum ComparisonOperator
        {
            Equals = 1,
            LessThan = 2,
            GreaterThan = 3,
            LessThanOrEqual = 4,
            GreaterThanOrEqual = 5,
            In = 6
        } ;

        public const string XMLTAG = "FilterRule";

        // Data members ...
        public string Name { get; set; } = "";
        public string Control { get; set; } = "";
        public ComparisonOperator Operator { get; set; } = ComparisonOperator.Equals;
        public AlfaValue Value { get; set; }
        public string Column { get; set; } = "";
        public string ClassName { get; set; } = "";

        #region IAlfaXmlSerializable implementation ...
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }
        public void ReadXml(XmlReader reader)
        {
            // read the attributes
            for( int i = 0; i < reader.AttributeCount; i ++ )
            {
                reader.MoveToAttribute(i);
                string attrName = reader.Name;
                switch (attrName)
                {
                    case "Name": Name = reader.Value;
                        break;
                    case "ClassName": ClassName = reader.Value;
                        break;
                    case "Control": Control = reader.Value;
                        break;
                    case "Column": Column = reader.Value;
                        break;
                    case "Operator":
                        // This matches the names written by Operator.ToString(), for example
                        // "GreaterThanOrEqual". A value that fails to parse leaves Operator
                        // unchanged, which is Equals for a new rule.
                        if (Enum.TryParse(reader.Value,
                            out ComparisonOperator theRule))
                        {
                            Operator = theRule;
                        }
                        break;
                }
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement) return;

            // The element's content carries no data. This loop only advances the reader past it,
            // so the caller continues after </FilterRule>.
            while (reader.Read())
            {
                // Note: when the routine is called the current reader pos is on the starting element.
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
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
            if (!string.IsNullOrEmpty(ClassName))
                writer.WriteAttributeString("ClassName", ClassName);
            if (!string.IsNullOrEmpty(Control))
                writer.WriteAttributeString("Control", Control);
            if (!string.IsNullOrEmpty(Column))
                    writer.WriteAttributeString("Column", Column);
            writer.WriteAttributeString("Operator", Operator.ToString() );

            writer.WriteEndElement();
        }
        #endregion
    }
}
