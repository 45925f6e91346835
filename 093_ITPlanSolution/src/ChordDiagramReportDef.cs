using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using AlfaCore;
using static System.Buffers.Binary.BinaryPrimitives;
using static PrideRen.AlfaChordDiagramBusinessGraphics;

namespace ITPlanSolution
{
    /// <summary>
    /// Contains the chord diagram definition (reads/writes from/to XML and acts as data source for PropertyGrid)
    /// </summary>
    public class ChordDiagramReportDef : IAlfaXmlSerializable
    {
        /// <summary>
        /// Output overall width in pixels (for embedded images within forms) or zero for infinite width (in pdf or excel)
        /// </summary>
        public int Width { get; set; } = 500;

        /// <summary>
        /// Output overall height in pixels (for embedded images within forms) or zero for infinite height (in pdf or excel)
        /// </summary>
        public int Height { get; set; } = 400;

        /// <summary>
        /// Number of decimal digits within tooltip
        /// </summary>
        public int Decimals { get; set; } = -1;

        /// <summary>
        /// Number prefix
        /// </summary>
        public string NumberPrefix { get; set; } = String.Empty;

        /// <summary>
        /// Number suffix
        /// </summary>
        public string NumberSuffix { get; set; } = String.Empty;



        /// <summary>
        /// Gap in pixels between adjacent nodes
        /// </summary>
        public int NodeSpacing { get; set; } = -1;

        /// <summary>
        /// Thickness in pixels of a node
        /// </summary>
        public int NodeThickness { get; set ; } = -1;

        /// <summary>
        /// Relative diagram size in per cent
        /// </summary>
        public double ChordRadiusPerCent { get; set; } = -1;

        /// <summary>
        /// Node label position, relative to the node
        /// </summary>
        public NodeLabelPositionType NodeLabelPosition { get; set; }

        /// <summary>
        /// Angle where the first node starts in degrees moving clockwise. Zero degrees is on top.
        /// </summary>
        public double StartingAngle { get; set ; } = -1;
        /// <summary>
        /// Total diagram angle in degrees
        /// </summary>
        public double TotalAngle { get; set; } = -1;

        /// <summary>
        /// Space between node and links in pixels
        /// </summary>
        public int SpaceNodeToLinkPixels { get; set; } = -1;

        /// <summary>
        /// Diagram foreground colour (e.g. node label color, legend text color etc.)
        /// </summary>
        public System.Drawing.Color ForegroundColor { get; set; } = System.Drawing.Color.Empty;

        /// <summary>
        /// Diagram background color
        /// </summary>
        public System.Drawing.Color BackgroundColor { get; set; } = System.Drawing.Color.Empty;

        /// <summary>
        /// Nodes query
        /// </summary>
        public ReportQueryDef NodesQuery { get; set; } = new ReportQueryDef { Name = "NodesQuery" };

        /// <summary>
        /// Connections query
        /// </summary>
        public ReportQueryDef ConnectionsQuery { get; set; } = new ReportQueryDef { Name = "ConnectionsQuery" };

        /// <summary>
        /// The name of the column which provides the node's caption
        /// </summary>
        public string NodeCaptionColName { get; set; } = string.Empty;

        /// <summary>
        /// The name of the column which provides the node's display color
        /// </summary>
        public string NodeColorColName { get; set; } = string.Empty;

        /// <summary>
        /// The name of the column which provides the node's repository object reference. Required for the click event to work.
        /// </summary>
        public string NodeObjectReferenceColName { get; set; } = string.Empty;

        /// <summary>
        /// The name of the column which provides the node's target view ID . Required for the click event to work.
        /// </summary>
        public string NodeViewColName { get; set; } = string.Empty;

        /// <summary>
        /// The name of the column which provides the tooltip for both nodes and links
        /// </summary>
        public string TooltipColName { get; set; } = string.Empty;
        /// <summary>
        /// The name of the column which provides the "from-node" caption
        /// </summary>
        public string LinkFromNodeColName { get; set; } = string.Empty;

        /// <summary>
        /// The name of the column which provides the "to-node" caption
        /// </summary>
        public string LinkToNodeColName { get; set; } = string.Empty;

