/*
 * Holds a Gantt report definition and the report's item and connection parts, and converts them to
 * and from XML. GanttReportDef stores report-wide settings as attributes of a GanttReport element
 * and owns lists of items, connections and colour rules, plus one connection query and one label
 * definition. Reading handles the attributes first and then walks child elements, handing the
 * shared reader to each child's ReadXml so that child can consume its part before the parent
 * continues. Writing follows the same shape: start tag, attributes, each child writing itself, end
 * tag. GanttReportItem nests items and milestones recursively, and GanttReportConnection takes its
 * common attributes and tag-matching read loop from an abstract base class.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

/// <summary>
/// Report-wide settings. ReadXml assigns a field only for an attribute it finds and can parse, so
/// the initializers below remain in effect for anything the XML omits or gets wrong.
/// </summary>
public class GanttReportDef : IAlfaXmlSerializable
{
    public const string XMLTAG = "GanttReport";

    private string name = "";

    private string caption = "";

    /// <summary>
    /// Stays -1 unless set or read. WriteXml writes it unconditionally, so -1 goes out as "-1" and
    /// reads back as -1.
    /// </summary>
    private int startYear = -1;

    private int endYear = -1;

    /// <summary>
    /// WriteXml drops this attribute when it is empty. A definition saved with "" and read into a
    /// new instance therefore comes back as "Monthly".
    /// </summary>
    private string calendarStep = "Monthly";

    private int captionWidth = 300;

    protected bool bAllColumnsAsCaption = true;

    private int dataSetWidth = 100;

    /// <summary>
    /// Written unconditionally, like DataSetWidth, so the -1 default is written out and read back
    /// as -1.
    /// </summary>
    private int maxDataSetWidth = -1;

    /// <summary>
    /// This and the other header and bar colour column names are always written, even when empty,
    /// so they come back from the XML as empty strings.
    /// </summary>
    private string headerBackColorColumn = string.Empty;

    private string headerTextColorColumn = string.Empty;

    private string barBackColorColumn = string.Empty;

    private string barTextColorColumn = string.Empty;

    private string labelTextColumn = "";

    private string labelForeColorColumn = "";

    private string labelBackgroundColorColumn = "";

    private string labelBorderColorColumn = "";

    private string labelHeightColumn = "";

    /// <summary>
    /// Set only by the constructor that takes a context. The parameterless constructor leaves it
    /// null.
    /// </summary>
    private IAlfaContext cntx;

    private NameableObjectArray queries = new NameableObjectArray();

    private bool bTodayBased;

    private bool bShowMilestones;

    private bool bShowLegend;

    public bool IsDataWorkBench;

    /// <summary>
    /// Holds the enum default until it is set or read. An attribute that fails to parse sets it to
    /// DetailedGantt.
    /// </summary>
    private AlfaGanttStyle ganttStyle;

    private bool bShowProjectMilestones;

    /// <summary>
    /// Set three ways, with the later one winning: this initializer, then the GUI scheme in the
    /// context constructor, then the XML attribute. An unparseable attribute falls back to Icon,
    /// not to the scheme's value.
    /// </summary>
    public AlfaGuiScheme.GanttRowHeaderStyling GanttRowHeaderStyle { get; set; } = AlfaGuiScheme.GanttRowHeaderStyling.Icon;

    /// <summary>
    /// Never null after construction. ReadXml replaces the whole object with a freshly read one
    /// instead of merging into it.
    /// </summary>
    public GanttReportLabelDef LabelDef { get; set; } = new GanttReportLabelDef();


    private NameableObjectArray items = new NameableObjectArray();

    private NameableObjectArray connections = new NameableObjectArray();

    private NameableObjectArray colorRules = new NameableObjectArray();

    /// <summary>
    /// Must stay equal to XMLTAG, which ReadXml and WriteXml use for the element name.
    /// </summary>
    public string XmlElementTag => "GanttReport";

    public AlfaGanttStyle GanttStyle
    {
        get
        {
            return ganttStyle;
        }
        set
        {
            ganttStyle = value;
        }
    }

    public int DataSetWidth
    {
        get { return dataSetWidth; }
        set { dataSetWidth = value; }
    }

    public int MaxDataSetWidth
    {
        get { return maxDataSetWidth; }
        set { maxDataSetWidth = value; }
    }

    public bool ShowProjectMilestones
    {
        get
        {
            return bShowProjectMilestones;
        }
        set
        {
            bShowProjectMilestones = value;
        }
    }

    public bool AllColumnsAsCaption
    {
        get { return bAllColumnsAsCaption; }
        set { bAllColumnsAsCaption = value; }
    }

    public string Caption
    {
        get { return caption; }
        set { caption = value; }
    }

    public bool TodayBased
    {
        get { return bTodayBased; }
        set { bTodayBased = value; }
    }

    public int StartYear
    {
        get { return startYear; }
        set { startYear = value; }
    }

    public int EndYear
    {
        get { return endYear; }
        set { endYear = value; }
    }

    public int CaptionWidth
    {
        get { return captionWidth; }
        set { captionWidth = value; }
    }

    public string CalendarStep
    {
        get { return calendarStep; }
        set { calendarStep = value; }
    }

    public bool ShowMilestones
    {
        get { return bShowMilestones; }
        set { bShowMilestones = value; }
    }

    public bool ShowLegend
    {
        get { return bShowLegend; }
        set { bShowLegend = value; }
    }

    public NameableObjectArray Items
    {
        get { return items; }
    }

    public NameableObjectArray Connections
    {
        get { return connections; }
    }

    /// <summary>
    /// Null until a GanttReportConnectionQuery element is read or a value is assigned. WriteXml
    /// emits it only when it is non-null, and each element read replaces the previous query.
    /// </summary>
    public GanttReportConnectionQuery ConnectionQuery { get; set; }

    public NameableObjectArray ColorRules
    {
        get { return colorRules; }
    }

    public string LabelTextColumn
    {
        get { return labelTextColumn; }
        set { labelTextColumn = value; }
    }

    public string LabelForeColorColumn
    {
        get { return labelForeColorColumn; }
        set { labelForeColorColumn = value; }
    }

    public string LabelBackgroundColorColumn
    {
        get { return labelBackgroundColorColumn; }
        set { labelBackgroundColorColumn = value; }
    }

    public string LabelBorderColorColumn
    {
        get { return labelBorderColorColumn; }
        set { labelBorderColorColumn = value; }
    }

    public string LabelHeightColumn
    {
        get { return labelHeightColumn; }
        set { labelHeightColumn = value; }
    }

    public NameableObjectArray Queries
    {
        get { return queries; }
    }

    public GanttReportDef()
    {
    }

    /// <summary>
    /// Reads aCntx.ModelSource.GuiScheme, so a null context or a null link in that chain throws
    /// NullReferenceException here.
    /// </summary>
    public GanttReportDef(IAlfaContext aCntx)
    {
        cntx = aCntx;
        this.GanttRowHeaderStyle = aCntx.ModelSource.GuiScheme.GanttRowHeaderStyle;
    }

    /// <summary>
    /// Parses a whole XML string. Null or whitespace input returns without changing anything. No
    /// XmlResolver is set, so external references in the text are not fetched.
    /// </summary>
    public void ReadXml(string anXml)
    {
        if (string.IsNullOrWhiteSpace(anXml))
            return;
        using var stringReader = new StringReader(anXml);
        // Scans for a GanttReport start element and delegates to the reader overload, which reads
        // up to and including that element's end tag. Scanning stops at the first end tag this
        // loop meets. For "<Root><GanttReport>…</GanttReport></Root>", the inner call consumes the
        // report and this loop returns at </Root>.
        using (XmlReader reader = new XmlTextReader(stringReader) { XmlResolver = null })
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (reader.Name == XMLTAG)
                            {
                                ReadXml(reader);
                            }
                            break;
                        }

                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
    }

    /// <summary>
    /// Expects the reader on a GanttReport start element. It reads the attributes, then the
    /// children up to the matching end tag, and leaves the reader on that end tag. Attributes with
    /// other names are ignored.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        for (int attribIndex = 0; attribIndex < reader.AttributeCount; ++attribIndex)
        {
            reader.MoveToAttribute(attribIndex);
            // Null for a plain GanttReportDef, so the three workbench-only attributes below are
            // read but discarded.
            var ganttDataWorkBenchReportDef = this as GanttDataWorkbenchReportDef;

            switch (reader.Name)
            {
                case "StartDateProperty":
                    if (ganttDataWorkBenchReportDef != null)
                        ganttDataWorkBenchReportDef.StartDateProperty = reader.Value;
                    break;

                case "EndDateProperty":
                    if (ganttDataWorkBenchReportDef != null)
                        ganttDataWorkBenchReportDef.EndDateProperty = reader.Value;
                    break;

                // Splits the comma-separated text written by WriteXml with ToCommaString. If
                // construction throws, the previous value is kept.
                case "DataSetProperties":
                    try
                    {
                        if (ganttDataWorkBenchReportDef != null)
                            ganttDataWorkBenchReportDef.DataSetProperties = new AlfaStrArray(reader.Value, ",");
                    }
                    catch
                    {
                    }
                    break;

                case "Caption":
                    caption = reader.Value;
                    break;

                // The integer cases use XmlConvert.ToInt32. When parsing fails, the empty catch
                // keeps the field's previous value.
                case "StartYear":
                    try
                    {
                        startYear = XmlConvert.ToInt32(reader.Value);
                    }
                    catch
                    {
                    }
                    break;

                case "EndYear":
                    try
                    {
                        endYear = XmlConvert.ToInt32(reader.Value);
                    }
                    catch
                    {
                    }
                    break;

                // For example, "300" sets 300, while "300px" throws inside the try and
                // CaptionWidth stays at its earlier value.
                case "CaptionWidth":
                    try
                    {
                        captionWidth = XmlConvert.ToInt32(reader.Value);
                    }
                    catch
                    {
                    }
                    break;

                case "CalendarStep":
                    calendarStep = reader.Value;
                    break;

                // The XML name ShowEnterpriseMilestones maps to the ShowMilestones property.
                // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0", so "True" throws
                // and the old value is kept. WriteXml writes the lower-case forms.
                case "ShowEnterpriseMilestones":
                    try
                    {
                        bShowMilestones = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                    break;

                case "ShowLegend":
                    try
                    {
                        bShowLegend = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                    break;

                case "TodayBased":
                    try
                    {
                        bTodayBased = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                    break;

                case "ShowProjectMilestones":
                    try
                    {
                        bShowProjectMilestones = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                    break;

                case "AllColumnsAsCaption":
                    try
                    {
                        bAllColumnsAsCaption = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                    break;

                case "DataSetWidth":
                    try
                    {
                        dataSetWidth = XmlConvert.ToInt32(reader.Value);
                    }
                    catch
                    {
                    }
                    break;

                case "MaxDataSetWidth":
                    try
                    {
                        maxDataSetWidth = XmlConvert.ToInt32(reader.Value);
                    }
                    catch
                    {
                    }
                    break;
                case "HeaderBackColorColumn":
                    headerBackColorColumn = reader.Value;
                    break;

                case "HeaderTextColorColumn":
                    headerTextColorColumn = reader.Value;
                    break;

                case "BarBackColorColumn":
                    this.BarBackColorColumn = reader.Value;
                    break;

                case "BarTextColorColumn":
                    this.BarTextColorColumn = reader.Value;
                    break;

                case "GanttRowHeaderStyle":

                    AlfaGuiScheme.GanttRowHeaderStyling lGanttRowHeaderStyle;
                    // Enum.TryParse also accepts a numeric string. Any text it rejects resets the
                    // style to Icon, even if the context constructor chose something else.
                    if (Enum.TryParse(reader.Value, out lGanttRowHeaderStyle))
                        this.GanttRowHeaderStyle = lGanttRowHeaderStyle;
                    else
                        this.GanttRowHeaderStyle = AlfaGuiScheme.GanttRowHeaderStyling.Icon;

                    break;

                case "GanttStyle":
                    // TryParse writes straight into the field and sets it to the enum default on
                    // failure. The fallback then overwrites that, so a bad value always ends up as
                    // DetailedGantt and never keeps the previous style.
                    if (!Enum.TryParse(reader.Value, out ganttStyle))
                    {
                        ganttStyle = AlfaGanttStyle.DetailedGantt;
                    }
                    break;
            }
        }

        // Returns from the attributes to the element, so IsEmptyElement describes the GanttReport
        // element itself.
        reader.MoveToElement();

        // A self-closing GanttReport has no end tag, so the child loop must be skipped or it would
        // read past the element.
        if (reader.IsEmptyElement)
        {
            return;
        }

        // Reads one node at a time until the GanttReport end tag. Recognised children read their
        // own subtree. Elements with other names are stepped over node by node, so their
        // descendants still pass through this switch.
        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    {
                        switch (reader.Name)
                        {
                            case "Item":
                                var item = new GanttReportItem();
                                item.ReadXml(reader);
                                // Duplicate names are dropped only for a
                                // GanttDataWorkbenchReportDef, where the first item wins. For
                                // example, two Item elements named "A" give two items on a plain
                                // definition but one on a workbench definition.
                                if (!(this is GanttDataWorkbenchReportDef)
                                    || items.FindByName(item.Name) == null)
                                    items.Add(item);
                                break;
                            case "Connection":
                                var connection = new GanttReportConnection();
                                connection.ReadXml(reader);
                                connections.Add(connection);
                                break;
                            case "ColorRule":
                                var colorRule = new ReportColorRule();
                                colorRule.ReadXml(reader);
                                colorRules.Add(colorRule);
                                break;
                            // Only one connection query is kept. A later element of this kind
                            // replaces an earlier one.
                            case "GanttReportConnectionQuery":
                                var gConnectionQuery = new GanttReportConnectionQuery();
                                gConnectionQuery.ReadXml(reader);
                                this.ConnectionQuery = gConnectionQuery;
                                break;
                            case "GanttReportLabelDef":
                                var g = new GanttReportLabelDef();
                                g.ReadXml(reader);
                                LabelDef = g;
                                break;
                        }
                        break;
                    }

                case XmlNodeType.EndElement:
                    // Only the GanttReport end tag ends the read. Any other end tag that reaches
                    // this loop is ignored.
                    if (reader.Name == XMLTAG)
                    {
                        return;
                    }
                    break;

            }
        }
    }
    #region IAlfaXmlSerializable Membri di

    /// <summary>
    /// Children are written as items, connections, the connection query, colour rules, then
    /// LabelDef. Label column settings are not written here.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
        writer.WriteStartElement(XMLTAG);
        if (!string.IsNullOrEmpty(caption))
        {
            writer.WriteAttributeString("Caption", caption);
        }
        // Both years and CaptionWidth are written even when they still hold their defaults, so a
        // reread always gets explicit values.
        writer.WriteAttributeString("StartYear", XmlConvert.ToString(startYear));
        writer.WriteAttributeString("EndYear", XmlConvert.ToString(endYear));
        writer.WriteAttributeString("CaptionWidth", XmlConvert.ToString(captionWidth));
        if (!string.IsNullOrEmpty(calendarStep))
        {
            writer.WriteAttributeString("CalendarStep", calendarStep);
        }
        writer.WriteAttributeString("ShowEnterpriseMilestones", XmlConvert.ToString(bShowMilestones));
        writer.WriteAttributeString("ShowLegend", XmlConvert.ToString(bShowLegend));
        writer.WriteAttributeString("TodayBased", XmlConvert.ToString(bTodayBased));
        writer.WriteAttributeString("ShowProjectMilestones", XmlConvert.ToString(bShowProjectMilestones));
        writer.WriteAttributeString("AllColumnsAsCaption", XmlConvert.ToString(bAllColumnsAsCaption));

        writer.WriteAttributeString("DataSetWidth", XmlConvert.ToString(dataSetWidth));
        writer.WriteAttributeString("MaxDataSetWidth", XmlConvert.ToString(maxDataSetWidth));

        writer.WriteAttributeString("HeaderBackColorColumn", headerBackColorColumn);
        writer.WriteAttributeString("HeaderTextColorColumn", headerTextColorColumn);
        writer.WriteAttributeString("BarBackColorColumn", barBackColorColumn);
        writer.WriteAttributeString("BarTextColorColumn", barTextColorColumn);

        // Enum ToString writes the member name, which Enum.TryParse in ReadXml accepts. A value
        // with no named member is written as its number, which TryParse also accepts.
        writer.WriteAttributeString("GanttStyle", ganttStyle.ToString());

        writer.WriteAttributeString("GanttRowHeaderStyle", GanttRowHeaderStyle.ToString());

        // These three attributes are written only for a workbench definition, matching the cases
        // ReadXml applies only to one. DataSetProperties is joined with commas to match the split
        // on read.
        var ganttDataWorkBenchReportDef = this as GanttDataWorkbenchReportDef;
        if (ganttDataWorkBenchReportDef != null)
        {
            writer.WriteAttributeString("StartDateProperty", ganttDataWorkBenchReportDef.startDateProperty.ToString());
            writer.WriteAttributeString("EndDateProperty", ganttDataWorkBenchReportDef.EndDateProperty.ToString());
            writer.WriteAttributeString("DataSetProperties", ganttDataWorkBenchReportDef.DataSetProperties.ToCommaString());
        }

        int i;
        for (i = 0; i < items.Count; ++i)
        {
            // The cast requires every entry in items to be a GanttReportItem. Any other type
            // throws InvalidCastException partway through the write.
            var item = (GanttReportItem)items[i];
            item.WriteXml(writer);
        }
        for (i = 0; i < connections.Count; ++i)
        {
            var con = (GanttReportConnection)connections[i];
            con.WriteXml(writer);
        }
        if (this.ConnectionQuery != null)
        {
            this.ConnectionQuery.WriteXml(writer);
        }
        for (i = 0; i < colorRules.Count; ++i)
        {
            var colorRule = (ReportColorRule)colorRules[i];
            colorRule.WriteXml(writer);
        }
        if (this.LabelDef != null)
        {
            this.LabelDef.WriteXml(writer);
        }

        writer.WriteEndElement();
    }
    #endregion

    #region INameable Membri di

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }
    #endregion

    /// <summary>
    /// Picks the first non-empty label from caption, then name, then "Report". For example, caption
    /// "" and name "Plan" give "Plan".
    /// </summary>
    public string ToDesignString()
    {
        string label = caption;
        if (label == "")
            label = name;
        if (label == "")
            label = "Report";
        return label;
    }

    public string HeaderBackColorColumn
    {
        get { return headerBackColorColumn; }
        set { headerBackColorColumn = value; }
    }

    public string HeaderTextColorColumn
    {
        get { return headerTextColorColumn; }
        set { headerTextColorColumn = value; }
    }

    public string BarBackColorColumn
    {
        get { return barBackColorColumn; }
        set { barBackColorColumn = value; }
    }

    public string BarTextColorColumn
    {
        get { return barTextColorColumn; }
        set { barTextColorColumn = value; }
    }
}


/// <summary>
/// One node in a tree of Gantt items. Its Items list holds nested GanttReportItem children, and
/// Milestones holds its milestones. Each node reads and writes its own Item element recursively.
/// </summary>
public class GanttReportItem : IAlfaXmlSerializable, INameable, IReportQuery
{
    public const string XMLTAG = "Item";

    private string name = "";

    private string paramName = "";

    private string itemsQuery = "";

    private string lcQuery = "";

    /// <summary>
    /// Defaults used when the XML omits the attribute: a red, visible rectangle.
    /// </summary>
    private AlfaGanttItemType ganttItemType = AlfaGanttItemType.Rectangle;

    private Color color = Color.Red;

    private bool bVisible = true;

    private NameableObjectArray items = new NameableObjectArray();

    private NameableObjectArray milestones = new NameableObjectArray();

    /// <summary>
    /// Holds the enum default until set. ReadXml maps an unparseable value to LeftToRight.
    /// </summary>
    private TextOrientation textOrientation;

    public string XmlElementTag => "Item";

    public string ItemsQuery
    {
        get
        {
            return itemsQuery;
        }
        set
        {
            itemsQuery = value;
        }
    }

    public string LCQuery
    {
        get
        {
            return lcQuery;
        }
        set
        {
            lcQuery = value;
        }
    }

    public string ParamName
    {
        get
        {
            return paramName;
        }
        set
        {
            paramName = value;
        }
    }

    public AlfaGanttItemType GanttItemType
    {
        get
        {
            return ganttItemType;
        }
        set
        {
            ganttItemType = value;
        }
    }

    public Color Color
    {
        get { return color; }
        set { color = value; }
    }

    public bool Visible
    {
        get { return bVisible; }
        set { bVisible = value; }
    }

    public TextOrientation TextOrientation
    {
        get { return textOrientation; }
        set { textOrientation = value; }
    }

    public NameableObjectArray Items
    {
        get { return items; }
    }

    public NameableObjectArray Milestones
    {
        get { return milestones; }
    }

    protected string labeltext = "";
    protected string labelforecolor = "";
    protected string labelbackgroundcolor = "";
    protected string labelbordercolor = "";
    protected string labelheight = "";


    public GanttReportItem()
    {
    }

    /// <summary>
    /// Expects the reader on an Item start element and returns with it on the matching end tag.
    /// Name and ParamName are trimmed, but the two queries are kept exactly as written.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        for (int attribIndex = 0; attribIndex < reader.AttributeCount; ++attribIndex)
        {
            reader.MoveToAttribute(attribIndex);
            switch (reader.Name)
            {
                case "Name":
                    name = reader.Value.Trim();
                    break;
                case "ParamName":
                    paramName = reader.Value.Trim();
                    break;
                case "ItemsQuery":
                    itemsQuery = reader.Value;
                    break;
                case "LCQuery":
                    lcQuery = reader.Value;
                    break;
                // Enum.Parse has no surrounding try, so an unknown type name throws
                // ArgumentException out of this method and out of the parent's ReadXml.
                case "GanttItemType":
                    ganttItemType = (AlfaGanttItemType)
                        Enum.Parse(typeof(AlfaGanttItemType), reader.Value);
                    break;
                case "Color":
                    try
                    {
                        // Blank text keeps the current colour, Red by default.
                        // ColorTranslator.FromHtml accepts forms such as "#00FF00" or a known
                        // colour name. A value it rejects is swallowed and the old colour stays.
                        if (!string.IsNullOrWhiteSpace(reader.Value))
                            color = ColorTranslator.FromHtml(reader.Value);
                    }
                    catch
                    {
                    }
                    break;
                case "Visible":
                    try
                    {
                        Visible = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                    break;

                case "TextOrientation":
                    if (!Enum.TryParse(reader.Value, out textOrientation))
                        textOrientation = TextOrientation.LeftToRight;
                    break;
            }
        }

        reader.MoveToElement();

        if (reader.IsEmptyElement)
        {
            return;
        }

        // A nested Item calls this method recursively and consumes its own end tag. The next
        // "Item" end tag seen here therefore closes this element.
        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    if (reader.Name.Equals("Item"))
                    {
                        var item = new GanttReportItem();
                        item.ReadXml(reader);
                        items.Add(item);
                    }
                    else if (reader.Name.Equals("Milestone"))
                    {
                        var ms = new GanttReportMilestone();
                        ms.ReadXml(reader);
                        milestones.Add(ms);
                    }
                    break;
                case XmlNodeType.EndElement:
                    if (reader.Name == "Item")
                    {
                        return;
                    }
                    break;
            }
        }
    }


    /// <summary>
    /// Empty string attributes are omitted. Type, colour, visibility and orientation are always
    /// written. ColorTranslator.ToHtml gives a known name such as "Red" or a "#RRGGBB" value, and
    /// either form reads back, though alpha is not stored.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
        writer.WriteStartElement("Item");
        if (!string.IsNullOrEmpty(name))
        {
            writer.WriteAttributeString("Name", name);
        }
        if (!string.IsNullOrEmpty(paramName))
        {
            writer.WriteAttributeString("ParamName", paramName);
        }
        if (!string.IsNullOrEmpty(itemsQuery))
        {
            writer.WriteAttributeString("ItemsQuery", itemsQuery);
        }
        if (!string.IsNullOrEmpty(lcQuery))
        {
            writer.WriteAttributeString("LCQuery", lcQuery);
        }
        writer.WriteAttributeString("GanttItemType", ganttItemType.ToString());
        writer.WriteAttributeString("Color", ColorTranslator.ToHtml(color));
        writer.WriteAttributeString("Visible", XmlConvert.ToString(bVisible));

        writer.WriteAttributeString("TextOrientation", textOrientation.ToString());

        
        // Nested items are written before milestones. ReadXml appends each to its own list, so the
        // order within each list survives a round trip.
        for (int i = 0; i < items.Count; ++i)
        {
            var item = (GanttReportItem)items[i];
            item.WriteXml(writer);
        }

        for (int i = 0; i < milestones.Count; ++i)
        {
            var ms = (GanttReportMilestone)milestones[i];
            ms.WriteXml(writer);
        }

        writer.WriteEndElement();
    }
    #region INameable Membri di

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }
    #endregion
    #region IReportQuery Membri di

    /// <summary>
    /// Query, NativeSqlEditor and AQLEditor are three views of the same ItemsQuery field. Each
    /// setter trims its input, so a null value throws NullReferenceException.
    /// </summary>
    public string Query
    {
        get
        {
            return ItemsQuery;
        }
        set
        {
            ItemsQuery = value.Trim();
        }
    }
    #endregion

    #region DrabeDexEditorTextBoxParentSupporter Membri di

    public string NativeSqlEditor
    {
        get
        {
            return ItemsQuery;
        }
        set
        {
            ItemsQuery = value.Trim();
        }
    }
    #endregion
    #region IAQLEditorTextBoxParentSupporter Membri di

    public string AQLEditor
    {
        get
        {
            return ItemsQuery;
        }
        set
        {
            ItemsQuery = value.Trim();
        }
    }
    #endregion
    /// <summary>
    /// Uses Name if it has one. Otherwise it flattens the query's CR, LF and tabs to spaces and,
    /// when AlfaSqlParser.IsAQL accepts the text, drops everything up to and including the first
    /// "FIND ". For example, "FIND\tProjects" becomes "Projects". The result is capped at 35
    /// characters: a 40-character label becomes its first 32 characters plus "...".
    /// </summary>
    public string ToDesignString()
    {
        string label = Name;
        if (label == "" && Query != "")
        {
            label = Query;
            label = label.Replace('\r', ' ');
            label = label.Replace('\n', ' ');
            label = label.Replace('\t', ' ');

            if (AlfaSqlParser.IsAQL(label))
            {
                int index = label.IndexOf("FIND ", StringComparison.InvariantCultureIgnoreCase);
                if (index != -1)
                    label = label.Substring(index + 5);
            }
        }
        if (label == "")
            label = XMLTAG;
        if (label.Length > 35)
            label = label.Substring(0, 32) + "...";
        return label;
    }

    public string GanttItemTypeDesign
    {
        get
        {
            return ganttItemType.ToString();
        }
        // Unlike ReadXml, which throws, an unknown or null name is caught here and becomes
        // Milestone.
        set
        {
            try
            {
                ganttItemType = (AlfaGanttItemType)Enum.Parse(typeof(AlfaGanttItemType), value);
            }
            catch
            {
                ganttItemType = AlfaGanttItemType.Milestone;
            }
        }
    }

    public string LabelText
    {
        get { return this.labeltext; }
        set { this.labeltext = value; }
    }

    public string LabelForeColor
    {
        get { return this.labelforecolor; }
        set { this.labelforecolor = value; }
    }

    public string LabelBackgroundColor
    {
        get { return this.labelbackgroundcolor; }
        set { this.labelbackgroundcolor = value; }
    }

    public string LabelBorderColor
    {
        get { return this.labelbordercolor; }
        set { this.labelbordercolor = value; }
    }

    public string LabelHeight
    {
        get { return this.labelheight; }
        set { this.labelheight = value; }
    }

}



/// <summary>
/// Shared base for query-driven connections. A subclass supplies the element tag, reads its extra
/// attributes from what ReadAllXmlAttributes leaves over, and writes its own content inside the
/// start and end tags written here.
/// </summary>
public abstract class GanttReportConnectionBase : IAlfaXmlSerializable, IReportQuery
{
    public string Query { get; set; } = string.Empty;
    public string From { get; set; } = string.Empty;
    public string To { get; set; } = string.Empty;
    public string Date { get; set; } = string.Empty;
    public string ParamName { get; set; } = string.Empty;


    #region IAlfaXmlSerializable Members

    public string XmlElementTag => XmlTag;
    public abstract string XmlTag { get; }
    /// <summary>
    /// GanttReportConnection hides this with its own Name. Code holding a GanttReportConnectionBase
    /// reference sees this separate property, which the subclass's attribute reading does not set.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public GanttReportConnectionBase()
    {

    }

    /// <summary>
    /// Template read: the subclass handles the attributes, then the loop skips child nodes until an
    /// end tag named XmlTag. A self-closing element returns right away because it has no end tag.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        ReadXmlAttributes(reader);

        reader.MoveToElement();

        if (reader.IsEmptyElement)
        {
            return;
        }

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.EndElement:
                    if (reader.Name == this.XmlTag)
                    {
                        return;
                    }
                    break;
            }
        }
    }

    public abstract void ReadXmlAttributes(XmlReader reader);


    /// <summary>
    /// Assigns the five common attributes to this object and returns every other attribute by name
    /// for the subclass to interpret. ParamName is trimmed, while Query, From, To and Date are
    /// stored verbatim.
    /// </summary>
    protected NameValueCollection ReadAllXmlAttributes(XmlReader reader)
    {
        var result = new NameValueCollection();

        for (int attribIndex = 0; attribIndex < reader.AttributeCount; ++attribIndex)
        {
            reader.MoveToAttribute(attribIndex);
            switch (reader.Name)
            {
                case "ParamName":
                    ParamName = reader.Value.Trim();
                    break;
                case "From":
                    this.From = reader.Value;
                    break;
                case "To":
                    this.To = reader.Value;
                    break;
                case "Date":
                    this.Date = reader.Value;
                    break;
                case "Query":
                    this.Query = reader.Value;
                    break;

                default:
                    result.Add(reader.Name, reader.Value);
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Writes only the non-empty common attributes. An omitted attribute leaves the string.Empty
    /// initializer in place on reread.
    /// </summary>
    protected void WriteCommonXmlAttributes(AlfaXmlWriter writer)
    {
        if (!string.IsNullOrEmpty(ParamName))
        {
            writer.WriteAttributeString("ParamName", ParamName);
        }
        if (!string.IsNullOrEmpty(Query))
        {
            writer.WriteAttributeString("Query", Query);
        }
        if (!string.IsNullOrEmpty(From))
        {
            writer.WriteAttributeString("From", From);
        }
        if (!string.IsNullOrEmpty(To))
        {
            writer.WriteAttributeString("To", To);
        }
        if (!string.IsNullOrEmpty(Date))
        {
            writer.WriteAttributeString("Date", Date);
        }
    }

    /// <summary>
    /// Fixes the element frame so subclasses only supply what goes between the start and end tags.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
        writer.WriteStartElement(XmlTag);

        WriteXmlContent(writer);
       
        writer.WriteEndElement();
    }

    public abstract void WriteXmlContent(AlfaXmlWriter writer);

    #endregion

    /// <summary>
    /// Returns the query flattened to one line, with the part up to the first "FIND " removed for
    /// AQL text. It returns an empty string when Query.HasContent() is false. No length cap is
    /// applied here.
    /// </summary>
    public virtual string ToDesignString()
    {
        string label = string.Empty;
        if (Query.HasContent())
        {
            label = Query;
            label = label.Replace('\r', ' ');
            label = label.Replace('\n', ' ');
            label = label.Replace('\t', ' ');

            if (AlfaSqlParser.IsAQL(label))
            {
                int index = label.IndexOf("FIND ", StringComparison.InvariantCultureIgnoreCase);
                if (index != -1)
                    label = label.Substring(index + 5);
            }
        }
        return label;
    }

    #region DrabeDexEditorTextBoxParentSupporter Membri di

    public string NativeSqlEditor
    {
        get
        {
            return Query;
        }
        set
        {
            Query = value.Trim();
        }
    }
    #endregion
    #region IAQLEditorTextBoxParentSupporter Membri di

    public string AQLEditor
    {
        get
        {
            return Query;
        }
        set
        {
            Query = value.Trim();
        }
    }
    #endregion
}

/// <summary>
/// A named, coloured connection with optional legend grouping, read and written through the base
/// class's attribute handling.
/// </summary>
public class GanttReportConnection : GanttReportConnectionBase, INameable
{
    public const string XMLTAG = "Connection";

    /// <summary>
    /// Hides the base Name, so the value read from XML and written back lives only here.
    /// </summary>
    public new string Name { get; set; } = string.Empty;

    public Color Color { get; set; } = Color.Red;

    public string LegendGroupName { get; set; } = string.Empty;
    public string LegendItemName { get; set; } = string.Empty;

    public override string XmlTag => XMLTAG;

    /// <summary>
    /// Works only on the attributes the base did not consume, so From, To, Date, Query and
    /// ParamName never reach this switch. A colour FromHtml rejects leaves the current colour, Red
    /// by default.
    /// </summary>
    public override void ReadXmlAttributes(XmlReader reader)
    {
        var attribs = ReadAllXmlAttributes(reader);

        foreach (string key in attribs.AllKeys)
        {
            var val = attribs[key];
            switch (key)
            {
                case "Color":
                    try
                    {
                        Color = ColorTranslator.FromHtml(val);
                    }
                    catch
                    {
                    }
                    break;
                case "Name":
                    Name = val.Trim();
                    break;
                case "LegendGroupName":
                    LegendGroupName = val;
                    break;
                case "LegendItemName":
                    LegendItemName = val;
                    break;
            }
        }
    }

    /// <summary>
    /// Common attributes go first. Color is always written, while the legend names and Name are
    /// written only when they are non-empty.
    /// </summary>
    public override void WriteXmlContent(AlfaXmlWriter writer)
    {
        base.WriteCommonXmlAttributes(writer);
        writer.WriteAttributeString("Color", ColorTranslator.ToHtml(Color));

        if (LegendGroupName.HasContent())
            writer.WriteAttributeString("LegendGroupName", LegendGroupName);

        if (LegendItemName.HasContent())
            writer.WriteAttributeString("LegendItemName", LegendItemName);

        if (!string.IsNullOrEmpty(Name))
        {
            writer.WriteAttributeString("Name", Name);
        }
    }

    /// <summary>
    /// Falls back from Name to the base query label and then to "Connection", then caps the result
    /// at 35 characters by keeping 32 and adding "...".
    /// </summary>
    public override string ToDesignString()
    {
        string label = Name;
        if (label.IsEmptyOrNull()) label = base.ToDesignString();
        if (label.IsEmptyOrNull()) label = XMLTAG;
        if (label.Length > 35)
            label = label.Substring(0, 32) + "...";
        return label;
    }
}
