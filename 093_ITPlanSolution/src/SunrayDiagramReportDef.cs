/*
 * Holds the settings of a sunray diagram report and stores them as XML: sizes, a legend flag,
 * column names, styling strings, six named queries, a label definition and a connectors
 * definition. ReadXml(string) wraps the text in a reader, looks for the element named by XMLTAG
 * and hands it to ReadXml(XmlReader), which reads attributes first and then child elements.
 * WriteXml emits that same element, writing optional strings and queries only when they have
 * content, so reading the output back restores the defaults for anything left out. Each query's
 * Name is the key that ties together stored query elements, their translated captions and
 * SetQueryDef. The template class lists which properties a property grid shows and how they are
 * grouped, and the descriptor binds a definition to that template and opens nested descriptors for
 * the label and connectors objects.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using System;
using System.IO;
using System.Xml;

namespace ITPlanSolution
{
    /// <summary>
    /// Implements IAlfaXmlSerializable. Every property starts with a usable default and is never
    /// null after construction, so WriteXml can dereference the nested objects without checks.
    /// </summary>
    public class SunrayDiagramReportDef : IAlfaXmlSerializable
    {
        /// <summary>
        /// Element name that ReadXml(string) searches for and that WriteXml writes. Changing it
        /// stops previously stored definitions from being found.
        /// </summary>
        public const String XMLTAG = "SunrayDiagramReportDef";

        public string XmlElementTag => XMLTAG;

        /// <summary>
        /// Default 800 stays in effect when the attribute is missing or cannot be parsed, because
        /// the parse failure in ReadXml is caught and ignored.
        /// </summary>
        public int Width { get; set; } = 800;

        public int Height { get; set; } = 600;

        public bool ShowLegend { get; set; } = true;

        /// <summary>
        /// Column-name settings use an empty string to mean "not set". WriteXml omits empty ones,
        /// so after a round trip they come back as the empty default.
        /// </summary>
        public string LabelColName { get; set; } = string.Empty;

        public string TooltipColName { get; set; } = string.Empty;

        public string ViewColName { get; set; } = string.Empty;

        public string BackgroundColorColName { get; set; } = string.Empty;

        public string ForegroundColorColName { get; set; } = string.Empty;

        public string BorderColorColName { get; set; } = string.Empty;

        public string ValueColName { get; set; } = string.Empty;

        public string LegendGroupColName { get; set; } = string.Empty;

        public string LegendTextColName { get; set; } = string.Empty;

        public string ItemSectorRefColName { get; set; } = string.Empty;

        public string ItemAngleColName { get; set; } = string.Empty;

        public string ItemShapeColName { get; set; } = string.Empty;

        public string ItemIconColName { get; set; } = string.Empty;

        public string ItemRadialDistanceColName { get; set; } = string.Empty;

        public string SectorIdColName { get; set; } = string.Empty;

        /// <summary>
        /// Always written by WriteXml. ReadXml replaces the whole object when a matching child
        /// element appears, rather than updating this instance.
        /// </summary>
        public PortfolioReportConnectorsDef ConnectorsDef { get; set; } = new PortfolioReportConnectorsDef();

        /// <summary>
        /// The Name given here is what ReadXml and SetQueryDef switch on to decide which property a
        /// query belongs to. A replacement query must carry the same Name or it will not be routed
        /// back here.
        /// </summary>
        public ReportQueryDef SectorsQuery { get; set; } = new ReportQueryDef() { Name = "SectorsQuery" };

        public ReportQueryDef ShellsQuery { get; set; } = new ReportQueryDef() { Name = "ShellsQuery" };

        public ReportQueryDef ItemsQuery { get; set; } = new ReportQueryDef() { Name = "ItemsQuery" };

        public ReportQueryDef StartPointQuery { get; set; } = new ReportQueryDef() { Name = "StartPointQuery" };

        public ReportQueryDef EndPointQuery { get; set; } = new ReportQueryDef() { Name = "EndPointQuery" };

        public ReportQueryDef ConnectionsQuery { get; set; } = new ReportQueryDef() { Name = "ConnectionsQuery" };

        /// <summary>
        /// Styling values are kept as raw strings. Nothing in this class parses or checks them.
        /// </summary>
        public string BoundaryWeight { get; set; } = string.Empty;

        public string BoundaryLineStyle { get; set; } = string.Empty;

        public string ItemTransperency { get; set; } = string.Empty;

        public string ItemLabelBackgroundColor { get; set; } = string.Empty;

        public string SectorOutsideBoundaryColor { get; set; } = string.Empty;

        /// <summary>
        /// The ItemLabel* columns and ItembelBackgroundColorColumn are read and written as
        /// attributes but are not listed in SunrayDiagramReportTemplate.
        /// </summary>
        public string ItemLabelTextColumn { get; set; } = string.Empty;

        public string ItemLabelForeColorColumn { get; set; } = string.Empty;

        /// <summary>
        /// The attribute name is spelled identically in ReadXml and WriteXml, which is what keeps
        /// this value round-tripping.
        /// </summary>
        public string ItembelBackgroundColorColumn { get; set; } = string.Empty;

        public string ItemLabelBorderColorColumn { get; set; } = string.Empty;

        public string ItemLabelConnectionColorColumn { get; set; } = string.Empty;

        public string ItemLabelHeightColumn { get; set; } = string.Empty;

        public PortfolioReportLabelDef LabelDef { get; set; } = new PortfolioReportLabelDef();

        /// <summary>
        /// Not part of the XML read or written by this class.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Parses a complete XML string. An empty string returns at once and leaves all current
        /// values untouched.
        /// </summary>
        public void ReadXml(string aDef)
        {
            if (aDef == "") return;

            XmlTextReader xmlReader = null;
            StringReader strReader = null;
            try
            {
                strReader = new StringReader(aDef);
                xmlReader = new XmlTextReader(strReader);
                // Walks nodes in document order. Elements with other names are skipped, but Read
                // still descends into them, so the target element is found even when it is nested
                // inside a wrapper.
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // After this call returns, the reader sits on the element's own end
                            // tag (or on the element itself if it was self-closing). The next Read
                            // then moves past it.
                            if (xmlReader.Name == XMLTAG) ReadXml(xmlReader);
                            break;
                        // The first end tag met at this level belongs to an enclosing or wrapper
                        // element, so reading stops there. Only the first XMLTAG element found
                        // before that point is read.
                        case XmlNodeType.EndElement:
                            return;
                    }
                }

            }
            finally
            {
                // Runs on every exit, including the early return inside the loop and any exception
                // thrown by the XML parser.
                if (strReader != null)
                {
                    strReader.Close();
                }
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
            }
        }

        /// <summary>
        /// Precondition: the reader is positioned on the start of the XMLTAG element. Attributes
        /// are visited by index, and names that match no case are ignored.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int attrib = 0; attrib < reader.AttributeCount; attrib++)
            {
                // Moving to an attribute takes the reader off the element node. This is why
                // MoveToElement is called after the loop.
                reader.MoveToAttribute(attrib);

                switch (reader.Name)
                {
                    // Example: Width="1024" sets 1024. Width="abc" makes XmlConvert throw, the
                    // exception is swallowed, and Width keeps its previous value (800 on a new
                    // instance).
                    case "Width":
                        try
                        {
                            this.Width = XmlConvert.ToInt32(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "Height":
                        try
                        {
                            this.Height = XmlConvert.ToInt32(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    // XmlConvert accepts only "true", "false", "1" and "0". For example, "True"
                    // throws here and ShowLegend keeps its previous value.
                    case "ShowLegend":
                        try
                        {
                            this.ShowLegend = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    // String attributes are copied verbatim, and an empty attribute value
                    // overwrites the current value with an empty string.
                    case "LabelColName":
                        this.LabelColName = reader.Value;
                        break;
                    case "TooltipColName":
                        this.TooltipColName = reader.Value;
                        break;
                    case "ViewColName":
                        this.ViewColName = reader.Value;
                        break;
                    case "BackgroundColorColName":
                        this.BackgroundColorColName = reader.Value;
                        break;
                    case "ForegroundColorColName":
                        this.ForegroundColorColName = reader.Value;
                        break;
                    case "BorderColorColName":
                        this.BorderColorColName = reader.Value;
                        break;
                    case "ValueColName":
                        this.ValueColName = reader.Value;
                        break;
                    case "LegendGroupColName":
                        this.LegendGroupColName = reader.Value;
                        break;
                    case "LegendTextColName":
                        this.LegendTextColName = reader.Value;
                        break;
                    case "BoundaryWeight":
                        this.BoundaryWeight = reader.Value;
                        break;
                    case "BoundaryLineStyle":
                        this.BoundaryLineStyle = reader.Value;
                        break;
                    case "ItemTransperency":
                        this.ItemTransperency = reader.Value;
                        break;
                    case "ItemLabelBackgroundColor":
                        this.ItemLabelBackgroundColor = reader.Value;
                        break;
                    case "SectorOutsideBoundaryColor":
                        this.SectorOutsideBoundaryColor = reader.Value;
                        break;
                    case "ItemLabelTextColumn":
                        this.ItemLabelTextColumn = reader.Value;
                        break;
                    case "ItemLabelForeColorColumn":
                        this.ItemLabelForeColorColumn = reader.Value;
                        break;
                    case "ItembelBackgroundColorColumn":
                        this.ItembelBackgroundColorColumn = reader.Value;
                        break;
                    case "ItemLabelBorderColorColumn":
                        this.ItemLabelBorderColorColumn = reader.Value;
                        break;
                    case "ItemLabelConnectionColorColumn":
                        this.ItemLabelConnectionColorColumn = reader.Value;
                        break;
                    case "ItemLabelHeightColumn":
                        this.ItemLabelHeightColumn = reader.Value;
                        break;
                    case "ItemSectorRefColName":
                        this.ItemSectorRefColName = reader.Value;
                        break;
                    case "ItemAngleColName":
                        this.ItemAngleColName = reader.Value;
                        break;
                    case "ItemRadialDistanceColName":
                        this.ItemRadialDistanceColName = reader.Value;
                        break;
                    case "ItemShapeColName":
                        this.ItemShapeColName = reader.Value;
                        break;
                    case "ItemIconColName":
                        this.ItemIconColName = reader.Value;
                        break;
                    case "SectorIdColName":
                        this.SectorIdColName = reader.Value;
                        break;
                }

            }

            // Returns the reader to the element node so that IsEmptyElement describes the element
            // rather than its last attribute.
            reader.MoveToElement();

            // A self-closing element has no children and no end tag. Continuing would consume
            // nodes that belong to siblings or to the parent.
            if (reader.IsEmptyElement) return;

            // Reads child nodes until the first end tag, which is taken as this element's closing
            // tag. Text, comments and unlisted element names are skipped.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // The query is read first and then routed by its Name. If two queries
                            // share a Name, the later one wins. A Name with no match is discarded,
                            // and the default query for that slot stays.
                            case "Query":
                                var newQuery = new ReportQueryDef();
                                newQuery.ReadXml(reader);

                                switch (newQuery.Name)
                                {
                                    case "SectorsQuery":
                                        this.SectorsQuery = newQuery;
                                        break;
                                    case "ShellsQuery":
                                        this.ShellsQuery = newQuery;
                                        break;
                                    case "ItemsQuery":
                                        this.ItemsQuery = newQuery;
                                        break;
                                    case "StartPointQuery":
                                        this.StartPointQuery = newQuery;
                                        break;
                                    case "EndPointQuery":
                                        this.EndPointQuery = newQuery;
                                        break;
                                    case "ConnectionsQuery":
                                        this.ConnectionsQuery = newQuery;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // A new object is filled and assigned, so any setting missing from the
                            // XML takes that new object's default, not the value held before.
                            case "PortfolioReportConnectorsDef":
                                var newCond = new PortfolioReportConnectorsDef();
                                newCond.ReadXml(reader);
                                this.ConnectorsDef = newCond;
                                break;
                            // Handled like the connectors element above: a fresh label definition
                            // replaces the current one.
                            case "PortfolioReportLabelDef":
                                var newLab = new PortfolioReportLabelDef();
                                newLab.ReadXml(reader);
                                this.LabelDef = newLab;
                                break;
                        }

                        break;
                    // Leaves the reader on this element's end tag. The caller's next Read moves
                    // past it.
                    case XmlNodeType.EndElement:
                        return;

                }

            }
        }

        /// <summary>
        /// Writes one XMLTAG element. All attributes come before any child element so they land on
        /// this start tag. Child elements follow in a fixed order: label, queries, connectors.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            // Width, Height and ShowLegend are always written. XmlConvert produces invariant text
            // such as "800" and "true", which ReadXml parses back.
            writer.WriteAttributeString("Width", XmlConvert.ToString(Width));
            writer.WriteAttributeString("Height", XmlConvert.ToString(Height));
            writer.WriteAttributeString("ShowLegend", XmlConvert.ToString(ShowLegend));

            // Each optional string is written only when HasContent holds for it. When an attribute
            // is absent, a later read keeps the empty default.
            if (this.LabelColName.HasContent())
            {
                writer.WriteAttributeString("LabelColName", this.LabelColName);
            }

            if (this.TooltipColName.HasContent())
            {
                writer.WriteAttributeString("TooltipColName", this.TooltipColName);
            }

            if (this.ViewColName.HasContent())
            {
                writer.WriteAttributeString("ViewColName", this.ViewColName);
            }

            if (this.BackgroundColorColName.HasContent())
            {
                writer.WriteAttributeString("BackgroundColorColName", this.BackgroundColorColName);
            }

            if (this.ForegroundColorColName.HasContent())
            {
                writer.WriteAttributeString("ForegroundColorColName", this.ForegroundColorColName);
            }

            if (this.BorderColorColName.HasContent())
            {
                writer.WriteAttributeString("BorderColorColName", this.BorderColorColName);
            }

            if (this.ValueColName.HasContent())
            {
                writer.WriteAttributeString("ValueColName", this.ValueColName);
            }

            if (this.LegendGroupColName.HasContent())
            {
                writer.WriteAttributeString("LegendGroupColName", this.LegendGroupColName);
            }

            if (this.LegendTextColName.HasContent())
            {
                writer.WriteAttributeString("LegendTextColName", this.LegendTextColName);
            }

            if (this.ItemSectorRefColName.HasContent())
            {
                writer.WriteAttributeString("ItemSectorRefColName", this.ItemSectorRefColName);
            }

            if (this.ItemAngleColName.HasContent())
            {
                writer.WriteAttributeString("ItemAngleColName", this.ItemAngleColName);
            }

            if (this.ItemRadialDistanceColName.HasContent())
            {
                writer.WriteAttributeString("ItemRadialDistanceColName", this.ItemRadialDistanceColName);
            }

            if (this.SectorIdColName.HasContent())
            {
                writer.WriteAttributeString("SectorIdColName", this.SectorIdColName);
            }

            if (this.ItemShapeColName.HasContent())
            {
                writer.WriteAttributeString("ItemShapeColName", this.ItemShapeColName);
            }

            if (this.ItemIconColName.HasContent())
            {
                writer.WriteAttributeString("ItemIconColName", this.ItemIconColName);
            }

            if (this.BoundaryWeight.HasContent())
            {
                writer.WriteAttributeString("BoundaryWeight", this.BoundaryWeight);
            }

            if (this.BoundaryLineStyle.HasContent())
            {
                writer.WriteAttributeString("BoundaryLineStyle", this.BoundaryLineStyle);
            }

            if (this.ItemTransperency.HasContent())
            {
                writer.WriteAttributeString("ItemTransperency", this.ItemTransperency);
            }

            if (this.ItemLabelBackgroundColor.HasContent())
            {
                writer.WriteAttributeString("ItemLabelBackgroundColor", this.ItemLabelBackgroundColor);
            }

            if (this.SectorOutsideBoundaryColor.HasContent())
            {
                writer.WriteAttributeString("SectorOutsideBoundaryColor", this.SectorOutsideBoundaryColor);
            }

            if (this.ItemLabelTextColumn.HasContent())
            {
                writer.WriteAttributeString("ItemLabelTextColumn", this.ItemLabelTextColumn);
            }

            if (this.ItemLabelForeColorColumn.HasContent())
            {
                writer.WriteAttributeString("ItemLabelForeColorColumn", this.ItemLabelForeColorColumn);
            }

            if (this.ItembelBackgroundColorColumn.HasContent())
            {
                writer.WriteAttributeString("ItembelBackgroundColorColumn", this.ItembelBackgroundColorColumn);
            }

            if (this.ItemLabelBorderColorColumn.HasContent())
            {
                writer.WriteAttributeString("ItemLabelBorderColorColumn", this.ItemLabelBorderColorColumn);
            }

            if (this.ItemLabelConnectionColorColumn.HasContent())
            {
                writer.WriteAttributeString("ItemLabelConnectionColorColumn", this.ItemLabelConnectionColorColumn);
            }

            if (this.ItemLabelHeightColumn.HasContent())
            {
                writer.WriteAttributeString("ItemLabelHeightColumn", this.ItemLabelHeightColumn);
            }

            // Written unconditionally, unlike the queries that follow.
            this.LabelDef.WriteXml(writer);

            // A query is written only when its Query text has content. On reading, the missing
            // ones keep their named defaults, so Name-based routing still finds them.
            if (this.SectorsQuery.Query.HasContent())  this.SectorsQuery.WriteXml(writer);
            if (this.ShellsQuery.Query.HasContent()) this.ShellsQuery.WriteXml(writer);
            if (this.ItemsQuery.Query.HasContent()) this.ItemsQuery.WriteXml(writer);
            if (this.StartPointQuery.Query.HasContent()) this.StartPointQuery.WriteXml(writer);
            if (this.EndPointQuery.Query.HasContent()) this.EndPointQuery.WriteXml(writer);
            if (this.ConnectionsQuery.Query.HasContent()) this.ConnectionsQuery.WriteXml(writer);

            // Written last so that it follows the query elements inside this element.
            this.ConnectorsDef.WriteXml(writer);

            writer.WriteEndElement();

        }

        /// <summary>
        /// Maps a query's Name to a translated caption, for example "ItemsQuery" to the translation
        /// of "Item Query". Names outside the six listed return an empty string.
        /// </summary>
        public static String GetQueryNodeText(ReportQueryDef aQueryDef)
        {
            switch (aQueryDef.Name)
            {
                case "ItemsQuery":
                    return SolTr.Translate("Item Query");
                case "ShellsQuery":
                    return SolTr.Translate("Shell Query");
                case "SectorsQuery":
                    return SolTr.Translate("Sector Query");
                case "EndPointQuery":
                    return SolTr.Translate("End Point Query");
                case "StartPointQuery":
                    return SolTr.Translate("Start Point Query");
                case "ConnectionsQuery":
                    return SolTr.Translate("Connections Query");
            }

            return string.Empty;
        }

        /// <summary>
        /// Stores a query in the property that matches its Name, using the same six names ReadXml
        /// recognises. An unknown Name changes nothing.
        /// </summary>
        public void SetQueryDef(ReportQueryDef aQueryDef)
        {
            switch (aQueryDef.Name)
            {
                case "ItemsQuery":
                    ItemsQuery = aQueryDef;
                    break;
                case "ShellsQuery":
                    ShellsQuery = aQueryDef;
                    break;
                case "SectorsQuery":
                    SectorsQuery = aQueryDef;
                    break;
                case "EndPointQuery":
                    EndPointQuery = aQueryDef;
                    break;
                case "StartPointQuery":
                    StartPointQuery = aQueryDef;
                    break;
                case "ConnectionsQuery":
                    ConnectionsQuery = aQueryDef;
                    break;
            }
        }
    }

    /// <summary>
    /// Describes the grid layout for SunrayDiagramReportDef. Each attribute pairs a display caption
    /// with a getter name that matches a property of the definition, plus a group. The getter names
    /// must stay in step with the property names and with the cases in GetNextDescriptor.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class SunrayDiagramReportTemplate
    {
        [AlfaDMember("Width", "Width", Group = "Common")]
        public int Width;

        [AlfaDMember("Height", "Height", Group = "Common")]
        public int Height;

        [AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]
        public int ShowLegend;

        [AlfaDMember("Label Column", "LabelColName", Group = "Data")]
        public int LabelColName;

        [AlfaDMember("Tooltip Column", "TooltipColName", Group = "Data")]
        public int TooltipColName;

        [AlfaDMember("View Column Name", "ViewColName", Group = "Data")]
        public int ViewColName;

        [AlfaDMember("Background Color Column", "BackgroundColorColName", Group = "Data")]
        public int BackgroundColorColName;

        [AlfaDMember("Foreground Color Column", "ForegroundColorColName", Group = "Data")]
        public int ForegroundColorColName;

        [AlfaDMember("Border Color Column", "BorderColorColName", Group = "Data")]
        public int BorderColorColName;

        [AlfaDMember("Value Column Name", "ValueColName", Group = "Data")]
        public int ValueColName;

        [AlfaDMember("Legend Group Column", "LegendGroupColName", Group = "Data")]
        public int LegendGroupColName;

        [AlfaDMember("Legend Text Column", "LegendTextColName", Group = "Data")]
        public int LegendTextColName;

        /// <summary>
        /// Opens a nested template named by type string. The nested descriptor comes from the
        /// ConnectorsDef case in GetNextDescriptor.
        /// </summary>
        [AlfaDMember("Connection Query Columns", "ConnectorsDef", Group = "Data", DesignTemplate = "ITPlanSolution.PortfolioConnectionsTemplate,ITPlan")]
        public int ConnectorsDef;

        [AlfaDMember("Sector Referene Column", "ItemSectorRefColName", Group = "Item Specific")]
        public int ItemSectorRefColName;

        [AlfaDMember("Angle Column", "ItemAngleColName", Group = "Item Specific")]
        public int ItemAngleColName;

        [AlfaDMember("Radial Distance Column", "ItemRadialDistanceColName", Group = "Item Specific")]
        public int ItemRadialDistanceColName;

        [AlfaDMember("Item Shape Column", "ItemShapeColName", Group = "Item Specific")]
        public int ItemShapeColName;

        [AlfaDMember("Item Icon Column", "ItemIconColName", Group = "Item Specific")]
        public int ItemIconColName;

        [AlfaDMember("Sector ID Column", "SectorIdColName", Group = "Sector-Specific")]
        public int SectorIdColName;

        [AlfaDMember("Boundary Weight", "BoundaryWeight", Group = "Data")]
        public int BoundaryWeight;

        [AlfaDMember("Boundary Line Style", "BoundaryLineStyle", Group = "Data")]
        public int BoundaryLineStyle;

        [AlfaDMember("Item Transperency", "ItemTransperency", Group = "Item Specific")]
        public int ItemTransperency;

        [AlfaDMember("Item Label Background Color", "ItemLabelBackgroundColor", Group = "Item Specific")]
        public int ItemLabelBackgroundColor;

        [AlfaDMember("Sector Outside Boundary Color", "SectorOutsideBoundaryColor", Group = "Sector-Specific")]
        public int SectorOutsideBoundaryColor;

        /// <summary>
        /// Like ConnectorsDef, this is expanded through the LabelDef case in GetNextDescriptor.
        /// </summary>
        [AlfaDMember("Label", "LabelDef", Group = "Data", DesignTemplate = "ITPlanSolution.PortfolioLabelTemplate,ITPlan")]
        public int LabelDef;
    }

    /// <summary>
    /// Connects a SunrayDiagramReportDef instance to SunrayDiagramReportTemplate for display in an
    /// IAlfaPropertyGrid.
    /// </summary>
    public class SunrayDiagramReportDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Builds the template's type name plus assembly name from typeof, so the string stays
        /// correct if the template type is renamed or moved to another assembly.
        /// </summary>
        public SunrayDiagramReportDescriptor(IAlfaPropertyGrid aGrid, SunrayDiagramReportDef anObject) : base(aGrid, anObject, "Report Description",
            typeof(SunrayDiagramReportTemplate).FullName + "," + typeof(SunrayDiagramReportTemplate).Assembly.GetName().Name)
        {
        }

        /// <summary>
        /// Selects the descriptor for a nested member by the attribute's getter name. Each case
        /// passes the definition's current sub-object reference together with this descriptor as
        /// parent. Other members fall through to the base implementation.
        /// </summary>
        public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
        {
            switch (attr.Getter)
            {
                case "LabelDef":
                    return new PortfolioReportLabelDescriptor(this.Grid, ((SunrayDiagramReportDef)this.baseObject).LabelDef, this);
                case "ConnectorsDef":
                    // Only the connectors descriptor gets LabelsSupported set to true here.
                    return new PortfolioConnectionsDescriptor(this.Grid, ((SunrayDiagramReportDef)this.baseObject).ConnectorsDef, this) { LabelsSupported = true };
                default:
                    return base.GetNextDescriptor(attr);
            }
        }
    }
}