        /// <summary>
        /// The name of the column which provides the displayed value for a link
        /// </summary>
        public string LinkValueColName { get; set; } = string.Empty;

        /// <summary>
        /// The name of the column which provides the repository object reference for cross-reports. Required for right-click paths to work.
        /// </summary>
        public string LinkRefColName { get; set; } = string.Empty;

        /// <summary>
        /// The name of the column which provides the target view id for cross-reports. Required for right-click paths to work.
        /// </summary>
        public string LinkViewColName { get; set; } = string.Empty;

        /// <summary>
        /// Show tooltip
        /// </summary>
        public bool ShowToolTips { get; set; } = true;

        /// <summary>
        /// Diagram title
        /// </summary>
        public string Title { get; set; } = string.Empty;
        #region IXmlSerializable Members
        /// <summary>
        /// Element name used both to find the definition in ReadXml and as the tag written by
        /// WriteXml. Changing it makes stored definitions unreadable.
        /// </summary>
        public const string XMLTAG = "ChordDiagramReportDef";

        public string XmlElementTag => XMLTAG;

        /// <summary>
        /// Deserialize from a string which contains XML.
        /// </summary>
        /// <param name="aDef">XML string</param>
        public void ReadXml(string aDef)
        {
            // An empty string leaves every property at its current value. A null string is not
            // caught here and goes on to the StringReader constructor.
            if (aDef == "")
                return;
            XmlTextReader xmlTextReader = null;
            StringReader stringReader = null;
            try
            {
                stringReader = new StringReader(aDef);
                xmlTextReader = new XmlTextReader(stringReader);
                // Setting the resolver to null stops external entities and DTDs from being fetched
                // while the string is parsed.
                xmlTextReader.XmlResolver = null;

                while (xmlTextReader.Read())
                {
                    switch (xmlTextReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only the element named XMLTAG is handed to the reader overload.
                            // Other elements are skipped, and reading continues into their
                            // children.
                            if (xmlTextReader.Name == XMLTAG)
                                ReadXml(xmlTextReader);
                            break;
                        case XmlNodeType.EndElement:
                            // An end tag at this level finishes the single definition held in the
                            // string, so any content after it is ignored.
                            return;
                    }
                }
            }
            finally
            {
                if (stringReader != null)
                    stringReader.Close();
                if (xmlTextReader != null)
                    xmlTextReader.Close();
            }
        }

