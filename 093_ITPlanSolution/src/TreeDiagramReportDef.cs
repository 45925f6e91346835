/*
 * Holds the settings of a tree diagram report: area and node colors, spacing, node size limits,
 * line styles, data column names and a list of root queries. These are stored as attributes of one
 * XML element, whose child Query elements carry the queries. ReadXml(string) wraps the text in a
 * stream, finds that element and hands the reader to ReadXml(XmlReader), which fills fields from
 * the attributes and then reads the children; WriteXml emits the same attribute names. Malformed
 * attribute values are ignored and the current value stays, except for renderType, which falls
 * back to SimpleBox. GetColumnName turns the Def*Column keys into the column names the report
 * reads.
 */
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Drawing;
using System.Drawing.Design;
using System;
using ZendeLin;

namespace ITPlanSolution
{
    public class TreeDiagramReportDef : IAlfaXmlSerializable
    {
        /// <summary>
        /// Element name that WriteXml writes and the only element ReadXml(string) passes on for
        /// reading.
        /// </summary>
        public const string XMLTAG = "TreeDiagramReportDef";

        string name = "";
        /// <summary>
        /// Set by ReadXml(string) before anything is parsed, so it is true even when the text is
        /// blank; calling ReadXml(XmlReader) alone does not set it.
        /// </summary>
        bool bInitialized = false;
        /// <summary>
        /// Each Def*Column value is both a key for GetColumnName and the fallback column name it
        /// returns. These are static fields, not constants, so a change to one is seen by every
        /// instance.
        /// </summary>
        public static string DefImageColumn = "A_IMAGE";
        public static string DefStereotypeColumn = "STEREOTYPE";
        public static string DefBackColorColumn = "A_BACKCOLOR";
        public static string DefForeColorColumn = "A_FORECOLOR";
        public static string DefBorderColorColumn = "A_BORDERCOLOR";
        public static string DefLinkColumn = "A_LINK";
        public static string DefTooltipColumn = "A_TOOLTIP";
        public static string DefLinkColorColumn = "A_LINKCOLOR";
        public static string DefViewColumn = "A_VIEW";
        public static string DefLegendColumn = "A_LEGEND";
        bool bUseMandates = true;
        /// <summary>
        /// These initializers are the values a report keeps when its XML leaves out an attribute or
        /// gives one that cannot be parsed.
        /// </summary>
        Color areaBackColor = Color.AntiqueWhite;
        int margin = 20;
        Color nodeBackColor = Color.LightBlue;
        Color nodeTextColor = SystemColors.WindowText;
        Color nodeBorderColor = Color.Gray;
        int nodeRadius = 6;
        int nodeSpaceVert = 200;
        int nodeSpaceHorz = 50;
        Color linkColor = Color.Gray;
        Color linkTextColor = SystemColors.WindowText;
        bool bShowLegend = true;
        /// <summary>
        /// Only ReadXml adds to this list, and it appends without clearing, so reading XML into the
        /// same object twice keeps the queries from both reads.
        /// </summary>
        NameableObjectArray rootQueries = new NameableObjectArray();
        protected bool bShowClassIcon = true;
        /// <summary>
        /// An empty column name means the default is used: GetColumnName then returns the
        /// Def*Column key, and WriteXml skips the attribute.
        /// </summary>
        string imageColumn = "";
        string stereotypeColumn = "";
        string linkColumn = "";
        string tooltipColumn = "";
        string linkColorColumn = "";
        string viewColumn = "";
        string legendColumn = "";
        int nodeBorderWeight = 1;
        AlfaGuiScheme.LineStyle nodeBorderStyle = AlfaGuiScheme.LineStyle.Solid;
        /// <summary>
        /// The defaults 120 and 50 are the smallest values
        /// BranchingDiagramReportDescriptor.ValidateMember accepts for NodeMaxWidth and
        /// NodeMaxHeight.
        /// </summary>
        public int nodeMaxWidth = 120;
        public int nodeMaxHeight = 50;
        int linkWeight = 1;
        AlfaGuiScheme.LineStyle linkStyle = AlfaGuiScheme.LineStyle.Solid;

        private bool bDrawVertical = false;
        private bool bCaptionsVertical = false;

        public bool bRenderTypeLabelAsNode = false;

