using System.Diagnostics.CodeAnalysis;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;

namespace ITPlanSolution
{
    /// <summary>
    /// Allows to specify, for a given grid, which columns are used to maintain connectors.
    /// </summary>
    /// <datatype type="class"/>
    /// <isserializable xml="Yes, All Public Fields"/>
    /// <xmldata>
    /// <memberselements>
        /// <uidefaults>
    ///       <field name="StartRefColumn" t="String"/>
    ///       <field name="EndRefColumn" t="String"/>
    ///       <field name="LineStyleColumn" t="String"/>
    ///       <field name="WeightColumn" t="String"/>
    ///       <field name="LineColorColumn" t="String"/>
    ///       <field name="StartArrowStyleColumn" t="String"/>
    ///       <field name="EndArrowStyleColumn" t="String"/>
    ///       <field name="TooltipColumn" t="String"/>
    ///       <field name="LinkRefColumn" t="String"/>
    ///       <field name="ViewColumn" t="String"/>
    ///       <field name="LegendGroupColumn" t="String"/>
    ///       <field name="LegendTextColumn" t="String"/>
    ///       <field name="StartCellNameColumn" t="String"/>
    ///       <field name="EndCellNameColumn" t="String"/>
    ///       <field name="TextColumn" t="String"/>
    ///        <field name="TextColorColumn" t="String"/>
    ///       <field name="TextBackColorColumn" t="String"/>
    ///       <field name="LegendTextColorColumn" t="String"/>
    ///       <field name="LegendBackColorColumn" t="String"/>
    ///       <field name="LegendBorderColorColumn" t="String"/>
    ///       <field name="TextBorderColorColumn" t="String"/>
    ///  </uidefaults>
    ///       <conditions>
    ///           <condition name="Simple">
    ///                  <field name="StartRefColumn" t="String"/>
    ///                  <field name="EndRefColumn" t="String"/>
    ///                  <field name="LineStyleColumn" t="String"/>
    ///                  <field name="WeightColumn" t="String"/>
    ///                  <field name="LineColorColumn" t="String"/>
    ///                  <field name="StartArrowStyleColumn" t="String"/>
    ///                  <field name="EndArrowStyleColumn" t="String"/>
    ///                  <field name="TooltipColumn" t="String"/>
    ///                  <field name="LinkRefColumn" t="String"/>
    ///                  <field name="ViewColumn" t="String"/>
    ///                  <field name="LegendGroupColumn" t="String"/>
    ///                  <field name="LegendTextColumn" t="String"/>
    ///                  <field name="StartCellNameColumn" t="String"/>
    ///                  <field name="EndCellNameColumn" t="String"/>
    ///                  <field name="TextColumn" t="String"/>
    ///                  <field name="TextColorColumn" t="String"/>
    ///                  <field name="TextBackColorColumn" t="String"/>
    ///                  <field name="LegendTextColorColumn" t="String"/>
    ///                  <field name="LegendBackColorColumn" t="String"/>
    ///                  <field name="LegendBorderColorColumn" t="String"/>
    ///                  <field name="TextBorderColorColumn" t="String"/>
    ///           </condition>
    ///      </conditions>
    /// </memberselements>
    /// </xmldata>
    public class GridReportConnectorFieldsDef : IAlfaXmlSerializable
    {
        /// <summary>
        /// The xml tag.
        /// </summary>
        public const string XMLTAG = "GridReportConnectorFieldsDef";
        /// <summary>
        /// Xml tag.
        /// </summary>
        public string XmlElementTag => XMLTAG;