        /// <summary>
        /// Deserialize from an XmlReader positioned at element ChordDiagramReportDef
        /// </summary>
        /// <param name="reader">XmlReader</param>
        public void ReadXml(XmlReader reader)
        {
            // Attributes can come in any order. Unknown names are ignored, and a value that cannot
            // be parsed keeps the property's current value, so a partly invalid definition still
            // loads.
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "Width":
                        try
                        {
                            Width = XmlConvert.ToInt32(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "Height":
                        try
                        {
                            Height = XmlConvert.ToInt32(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "Decimals":
                        try
                        {
                            Decimals = XmlConvert.ToInt32(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "NumberPrefix":
                        NumberPrefix = reader.Value;
                        break;
                    case "NumberSuffix":
                        NumberSuffix = reader.Value;
                        break;
                    
                    case "NodeSpacing":
                        try
                        {
                            NodeSpacing = XmlConvert.ToInt32(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "NodeThickness":
                        try
                        {
                            NodeThickness = XmlConvert.ToInt32(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "ChordRadiusPerCent":
                        try
                        {
                            // XmlConvert parses with the invariant format, so "12.5" is read the
                            // same way whatever the machine culture is. It pairs with
                            // XmlConvert.ToString in WriteXml.
                            ChordRadiusPerCent = XmlConvert.ToDouble(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "NodeLabelPosition":
                        // The enum name is matched case-sensitively. Any other text leaves
                        // NodeLabelPosition unchanged. Enum.TryParse also accepts numeric text,
                        // including numbers that no named member has.
                        if (Enum.TryParse(reader.Value, out NodeLabelPositionType x))
                            NodeLabelPosition = x;
                        break;
                    case "StartingAngle":
                        try
                        {
                            StartingAngle = XmlConvert.ToDouble(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "TotalAngle":
                        try
                        {
                            TotalAngle = XmlConvert.ToDouble(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    
                    case "SpaceNodeToLinkPixels":
                        try
                        {
                            SpaceNodeToLinkPixels = XmlConvert.ToInt32(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "ForegroundColor":
                        try
                        {
                            ForegroundColor = AlfaColorTranslator.FromHtml(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "BackgroundColor":
                        try
                        {
                            BackgroundColor = AlfaColorTranslator.FromHtml(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "NodeCaptionColName":
                        NodeCaptionColName = reader.Value;
                        break;
                    case "NodeColorColName":
                        NodeColorColName = reader.Value;
                        break;
                    case "NodeObjectReferenceColName":
                        NodeObjectReferenceColName = reader.Value;
                        break;
                    case "NodeViewColName":
                        NodeViewColName = reader.Value;
                        break;

                    case "TooltipColName":
                        TooltipColName = reader.Value;
                        break;
                    case "LinkFromNodeColName":
                        LinkFromNodeColName = reader.Value;
                        break;
                    case "LinkToNodeColName":
                        LinkToNodeColName = reader.Value;
                        break;
                    case "LinkValueColName":
                        LinkValueColName = reader.Value;
                        break;
                    case "ShowToolTips":
                        try
                        {
                            // XmlConvert accepts only "true", "false", "1" and "0", with
                            // surrounding whitespace allowed. Any other text, "True" among them,
                            // throws and leaves the current value.
                            ShowToolTips = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }

                        break;
                    case "Title":
                        Title = reader.Value;
                        break;
                    case "LinkRefColName":
                        LinkRefColName = reader.Value;
                        break;
                    case "LinkViewColName":
                        LinkViewColName = reader.Value;
                        break;
                }
            }

            // Returns from attribute reading to the element itself, so that IsEmptyElement and the
            // following Read calls act on the ChordDiagramReportDef element and not on its last
            // attribute.
            reader.MoveToElement();
            // A self-closing element has no children and no end tag, so reading on would consume
            // nodes that belong to the enclosing document.
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Query")
                        {
                            ReportQueryDef query = new ReportQueryDef();
                            query.ReadXml(reader);
                            // A query is kept only if its Name is "NodesQuery" or
                            // "ConnectionsQuery". Any other name is read and then dropped. A
                            // second query with the same name replaces the first.
                            if (query.Name == "NodesQuery")
                            {
                                NodesQuery = query;
                            }
                            else if (query.Name == "ConnectionsQuery")
                            {
                                ConnectionsQuery = query;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // The first end tag reached here is this element's own, because each
                        // nested Query is expected to be read through to its end by its own
                        // ReadXml. Returning leaves the reader on that end tag for the caller.
                        return;
                }
            }
        }

        /// <summary>
        /// Serialize to AlfaXmlWriter
        /// </summary>
        /// <param name="writer">AlfaXmlWriter</param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            // WriteXml leaves out an attribute when its value counts as unset. ReadXml keeps the
            // default for any missing attribute, so the leftover -1, zero, empty and Color.Empty
            // values come back on a round trip.
            writer.WriteStartElement(XMLTAG);

            // Width and Height are written when zero or positive. A zero, which stands for unlimited
            // size, is therefore stored and not replaced by the defaults of 500 and 400 on reading.
            if (Width >= 0)
                writer.WriteAttributeString("Width", XmlConvert.ToString(this.Width));
            if (Height >= 0)
                writer.WriteAttributeString("Height", XmlConvert.ToString(Height));
            // -1 marks Decimals as unset. Zero is a real setting, meaning no decimal digits, so it
            // is written.
            if (Decimals >= 0)
                writer.WriteAttributeString("Decimals", XmlConvert.ToString(Decimals));
            if (NumberPrefix.HasContent())
                writer.WriteAttributeString("NumberPrefix", NumberPrefix);
            if (NumberSuffix.HasContent())
                writer.WriteAttributeString("NumberSuffix", NumberSuffix);
            
            // Zero is a valid gap between nodes, so it is kept. Only negative values count as
            // unset.
            if (NodeSpacing >= 0)
                writer.WriteAttributeString("NodeSpacing", XmlConvert.ToString(NodeSpacing));
            // Unlike NodeSpacing, a thickness or radius of zero is treated as unset and left out.
            if (NodeThickness>0)
                writer.WriteAttributeString("NodeThickness", XmlConvert.ToString(NodeThickness));
            if (ChordRadiusPerCent>0)
                writer.WriteAttributeString("ChordRadiusPerCent", XmlConvert.ToString(ChordRadiusPerCent));
            // NodeLabelPosition, StartingAngle, TotalAngle and ShowToolTips are always written.
            // The two angles are written even at their -1 default, so they come back as -1 instead
            // of falling back to a default.
            writer.WriteAttributeString("NodeLabelPosition", NodeLabelPosition.ToString());
            writer.WriteAttributeString("StartingAngle",XmlConvert.ToString(StartingAngle));
            writer.WriteAttributeString("TotalAngle", XmlConvert.ToString(TotalAngle));
            
            if (SpaceNodeToLinkPixels >= 0)
                writer.WriteAttributeString("SpaceNodeToLinkPixels", XmlConvert.ToString(SpaceNodeToLinkPixels));
            // Color.Empty stands for "not set". Comparison uses Color equality, which also checks
            // the name and state, so a named colour and an ARGB colour with the same channels are
            // not equal.
            if (ForegroundColor != System.Drawing.Color.Empty)
                writer.WriteAttributeString("ForegroundColor", AlfaColorTranslator.ToHtml(ForegroundColor));
            if (BackgroundColor != System.Drawing.Color.Empty)
                writer.WriteAttributeString("BackgroundColor", AlfaColorTranslator.ToHtml(BackgroundColor));
            if (NodeCaptionColName.HasContent())
                writer.WriteAttributeString("NodeCaptionColName", NodeCaptionColName);
            if (NodeColorColName.HasContent())
                writer.WriteAttributeString("NodeColorColName", NodeColorColName);
            if (NodeObjectReferenceColName.HasContent())
                writer.WriteAttributeString("NodeObjectReferenceColName", NodeObjectReferenceColName);
            if (NodeViewColName.HasContent())
                writer.WriteAttributeString("NodeViewColName", NodeViewColName);

            if (TooltipColName.HasContent())
                writer.WriteAttributeString("TooltipColName", TooltipColName);
            if (LinkFromNodeColName.HasContent())
                writer.WriteAttributeString("LinkFromNodeColName", LinkFromNodeColName);
            if (LinkToNodeColName.HasContent())
                writer.WriteAttributeString("LinkToNodeColName", LinkToNodeColName);
            if (LinkValueColName.HasContent())
                writer.WriteAttributeString("LinkValueColName", LinkValueColName);
            if (LinkRefColName.HasContent())
                writer.WriteAttributeString("LinkRefColName", LinkRefColName);
            if (LinkViewColName.HasContent())
                writer.WriteAttributeString("LinkViewColName", LinkViewColName);
            writer.WriteAttributeString("ShowToolTips", XmlConvert.ToString(ShowToolTips));
            if (Title.HasContent())
                writer.WriteAttributeString("Title", Title);

            // A query with no query text is not written. On reading, its property then keeps the
            // freshly created ReportQueryDef with the matching name.
            if (NodesQuery.Query.HasContent())
            {
                NodesQuery.WriteXml(writer);
            }

            if (ConnectionsQuery.Query.HasContent())
            {
                ConnectionsQuery.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        #endregion
    }

    /// <summary>
    /// Template for the generation of the PropertyGrid
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class ChordDiagramReportTemplate
    {
        /// <summary>
        /// The second argument of each attribute names the ChordDiagramReportDef property that the
        /// grid row edits. The field name and type here do not take part in that link.
        /// </summary>
        [AlfaDMember("Graphic Title", "Title", Group = "Common")]
        public string Title;
        [AlfaDMember("Width", "Width", Group = "Common")]
        public int Width;
        [AlfaDMember("Height", "Height", Group = "Common")]
        public int Height;
        [AlfaDMember("Decimals", "Decimals", Group = "Common")]
        public int Decimals;
        [AlfaDMember("Number Prefix", "NumberPrefix", Group = "Common")]
        public int NumberPrefix;
        [AlfaDMember("Number Suffix", "NumberSuffix", Group = "Common")]
        public int NumberSuffix;
       
        /// <summary>
        /// Descriptions shown in the grid repeat the units of the definition properties: pixels for
        /// gaps and thickness, percent for the radius, and degrees for the angles.
        /// </summary>
        [AlfaDMember("Node Spacing", "NodeSpacing", Group = "Common", Description = "Gap between adjacent nodes in pixels")]
        public int nodeSpacing;
        [AlfaDMember("Node Thickness", "NodeThickness", Group = "Common", Description = "Thickness of a node in pixels")]
        public int nodeThikness;
        [AlfaDMember("Chord Radius", "ChordRadiusPerCent", Group = "Common", Description = "Relative size of the chord diagram in percent")]
        public int chordRadiusPerCent;
        [AlfaDMember("Node Label Position", "NodeLabelPosition", Group = "Common", Description = "Position of the node label, relative to the node")]
        public int NodeLabelPosition;
        /// <summary>
        /// Angles are measured clockwise with zero at the top, so a start of 90 begins the first
        /// node on the right-hand side.
        /// </summary>
        [AlfaDMember("Starting Angle", "StartingAngle", Group = "Common", Description = "Angle where the first node starts in degrees moving clockwise. Zero degrees is on top.")]
        public int startingAngle;
        [AlfaDMember("Total Angle", "TotalAngle", Group = "Common", Description = "Total diagram angle in degrees")]
        public int totalAngle;

        [AlfaDMember("Space Between Node and Links", "SpaceNodeToLinkPixels", Group = "Common", Description = "Gap between node and links in pixels")]
        public int spaceNodeToLinkPixels;
        [AlfaDMember("Foreground Color", "ForegroundColor", Group = "Common")]
        public int ForegroundColor;
        [AlfaDMember("Background Color", "BackgroundColor", Group = "Common")]
        public int BackgroundColor;
        [AlfaDMember("Show Tooltips", "ShowToolTips", Group = "Common")]
        public int ShowToolTips;

        /// <summary>
        /// The Data group lists the column names that are read from the rows of NodesQuery and
        /// ConnectionsQuery.
        /// </summary>
        [AlfaDMember("Node Caption Column Name", "NodeCaptionColName", Group = "Data")]
        public int NodeCaptionColName;
        [AlfaDMember("Node Color Column Name", "NodeColorColName", Group = "Data")]
        public int NodeColorColName;
        [AlfaDMember("Node Object Reference Column Name", "NodeObjectReferenceColName", Group = "Data")]
        public int NodeObjectReferenceColName;
        [AlfaDMember("Node View Column Name", "NodeViewColName", Group = "Data")]
        public int ViewColName;
        [AlfaDMember("Tooltip Column Name", "TooltipColName", Group = "Data")]
        public int TooltipColName;
        
        [AlfaDMember("Link From-Node Column Name", "LinkFromNodeColName", Group = "Data")]
        public int LinkFromNodeColName;
        [AlfaDMember("Link To-Node Column Name", "LinkToNodeColName", Group = "Data")]
        public int LinkToNodeColName;
        [AlfaDMember("Link-Value Column Name", "LinkValueColName", Group = "Data")]
        public int LinkValueColName;
        [AlfaDMember("Link Object Reference Column Name", "LinkRefColName", Group = "Data")]
        public int LinkRefColName;
        [AlfaDMember("Link View Column Name", "LinkViewColName", Group = "Data")]
        public int LinkViewColName;
    }

    /// <summary>
    /// Descriptor for PropertyGrid
    /// </summary>
    public class ChordDiagramReportDescriptor : AlfaObjDescriptor
    {
        #region Lifecycle
        /// <summary>
        /// The template's full type name and assembly name are passed as one comma-separated
        /// string, "Type.FullName,AssemblyName", so that the base descriptor can locate the
        /// template type.
        /// </summary>
        public ChordDiagramReportDescriptor(IAlfaPropertyGrid aGrid, ChordDiagramReportDef anObject)
            : base(aGrid, anObject, "Report Description", $"{typeof(ChordDiagramReportTemplate).FullName},{typeof(ChordDiagramReportTemplate).Assembly.GetName().Name}")
        { }
        #endregion
    }
}