        public bool ShowClassIcon
        {
            get { return bShowClassIcon; }
            set { bShowClassIcon = value; }
        }

        public int Margin
        {
            get { return margin; }
            set { margin = value; }
        }
        public int NodeRadius
        {
            get { return nodeRadius; }
            set { nodeRadius = value; }
        }
        public int NodeSpaceVert
        {
            get { return nodeSpaceVert; }
            set { nodeSpaceVert = value; }
        }

        public int NodeSpaceHorz
        {
            get { return nodeSpaceHorz; }
            set { nodeSpaceHorz = value; }
        }

        public string StereotypeColumn
        {
            get { return stereotypeColumn; }
            set { stereotypeColumn = value; }
        }
        public string LinkColumn
        {
            get { return linkColumn; }
            set { linkColumn = value; }
        }
        public string TooltipColumn
        {
            get { return tooltipColumn; }
            set { tooltipColumn = value; }
        }
        public string LinkColorColumn
        {
            get { return linkColorColumn; }
            set { linkColorColumn = value; }
        }
        public string ImageColumn
        {
            get { return imageColumn; }
            set { imageColumn = value; }
        }
        public string LegendColumn
        {
            get { return legendColumn; }
            set { legendColumn = value; }
        }
        /// <summary>
        /// Maps one of the Def*Column keys to the column the report should read. A configured name
        /// wins; an empty one falls back to the key itself. For example,
        /// GetColumnName(DefLinkColumn) gives "A_LINK" while linkColumn is empty. Any other key,
        /// including DefBackColorColumn, DefForeColorColumn and DefBorderColorColumn, gives "".
        /// </summary>
        public string GetColumnName(string aColumnType)
        {
            // String == compares contents, so an equal literal such as "A_LINK" matches as well as
            // the static field itself.
            if (aColumnType == DefLinkColumn)
            {
                if (linkColumn != "")
                    return linkColumn;
                else
                    return DefLinkColumn;
            }
            else if (aColumnType == DefTooltipColumn)
            {
                if (tooltipColumn != "")
                    return tooltipColumn;
                else
                    return DefTooltipColumn;
            }
            else if (aColumnType == DefImageColumn)
            {
                if (imageColumn != "")
                    return imageColumn;
                else
                    return DefImageColumn;
            }
            else if (aColumnType == DefViewColumn)
            {
                if (viewColumn != "")
                    return viewColumn;
                else
                    return DefViewColumn;
            }
            else if (aColumnType == DefLegendColumn)
            {
                if (legendColumn != "")
                    return legendColumn;
                else
                    return DefLegendColumn;
            }
            else if (aColumnType == DefStereotypeColumn)
            {
                if (stereotypeColumn != "")
                    return stereotypeColumn;
                else
                    return DefStereotypeColumn;
            }
            else if (aColumnType == DefLinkColorColumn)
            {
                if (linkColorColumn != "")
                    return linkColorColumn;
                else
                    return DefLinkColorColumn;
            }

            return "";
        }

        public int NodeBorderWeight
        {
            get { return nodeBorderWeight; }
            set { nodeBorderWeight = value; }
        }
        public int NodeMaxWidth
        {
            get { return nodeMaxWidth; }
            set { nodeMaxWidth = value; }
        }
        public int NodeMaxHeight
        {
            get { return nodeMaxHeight; }
            set { nodeMaxHeight = value; }
        }

        public AlfaGuiScheme.LineStyle NodeBorderStyle
        {
            get { return nodeBorderStyle; }
            set { nodeBorderStyle = value; }
        }
        public int LinkWeight
        {
            get { return linkWeight; }
            set { linkWeight = value; }
        }
        public AlfaGuiScheme.LineStyle LinkStyle
        {
            get { return linkStyle; }
            set { linkStyle = value; }
        }