        /// <summary>
        /// Gets or sets the column holding the connector's start reference.
        /// </summary>
        public string StartRefColumn { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the column holding the connector's end reference.
        /// </summary>
        public string EndRefColumn { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the column holding the line style.
        /// </summary>
        public string LineStyleColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the line weight.
        /// </summary>
        public string WeightColumn { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the column holding the line color.
        /// </summary>
        public string LineColorColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the start arrow style.
        /// </summary>
        public string StartArrowStyleColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the end arrow style.
        /// </summary>
        public string EndArrowStyleColumn { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the column holding the tooltip.
        /// </summary>
        public string TooltipColumn { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the column holding the link reference.
        /// </summary>
        public string LinkRefColumn { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the column holding the view.
        /// </summary>
        public string ViewColumn { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the column holding the legend group.
        /// </summary>
        public string LegendGroupColumn { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the column holding the legend text.
        /// </summary>
        public string LegendTextColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the start cell name.
        /// </summary>
        public string StartCellNameColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the end cell name.
        /// </summary>
        public string EndCellNameColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the connector text.
        /// </summary>
        public string TextColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the text color.
        /// </summary>
        public string TextColorColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the text background color.
        /// </summary>
        public string TextBackColorColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the legend text color.
        /// </summary>
        public string LegendTextColorColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the legend background color.
        /// </summary>
        public string LegendBackColorColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the legend border color.
        /// </summary>
        public string LegendBorderColorColumn { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the column holding the text border color.
        /// </summary>
        public string TextBorderColorColumn { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridReportConnectorFieldsDef"/> class.
        /// </summary>
        public GridReportConnectorFieldsDef()
        { }

        /// <summary>
        /// Read from xml stream.
        /// </summary>
        /// <param name="reader">The XmlReader.</param>
        [SuppressMessage("Style", "IDE0010:Add missing cases", Justification = "This serialization module acts just on the relevant tags")]
        public void ReadXml(XmlReader reader)
        {
            // Only the attributes of the current element are read, and the reader is left on the
            // last attribute rather than moved back to the element. A property whose attribute is
            // missing keeps its current value, which is string.Empty on a fresh instance. The
            // method never advances past the element, so any caller that reads a following sibling
            // has to move the reader on itself.
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                // MoveToAttribute(i) sets Name and Value to that attribute. Without it, Name would
                // still be the element tag and no case would ever match.
                reader.MoveToAttribute(i);
                // Names are compared exactly and with case sensitivity, so each case label must
                // match the name used in WriteXml. If one side is renamed alone, that setting is
                // silently dropped when it is read back. Attributes with unknown names are
                // ignored, and if an attribute occurs twice, the later one wins.
                switch (reader.Name)
                {
                    // An attribute that is present but empty still overwrites the property with an
                    // empty string. On a fresh instance this is the same as the default.
                    case "StartRefColumn":
                        this.StartRefColumn = reader.Value;
                        break;
                    case "EndRefColumn":
                        this.EndRefColumn = reader.Value;
                        break;
                    case "LineStyleColumn":
                        LineStyleColumn = reader.Value;
                        break;
                    case "WeightColumn":
                        WeightColumn = reader.Value;
                        break;
                    case "LineColorColumn":
                        LineColorColumn = reader.Value;
                        break;
                    case "StartArrowStyleColumn":
                        StartArrowStyleColumn = reader.Value;
                        break;
                    case "EndArrowStyleColumn":
                        EndArrowStyleColumn = reader.Value;
                        break;
                    case "TooltipColumn":
                        TooltipColumn = reader.Value;
                        break;
                    case "LinkRefColumn":
                        LinkRefColumn = reader.Value;
                        break;
                    case "ViewColumn":
                        ViewColumn = reader.Value;
                        break;
                    case "LegendGroupColumn":
                        LegendGroupColumn = reader.Value;
                        break;
                    case "LegendTextColumn":
                        LegendTextColumn = reader.Value;
                        break;
                    case "StartCellNameColumn":
                        StartCellNameColumn = reader.Value;
                        break;
                    case "EndCellNameColumn":
                        EndCellNameColumn = reader.Value;
                        break;
                    case "TextColumn":
                        TextColumn = reader.Value;
                        break;
                    case "TextColorColumn":
                        TextColorColumn = reader.Value;
                        break;
                    case "TextBackColorColumn":
                        TextBackColorColumn = reader.Value;
                        break;
                    case "LegendTextColorColumn":
                        LegendTextColorColumn = reader.Value;
                        break;
                    case "LegendBackColorColumn":
                        LegendBackColorColumn = reader.Value;
                        break;
                    case "LegendBorderColorColumn":
                        LegendBorderColorColumn = reader.Value;
                        break;
                    case "TextBorderColorColumn":
                        TextBorderColorColumn = reader.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Write to xml stream.
        /// </summary>
        /// <param name="xmlWriter">The AlfaXmlWriter.</param>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // The properties are written as attributes of one element named XMLTAG. All
            // WriteAttributeString calls must come before WriteEndElement, because attributes
            // cannot be written once the element is closed.
            xmlWriter.WriteStartElement(XMLTAG);
            // Only settings with content are written, so an unset column leaves no attribute in
            // the output. When read back, a missing attribute leaves the property at its default,
            // which gives the same result as an empty one. For example, if only StartRefColumn is
            // "A" and EndRefColumn is "B", the output holds just those two attributes.
            if (this.StartRefColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("StartRefColumn", this.StartRefColumn);
            }
            if (this.EndRefColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("EndRefColumn", this.EndRefColumn);
            }
            // The order of the attributes here has no effect on reading, since ReadXml looks them
            // up by name and not by position.
            if (this.LineStyleColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("LineStyleColumn", this.LineStyleColumn);
            }
            if (this.WeightColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("WeightColumn", this.WeightColumn);
            }
            if (this.LineColorColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("LineColorColumn", this.LineColorColumn);
            }
            if (this.StartArrowStyleColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("StartArrowStyleColumn", this.StartArrowStyleColumn);
            }
            if (this.EndArrowStyleColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("EndArrowStyleColumn", this.EndArrowStyleColumn);
            }
            if (this.TooltipColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("TooltipColumn", this.TooltipColumn);
            }
            if (this.LinkRefColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("LinkRefColumn", this.LinkRefColumn);
            }
            if (this.ViewColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("ViewColumn", this.ViewColumn);
            }
            if (this.LegendGroupColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("LegendGroupColumn", this.LegendGroupColumn);
            }
            if (this.LegendTextColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("LegendTextColumn", this.LegendTextColumn);
            }
            if (this.StartCellNameColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("StartCellNameColumn", this.StartCellNameColumn);
            }
            if (this.EndCellNameColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("EndCellNameColumn", this.EndCellNameColumn);
            }
            if (this.TextColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("TextColumn", this.TextColumn);
            }
            if (this.TextColorColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("TextColorColumn", this.TextColorColumn);
            }
            if (this.TextBackColorColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("TextBackColorColumn", this.TextBackColorColumn);
            }
            if (this.LegendTextColorColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("LegendTextColorColumn", this.LegendTextColorColumn);
            }
            if (this.LegendBackColorColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("LegendBackColorColumn", this.LegendBackColorColumn);
            }
            if (this.LegendBorderColorColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("LegendBorderColorColumn", this.LegendBorderColorColumn);
            }
            // TextBorderColorColumn is written last, after the legend colours, in the same order
            // as the property list. Any new property needs both a guarded write here and a
            // matching case in ReadXml; otherwise it will not survive a round trip.
            if (this.TextBorderColorColumn.HasContent())
            {
                xmlWriter.WriteAttributeString("TextBorderColorColumn", this.TextBorderColorColumn);
            }
            
            // If every property is empty, this still writes an empty element, so the definition is
            // kept even when it holds no settings.
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Just for xml serialization.
        /// </summary>
        /// <returns>Empty string.</returns>
        public override string ToString()
        {
            // This always returns an empty string, whatever the settings are, so the text form of
            // this object never shows which columns are set.
            return string.Empty;
        }
    }
}