        public string ViewColumn
        {
            get { return viewColumn; }
            set { viewColumn = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public bool Initialized
        {
            get { return bInitialized; }
        }
        public bool UseMandates
        {
            get { return bUseMandates; }
            set { bUseMandates = value; }
        }
        public bool ShowLegend
        {
            get { return bShowLegend; }
            set { bShowLegend = value; }
        }

        public Color AreaBackColor
        {
            get { return areaBackColor; }
            set { areaBackColor = value; }
        }

        public Color LinkColor
        {
            get { return linkColor; }
            set { linkColor = value; }
        }
        public Color LinkTextColor
        {
            get { return linkTextColor; }
            set { linkTextColor = value; }
        }
        public Color NodeBackColor
        {
            get { return nodeBackColor; }
            set { nodeBackColor = value; }
        }
        public Color NodeBorderColor
        {
            get { return nodeBorderColor; }
            set { nodeBorderColor = value; }
        }
        public Color NodeTextColor
        {
            get { return nodeTextColor; }
            set { nodeTextColor = value; }
        }
        /// <summary>
        /// Get-only, so callers change the list in place rather than replace it.
        /// </summary>
        public NameableObjectArray RootQueries
        {
            get { return rootQueries; }
        }

        public bool DrawVertical
        {
            get { return bDrawVertical; }
            set { bDrawVertical = value; }
        }
        public bool CaptionsVertical
        {
            get { return bCaptionsVertical; }
            set { bCaptionsVertical = value; }
        }

        /// <summary>
        /// RenderType and the public field renderType share one value; the descriptor reads the
        /// field directly.
        /// </summary>
        public AlfaGuiScheme.RenderType RenderType
        {
            get { return renderType; }
            set { renderType = value; }
        }
        public AlfaGuiScheme.RenderType renderType = AlfaGuiScheme.RenderType.SimpleBox;

        public string XmlElementTag
        {
            get
            {
                return TreeDiagramReportDef.XMLTAG;
            }
        }

        /// <summary>
        /// Blank or whitespace-only text returns right after bInitialized is set, so every setting
        /// keeps its current value.
        /// </summary>
        public void ReadXml(string aStr)
        {
            bInitialized = true;

            if (aStr.Trim() == "")
                return;
            System.IO.MemoryStream s = null;
            System.IO.StreamWriter sw = null;
            System.Xml.XmlTextReader r = null;
            try
            {
                // The text is written through a StreamWriter, flushed, and the stream is rewound
                // to position 0 before the XmlTextReader is created on it; without the flush and
                // rewind the reader would find no data.
                s = new System.IO.MemoryStream();
                sw = new System.IO.StreamWriter(s);
                sw.Write(aStr);
                sw.Flush();
                s.Position = 0;

                r = new System.Xml.XmlTextReader(s);
                // With no resolver, external references such as a DTD are not fetched.
                r.XmlResolver = null;
                while (r.Read())
                {
                    switch (r.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            // Only an element named XMLTAG is read; any other element start is
                            // skipped and the scan goes on.
                            if (r.Name == TreeDiagramReportDef.XMLTAG)
                                ReadXml(r);
                            break;
                        // The first end tag this loop meets stops it. For
                        // "<A><B></B><TreeDiagramReportDef/></A>", the end of B returns before the
                        // report element is reached. For "<A><B/><TreeDiagramReportDef/></A>", the
                        // report element is read, because a self-closing B has no end tag.
                        case System.Xml.XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // The stream, writer and reader are closed even when parsing throws; XML errors
                // are not caught here and reach the caller.
                if (s != null)
                    s.Close();
                if (sw != null)
                    sw.Close();
                if (r != null)
                    r.Close();
            }
        }

        /// <summary>
        /// Expects the reader on the report element's start tag. Attribute names are matched
        /// exactly and case-sensitively, so the mixed casing here (NodeRadius, nodeBorderWeight,
        /// IMAGECOL) must stay in step with WriteXml; unknown names are ignored.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    name = reader.Value;
                }
                else if(reader.Name == "UseMandates")
                {
                    try
                    {
                        // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; anything else
                        // throws, and the empty catch keeps the current value.
                        bUseMandates = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if(reader.Name == "ShowLegend")
                {
                    try
                    {
                        bShowLegend = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "DrawVertical")
                {
                    try
                    {
                        bDrawVertical = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "CaptionsVertical")
                {
                    try
                    {
                        bCaptionsVertical = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "AreaBackColor")
                {
                    try
                    {
                        // ColorTranslator.FromHtml reads "#RRGGBB" and the color names WriteXml
                        // produces; if a value makes it throw, the empty catch keeps the previous
                        // color.
                        areaBackColor = ColorTranslator.FromHtml(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "Margin")
                {
                    try
                    {
                        // XmlConvert.ToInt32 is culture-independent: "20" gives 20, while "20px"
                        // or an out-of-range number throws and the margin stays as it was.
                        margin = System.Xml.XmlConvert.ToInt32(reader.Value);
                    }
                    catch
                    {
                    }
                } 
                else if (reader.Name == "LinkColor")
                {
                    try
                    {
                        linkColor = ColorTranslator.FromHtml(reader.Value);
                    }
                    catch
                    {
                    }
                }
               else  if (reader.Name == "LinkTextColor")
                {
                    try
                    {
                        linkTextColor = ColorTranslator.FromHtml(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "NodeBackColor")
                {
                    try
                    {
                        nodeBackColor = ColorTranslator.FromHtml(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "NodeTextColor")
                {
                    try
                    {
                        nodeTextColor = ColorTranslator.FromHtml(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "NodeBorderColor")
                {
                    try
                    {
                        nodeBorderColor = ColorTranslator.FromHtml(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "NodeSpaceVert")
                {
                    try
                    {
                        nodeSpaceVert = System.Xml.XmlConvert.ToInt32(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "NodeSpaceHorz")
                {
                    try
                    {
                        nodeSpaceHorz = System.Xml.XmlConvert.ToInt32(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "NodeRadius")
                {
                    try
                    {
                        nodeRadius = System.Xml.XmlConvert.ToInt32(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "IMAGECOL")
                {
                    // Column names are taken as given, without any check; an empty attribute sets
                    // "" and so returns that column to its default.
                    imageColumn = reader.Value;
                }
                else if (reader.Name == "STEREOTYPECOL")
                {
                    stereotypeColumn = reader.Value;
                }
                else if (reader.Name == "LINKCOL")
                {
                    linkColumn = reader.Value;
                }
                else if (reader.Name == "TOOLTIPCOL")
                {
                    tooltipColumn = reader.Value;
                }
                else if (reader.Name == "LINKCOLORCOL")
                {
                    linkColorColumn = reader.Value;
                }
                else if (reader.Name == "VIEWCOL")
                {
                    viewColumn = reader.Value;
                }
                else if (reader.Name == "LEGENDCOL")
                {
                    legendColumn = reader.Value;
                }
                else if (reader.Name == "nodeBorderWeight")
                {
                    // int.TryParse leaves the field untouched on failure, so "abc" keeps the
                    // current weight while "3" sets it to 3.
                    if (int.TryParse(reader.Value, out var weight))
                    {
                        nodeBorderWeight = weight;
                    }
                }
                else if (reader.Name == "nodeMaxWidth")
                {
                    if (int.TryParse(reader.Value, out var width))
                    {
                        nodeMaxWidth = width;
                    }
                }
                else if (reader.Name == "nodeMaxHeight")
                {
                    if (int.TryParse(reader.Value, out var height))
                    {
                        nodeMaxHeight = height;
                    }
                }
                else if (reader.Name == "nodeBorderStyle")
                {
                    // This Enum.TryParse is case-sensitive and also accepts a number string; a
                    // name written by WriteXml through ToString parses back to the same member.
                    if (Enum.TryParse<AlfaGuiScheme.LineStyle>(reader.Value, out var style))
                    {
                        nodeBorderStyle = style;
                    }
                }
                else if (reader.Name == "linkWeight")
                {
                    if (int.TryParse(reader.Value, out var weight))
                    {
                        linkWeight = weight;
                    }
                }
                else if (reader.Name == "linkStyle")
                {
                    if (Enum.TryParse<AlfaGuiScheme.LineStyle>(reader.Value, out var style))
                    {
                        linkStyle = style;
                    }
                }
                else if (reader.Name == "ShowClassIcon")
                {
                    try
                    {
                        bShowClassIcon = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "renderType")
                {
                    // Unlike every other attribute, an unparsable renderType does not keep the
                    // current value but resets it to SimpleBox.
                    if (Enum.TryParse(reader.Value, out AlfaGuiScheme.RenderType type))
                    {
                        renderType = type;
                    }
                    else
                    {
                        renderType = AlfaGuiScheme.RenderType.SimpleBox;
                    }
                }
            }
            // Moves back from the last attribute to the element node, so that IsEmptyElement and
            // the following Read work from the element.
            reader.MoveToElement();

            // A self-closing element has neither children nor an end tag, so reading on would step
            // into whatever follows it.
            if (reader.IsEmptyElement)
                return;

            // Each child Query becomes a ReportQueryDef appended to rootQueries, and other element
            // starts are skipped. The end tag of any child, not only this element's, stops the
            // loop, so ReportQueryDef.ReadXml has to read through its own end tag for later
            // queries to be reached.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (reader.Name == "Query")
                        {
                            ReportQueryDef rQuery = new ReportQueryDef();
                            rQuery.ReadXml(reader);
                            rootQueries.Add(rQuery);
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes attributes under the same names ReadXml matches, so output read back reproduces
        /// the settings. Name and the column attributes are left out when empty, which reads back
        /// as "".
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            if (!String.IsNullOrEmpty(name))
                writer.WriteAttributeString("Name", name);
            // ColorTranslator.ToHtml writes known colors by name and others as "#RRGGBB", both
            // forms FromHtml reads back.
            writer.WriteAttributeString("AreaBackColor", ColorTranslator.ToHtml(areaBackColor));
            writer.WriteAttributeString("UseMandates", XmlConvert.ToString(bUseMandates));
            writer.WriteAttributeString("ShowLegend", XmlConvert.ToString(bShowLegend));
            writer.WriteAttributeString("DrawVertical", XmlConvert.ToString(bDrawVertical));
            writer.WriteAttributeString("CaptionsVertical", XmlConvert.ToString(bCaptionsVertical));
            writer.WriteAttributeString("Margin", XmlConvert.ToString(margin));
            writer.WriteAttributeString("NodeBackColor", ColorTranslator.ToHtml(nodeBackColor));
            writer.WriteAttributeString("NodeTextColor", ColorTranslator.ToHtml(nodeTextColor));
            writer.WriteAttributeString("NodeBorderColor", ColorTranslator.ToHtml(nodeBorderColor));
            writer.WriteAttributeString("NodeSpaceVert", XmlConvert.ToString(nodeSpaceVert));
            writer.WriteAttributeString("NodeSpaceHorz", XmlConvert.ToString(nodeSpaceHorz));
            writer.WriteAttributeString("NodeRadius", XmlConvert.ToString(nodeRadius));
            writer.WriteAttributeString("LinkColor", ColorTranslator.ToHtml(linkColor));
            writer.WriteAttributeString("LinkTextColor", ColorTranslator.ToHtml(linkTextColor));

            if (imageColumn != "")
                writer.WriteAttributeString("IMAGECOL", imageColumn);
            if (stereotypeColumn != "")
                writer.WriteAttributeString("STEREOTYPECOL", stereotypeColumn);
            if (linkColumn != "")
                writer.WriteAttributeString("LINKCOL", linkColumn);
            if (tooltipColumn != "")
                writer.WriteAttributeString("TOOLTIPCOL", tooltipColumn);
            if (linkColorColumn != "")
                writer.WriteAttributeString("LINKCOLORCOL", linkColorColumn);
            if (viewColumn != "")
                writer.WriteAttributeString("VIEWCOL", viewColumn);
            if (legendColumn != "")
                writer.WriteAttributeString("LEGENDCOL", legendColumn);

            // These values are written with ToString and read back with int.TryParse or
            // Enum.TryParse, not with XmlConvert.
            writer.WriteAttributeString("nodeBorderWeight", nodeBorderWeight.ToString());
            writer.WriteAttributeString("nodeBorderStyle", nodeBorderStyle.ToString());
            writer.WriteAttributeString("nodeMaxWidth", nodeMaxWidth.ToString());
            writer.WriteAttributeString("nodeMaxHeight", nodeMaxHeight.ToString());
            writer.WriteAttributeString("linkWeight", linkWeight.ToString());
            writer.WriteAttributeString("linkStyle", linkStyle.ToString());
            writer.WriteAttributeString("ShowClassIcon", XmlConvert.ToString(bShowClassIcon));
            writer.WriteAttributeString("renderType", renderType.ToString());
            // Queries are written as child elements after every attribute, since no attribute can
            // follow child content. Each entry must be a ReportQueryDef, or the cast throws.
            for (int i = 0; i < rootQueries.Count; i++)
                ((ReportQueryDef)rootQueries[i]).WriteXml(writer);

            writer.WriteEndElement();

        }
    }
}
