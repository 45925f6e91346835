/*
 * Holds the settings of a circular roadmap report: its size, colors, grid and label switches, item
 * size bounds, the result column names it reads, three report queries, and nested shape, connector
 * and connection-query definitions. GetColumnName turns a logical column key into either the
 * configured column name or the key itself. ReadXml(string) wraps the text in a reader and passes
 * the matching element to ReadXml(XmlReader), which reads attributes first and then child
 * elements. WriteXml writes every attribute ReadXml reads except SHAPECOL, then the nested
 * definitions and queries as children. The template class lists the property-grid entries, and the
 * descriptor binds a def to that template and opens nested editors for the shape and connector
 * definitions.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;

namespace ITPlanSolution
{
	/// <summary>
	/// Serializable through IAlfaXmlSerializable. XmlElementTag reports XMLTAG, the same name
	/// WriteXml opens and ReadXml(string) looks for.
	/// </summary>
	public class CircularRoadmapReportDef : IAlfaXmlSerializable
	{
		public const string XMLTAG = "CircularRoadmapReportDef";
		/// <summary>
		/// Child element name that ReadXml reads as a ReportQueryDef. Which of the three query
		/// slots it fills depends on the parsed query's Name, not on its position in the XML.
		/// </summary>
		public const string Query_XMLTAG = "Query";

		public string XmlElementTag => XMLTAG;

		/// <summary>
		/// Default column names. Each one is both the key GetColumnName matches on and the name it
		/// returns when no override is set. They are static and not readonly, so assigning one
		/// changes the key and the fallback for every instance.
		/// </summary>
		public static string DefLabelColumn       = "A_LABEL";
		public static string DefValueColumn       = "A_VALUE";
		public static string DefViewColumn        = "A_VIEW";
		public static string DefTooltipColumn     = "A_TOOLTIP";
        public static string DefSectorIdColumn = "REFSTR";
        public static string DefSectorRefColumn = "SECTORREF";
        public static string DefAngularValueColumn      = "A_ANGVALUE";
        public static string DefAxialValueColumn        = "A_AXVALUE";
        public static string DefPowerValueColumn        = "A_PVALUE";
        public static string DefPowerSemValueColumn     = "A_PSEMVALUE";
        public static string DefColorColumn             = "A_COLOR";
        public static string DefBorderColorColumn       = "A_BORDERCOLOR";
        public static string DefLegendGroupColumn = "A_LEGENDGROUP";
        public static string DefLegendEntryColumn = "A_LEGENDENTRY";

        /// <summary>
        /// Used only as the initial ItemShapeNameColumn of ShapeSourceDef. GetColumnName has no
        /// branch for it, so GetColumnName(DefShapeColumn) returns "".
        /// </summary>
        public const string DefShapeColumn = "A_SHAPE";



        private string name = "";
        /// <summary>
        /// Width and height start at 500 by 400. WriteXml skips either one when it is 0, so a 0 is
        /// not stored, and a fresh instance that reads the XML back keeps 500 or 400.
        /// </summary>
        private int width = 500;
        private int height = 400;
        /// <summary>
        /// Read and written as a plain integer. No range is enforced here.
        /// </summary>
        private int plotSectorLineExtension = 0;
        private bool bAddPowerToTooltip = true;
        private bool bLeftItemLeftLabel = true;
        private bool bDrawShellGrid = true;
        private bool bDrawSectorGrid = true;
        private bool bShowItemLabel = true;
        private Color plotAreaBackColor = Color.White;
        private Color plotAreaBorderColor = Color.LightGray;
        private Color defaultShellColor = Color.White;
        private Color sectorLabelColor = Color.Black;
        private Color shellLabelColor = Color.Black;
        private Color itemLabelColor = Color.Black;
        private Color gridColor = Color.Gray;
        /// <summary>
        /// Lower and upper item size bounds. Setters and ReadXml store them as given.
        /// </summary>
        private int minItemSize = 8;
        private int maxItemSize = 24;

        /// <summary>
        /// Main, sector and shell queries. The constructor names the last two SQ and SHQ. ReadXml
        /// uses those names to route parsed queries back into these slots. WriteXml dereferences
        /// all three, so they must be non-null when writing.
        /// </summary>
        private ReportQueryDef query = new();
        private ReportQueryDef sectorQuery = new();
        private ReportQueryDef shellQuery = new();

        /// <summary>
        /// A fresh def uses a fixed shape, with names taken from the query column A_SHAPE. A
        /// SHAPECOL attribute in ReadXml replaces this with a GeometricShape definition, and a
        /// PortfolioShapeSourceDef child replaces it entirely.
        /// </summary>
        public PortfolioShapeSourceDef ShapeSourceDef { get; set; } = new()
        {
            ItemShapeType       = PortfolioItemShapeType.FixedShape,
            ItemShapeSource     = PortfolioItemShapeSource.Query,
            ItemShapeNameColumn = DefShapeColumn
        };
        public PortfolioReportConnectorsDef ConnectorsDef { get; set; } = new PortfolioReportConnectorsDef();
        public PortfolioConnectionsQueryDef ConnectionQuery { get; set; } = new PortfolioConnectionsQueryDef();


        /// <summary>
        /// Column name overrides. An empty string means not configured: GetColumnName then falls
        /// back to the Def* name, and WriteXml leaves the attribute out.
        /// </summary>
        private string labelColumn = "";
        private string valueColumn = "";
        private string viewColumn = "";
        private string tooltipColumn = "";
        private string sectorIdColumn = "";
        private string sectorRefColumn = "";
        private string angularValueColumn = "";
        private string axialValueColumn = "";
        private string powerValueColumn = "";
        private string powerSemValueColumn = "";
        private string colorColumn = "";
        private string borderColorColumn = "";
        private string legendEntryColumn = "";
        private string legendGroupColumn = "";

        /// <summary>
        /// Highlight for selected items. ReadXml only accepts a width that parses as a number and
        /// is not negative; anything else keeps the current width.
        /// </summary>
        public Color SelectionOutlineColor { get; set; } = Color.Gray;
        public double SelectionOutlineWidth { get; set; } = 5d;

        public CircularRoadmapReportDef()
        {
            // These names let ReadXml tell the sector and shell queries apart from the main query.
            // A parsed query named SQ goes to sectorQuery, SHQ goes to shellQuery, and any other
            // name except CQ goes to the main query.
            sectorQuery.Name = "SQ";
            shellQuery.Name = "SHQ";
        }

        public bool LeftItemLeftLabel
        {
            get { return this.bLeftItemLeftLabel; }
            set { this.bLeftItemLeftLabel = value; }
        }

        public bool AddPowerToTooltip
        {
            get { return this.bAddPowerToTooltip; }
            set { this.bAddPowerToTooltip = value; }
        }

        public int MinItemSize
        {
            get { return this.minItemSize; }
            set { this.minItemSize = value; }
        }

        public int MaxItemSize
        {
            get { return this.maxItemSize; }
            set { this.maxItemSize = value; }
        }

        public int PlotSectorLineExtension
        {
            get { return this.plotSectorLineExtension; }
            set { this.plotSectorLineExtension = value; }
        }

        public Color DefaultShellColor
        {
            get { return this.defaultShellColor; }
            set { this.defaultShellColor = value; }
        }

        public Color PlotAreaBackColor
        {
            get { return this.plotAreaBackColor; }
            set { this.plotAreaBackColor = value; }
        }

        public Color PlotAreaBorderColor
        {
            get { return this.plotAreaBorderColor; }
            set { this.plotAreaBorderColor = value; }
        }

        public Color SectorLabelColor
        {
            get { return this.sectorLabelColor; }
            set { this.sectorLabelColor = value; }
        }

        public Color ShellLabelColor
        {
            get { return this.shellLabelColor; }
            set { this.shellLabelColor = value; }
        }

        public Color ItemLabelColor
        {
            get { return this.itemLabelColor; }
            set { this.itemLabelColor = value; }
        }

        public Color GridColor
        {
            get { return this.gridColor; }
            set { this.gridColor = value; }
        }

        public bool ShowItemLabel
        {
            get { return this.bShowItemLabel; }
            set { this.bShowItemLabel = value; }
        }

        public bool DrawSectorGrid
        {
            get { return this.bDrawSectorGrid; }
            set { this.bDrawSectorGrid = value; }
        }

        public bool DrawShellGrid
        {
            get { return this.bDrawShellGrid; }
            set { this.bDrawShellGrid = value; }
        }

        /// <summary>
        /// Name is not among the attributes that ReadXml or WriteXml handle, so it does not survive
        /// an XML round trip.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// No validation. Setting 0 makes WriteXml omit the Width attribute.
        /// </summary>
        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        public int Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        /// <summary>
        /// Setting "" makes GetColumnName fall back to DefSectorIdColumn again. The same holds for
        /// every column property below.
        /// </summary>
        public string SectorIdColumn
        {
            get { return this.sectorIdColumn; }
            set { this.sectorIdColumn = value; }
        }

        public string SectorRefColumn
        {
            get { return this.sectorRefColumn; }
            set { this.sectorRefColumn = value; }
        }

        public string ValueColumn
        {
            get { return this.valueColumn; }
            set { this.valueColumn = value; }
        }

        public string LabelColumn
        {
            get { return this.labelColumn; }
            set { this.labelColumn = value; }
        }

        public string ViewColumn
        {
            get { return this.viewColumn; }
            set { this.viewColumn = value; }
        }

        public string TooltipColumn
        {
            get { return this.tooltipColumn; }
            set { this.tooltipColumn = value; }
        }

        public string AngularValueColumn
        {
            get { return this.angularValueColumn; }
            set { this.angularValueColumn = value; }
        }

        public string AxialValueColumn
        {
            get { return this.axialValueColumn; }
            set { this.axialValueColumn = value; }
        }

        public string PowerValueColumn
        {
            get { return this.powerValueColumn; }
            set { this.powerValueColumn = value; }
        }

        public string PowerSemValueColumn
        {
            get { return this.powerSemValueColumn; }
            set { this.powerSemValueColumn = value; }
        }

        public string ColorColumn
        {
            get { return this.colorColumn; }
            set { this.colorColumn = value; }
        }

        public string BorderColorColumn
        {
            get { return this.borderColorColumn; }
            set { this.borderColorColumn = value; }
        }

        public string LegendGroupColumn
        {
            get { return this.legendGroupColumn; }
            set { this.legendGroupColumn = value; }
        }

        public string LegendEntryColumn
        {
            get { return this.legendEntryColumn; }
            set { this.legendEntryColumn = value; }
        }

        /// <summary>
        /// Replacing a query object here also replaces what WriteXml writes. A query whose Name is
        /// SQ or SHQ that is written through this slot is read back into the sector or shell slot
        /// instead.
        /// </summary>
        public ReportQueryDef Query
        {
            get { return this.query; }
            set { this.query = value; }
        }

        public ReportQueryDef SectorQuery
        {
            get { return this.sectorQuery; }
            set { this.sectorQuery = value; }
        }

        public ReportQueryDef ShellQuery
        {
            get { return this.shellQuery; }
            set { this.shellQuery = value; }
        }

        /// <summary>
        /// Compares aColumnType by value with each Def* key in turn; the first match decides. For
        /// that key it returns the configured override if it is not "", otherwise the key itself.
        /// For example, "A_VALUE" returns "A_VALUE" while valueColumn is "", and returns "COST"
        /// once valueColumn is "COST". An override set to null passes the != "" test, so null is
        /// returned.
        /// </summary>
        public string GetColumnName(string aColumnType)
        {
            if (aColumnType == DefSectorIdColumn)
            {
                if (this.sectorIdColumn != "")
                    return this.sectorIdColumn;
                return DefSectorIdColumn;
            }
            else if (aColumnType == DefSectorRefColumn)
            {
                if (this.sectorRefColumn != "")
                    return this.sectorRefColumn;
                return DefSectorRefColumn;
            }
            else if (aColumnType == DefValueColumn)
            {
                if (this.valueColumn != "")
                    return this.valueColumn;
                return DefValueColumn;
            }
            else if (aColumnType == DefLabelColumn)
            {
                if (this.labelColumn != "")
                    return this.labelColumn;
                return DefLabelColumn;
            }
            else if (aColumnType == DefTooltipColumn)
            {
                if (this.tooltipColumn != "")
                    return this.tooltipColumn;
                return DefTooltipColumn;
            }
            else if (aColumnType == DefColorColumn)
            {
                if (this.colorColumn != "")
                    return this.colorColumn;
                return DefColorColumn;
            }
            else if (aColumnType == DefBorderColorColumn)
            {
                if (this.borderColorColumn != "")
                    return this.borderColorColumn;
                return DefBorderColorColumn;
            }
            else if (aColumnType == DefAngularValueColumn)
            {
                if (this.angularValueColumn != "")
                    return this.angularValueColumn;
                return DefAngularValueColumn;
            }
            else if (aColumnType == DefAxialValueColumn)
            {
                if (this.axialValueColumn != "")
                    return this.axialValueColumn;
                return DefAxialValueColumn;
            }
            else if (aColumnType == DefPowerValueColumn)
            {
                if (this.powerValueColumn != "")
                    return this.powerValueColumn;
                return DefPowerValueColumn;
            }
            else if (aColumnType == DefPowerSemValueColumn)
            {
                if (this.powerSemValueColumn != "")
                    return this.powerSemValueColumn;
                return DefPowerSemValueColumn;
            }
            else if (aColumnType == DefViewColumn)
            {
                if (this.viewColumn != "")
                    return this.viewColumn;
                return DefViewColumn;
            }
            else if (aColumnType == DefLegendGroupColumn)
            {
                if (this.legendGroupColumn != "")
                    return this.legendGroupColumn;
                return DefLegendGroupColumn;
            }
            else if (aColumnType == DefLegendEntryColumn)
            {
                if (this.legendEntryColumn != "")
                    return this.legendEntryColumn;
                return DefLegendEntryColumn;
            }
            // Keys with no branch, including DefShapeColumn and any misspelled key, return ""
            // rather than a default.
            return "";
        }

        /// <summary>
        /// Parses a whole XML string and loads the first element named XMLTAG. The string ""
        /// returns with nothing changed. A null string is not caught by this check and reaches the
        /// StringReader constructor, which throws. Malformed XML throws from Read after the finally
        /// block has closed both readers.
        /// </summary>
        public void ReadXml(string aDef)
        {
            if (aDef == "")
                return;
            XmlTextReader reader = null;
            StringReader strReader = null;
            try
            {
                strReader = new StringReader(aDef);
                reader = new XmlTextReader(strReader);
                // With no resolver, the reader does not fetch external references such as a DTD
                // named in the text.
                reader.XmlResolver = null;
                // Elements with other names are skipped, so the def may sit inside a wrapper
                // element. The first EndElement this loop sees itself ends the read, including a
                // wrapper's closing tag.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // The reader is on the start tag here, which is the position
                            // ReadXml(XmlReader) needs in order to read the attributes.
                            if (reader.Name == CircularRoadmapReportDef.XMLTAG)
                            {
                                this.ReadXml(reader);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // The finally block runs on both normal return and exceptions, so neither reader
                // is left open when parsing fails.
                if (strReader != null)
                {
                    strReader.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Precondition: the reader is positioned on this def's start element. Attributes are
        /// applied first and child elements second, so a child element overrides an attribute that
        /// sets the same thing. For example, a PortfolioShapeSourceDef child wins over SHAPECOL.
        /// Attribute names are matched case-sensitively, and unknown names are ignored.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "AddPowerToTooltip")
                {
                    // XmlConvert.ToBoolean accepts true, false, 1 and 0. A value such as yes
                    // throws FormatException, which the empty catch swallows, so the previous
                    // value stays. Every guarded attribute below follows the same
                    // keep-old-on-failure rule.
                    try
                    {
                        bAddPowerToTooltip = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "LeftItemLeftLabel")
                {
                    try
                    {
                        bLeftItemLeftLabel = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "DrawShellGrid")
                {
                    try
                    {
                        bDrawShellGrid = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "DrawSectorGrid")
                {
                    try
                    {
                        bDrawSectorGrid = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "ShowItemLabel")
                {
                    try
                    {
                        bShowItemLabel = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "PlotAreaBackColor")
                {
                    try
                    {
                        // Colors are parsed with AlfaColorTranslator.FromHtml, the counterpart of
                        // the ToHtml call in WriteXml. A value it rejects leaves the current color
                        // unchanged.
                        this.plotAreaBackColor = AlfaColorTranslator.FromHtml(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "PlotAreaBorderColor")
                {
                    try
                    {
                        this.plotAreaBorderColor = AlfaColorTranslator.FromHtml(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "DefaultShellColor")
                {
                    try
                    {
                        this.defaultShellColor = AlfaColorTranslator.FromHtml(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "SectorLabelColor")
                {
                    try
                    {
                        this.sectorLabelColor = AlfaColorTranslator.FromHtml(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "ShellLabelColor")
                {
                    try
                    {
                        this.shellLabelColor = AlfaColorTranslator.FromHtml(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "ItemLabelColor")
                {
                    try
                    {
                        this.itemLabelColor = AlfaColorTranslator.FromHtml(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "GridColor")
                {
                    try
                    {
                        this.gridColor = AlfaColorTranslator.FromHtml(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "PlotSectorLineExtension")
                {
                    try
                    {
                        // XmlConvert.ToInt32 uses invariant XML number rules, so 12.5 or 1,000
                        // fails and the old value is kept.
                        this.plotSectorLineExtension = XmlConvert.ToInt32(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "MinItemSize")
                {
                    try
                    {
                        this.minItemSize = XmlConvert.ToInt32(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "MaxItemSize")
                {
                    try
                    {
                        this.maxItemSize = XmlConvert.ToInt32(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "Width")
                {
                    try
                    {
                        this.width = XmlConvert.ToInt32(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "Height")
                {
                    try
                    {
                        this.height = XmlConvert.ToInt32(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "SECTORIDCOL")
                {
                    // Column names are stored exactly as written, with no trimming and no try
                    // block. An empty attribute value therefore resets the column to its default
                    // in GetColumnName.
                    this.sectorIdColumn = reader.Value;
                }
                else if (reader.Name == "SECTORREFCOL")
                {
                    this.sectorRefColumn = reader.Value;
                }
                else if (reader.Name == "VALUECOL")
                {
                    this.valueColumn = reader.Value;
                }
                else if (reader.Name == "LABELCOL")
                {
                    this.labelColumn = reader.Value;
                }
                else if (reader.Name == "TOOLTIPCOL")
                {
                    this.tooltipColumn = reader.Value;
                }
                else if (reader.Name == "ANGVALUECOL")
                {
                    this.angularValueColumn = reader.Value;
                }
                else if (reader.Name == "AXVALUECOL")
                {
                    this.axialValueColumn = reader.Value;
                }
                else if (reader.Name == "PVALUECOL")
                {
                    this.powerValueColumn = reader.Value;
                }
                else if (reader.Name == "PSEMVALUECOL")
                {
                    this.powerSemValueColumn = reader.Value;
                }
                else if (reader.Name == "COLORCOL")
                {
                    this.colorColumn = reader.Value;
                }
                else if (reader.Name == "BORDERCOLORCOL")
                {
                    this.borderColorColumn = reader.Value;
                }
                else if (reader.Name == "SHAPECOL")
                {
                    // A SHAPECOL attribute builds a new shape definition of GeometricShape type
                    // that reads shape names from the given column, discarding any earlier
                    // ShapeSourceDef. WriteXml never emits SHAPECOL, because it writes
                    // ShapeSourceDef as a child element instead.
                    this.ShapeSourceDef = new PortfolioShapeSourceDef()
                    {
                        ItemShapeType       = PortfolioItemShapeType.GeometricShape,
                        ItemShapeSource     = PortfolioItemShapeSource.Query,
                        ItemShapeNameColumn = reader.Value
                    };
                }
                else if (reader.Name == "VIEWCOL")
                {
                    this.viewColumn = reader.Value;
                }
                else if (reader.Name == "LEGENDGROUPCOL")
                {
                    this.legendGroupColumn = reader.Value;
                }
                else if (reader.Name == "LEGENDENTRYCOL")
                {
                    this.legendEntryColumn = reader.Value;
                }
                else if (reader.Name == "SelectionOutlineColor")
                {
                    try
                    {
                        Color col = AlfaColorTranslator.FromHtml(reader.Value);
                        this.SelectionOutlineColor = col;
                    }
                    catch { }
                }
                else if (reader.Name == "SelectionOutlineWidth")
                {
                    double sow;
                    // Parsed with the invariant culture, so 2.5 yields 2.5 while 2,5 fails. A
                    // negative result such as -1 is dropped, keeping the prior width.
                    if (Double.TryParse(reader.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out sow))
                        if (sow >= 0) this.SelectionOutlineWidth = sow;
                }
            }
            // Moves back from the last attribute to the element node. IsEmptyElement is false
            // while the reader sits on an attribute, so without this step a self-closing element
            // would not be recognized.
            reader.MoveToElement();
            // A self-closing element has no children and no end tag. Reading on would consume
            // nodes that follow it in the surrounding document.
            if (reader.IsEmptyElement)
                return;
            // Walks the child nodes. Each handled child reader gets the reader on its start tag,
            // and this loop continues from wherever that reader leaves it.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == Query_XMLTAG)
                        {
                            // Each Query element gets a fresh object. When two queries land in the
                            // same slot, the later one wins.
                            ReportQueryDef _query = new ReportQueryDef();
                            _query.ReadXml(reader);
                            // Routing by name: SQ fills the sector query and SHQ fills the shell
                            // query. CQ is parsed and then dropped. Any other name, including an
                            // empty one, replaces the main query.
                            if (_query.Name == "SQ")
                            {
                                this.sectorQuery = _query;
                            }
                            else if (_query.Name == "SHQ")
                            {
                                this.shellQuery = _query;
                            }
                            else if (_query.Name == "CQ")
                            {
                                // Ignore any connection defs... they are handled elsewhere
                            }
                            else
                            {
                                this.query = _query;
                            }
                        }
                        else if (reader.Name == "PortfolioConnectionsQuery")
                        {
                            // Replaces the whole connection query definition rather than merging
                            // into the existing one.
                            PortfolioConnectionsQueryDef query = new PortfolioConnectionsQueryDef();
                            query.ReadXml(reader);
                            this.ConnectionQuery = query;
                        }
                        else if (reader.Name == "PortfolioShapeSourceDef")
                        {
                            PortfolioShapeSourceDef shapeDef = new PortfolioShapeSourceDef();
                            shapeDef.ReadXml(reader);
                            this.ShapeSourceDef = shapeDef;
                        }
                        else if (reader.Name == "PortfolioReportConnectorsDef")
                        {
                            PortfolioReportConnectorsDef connectorsDef = new PortfolioReportConnectorsDef();
                            connectorsDef.ReadXml(reader);
                            this.ConnectorsDef = connectorsDef;
                        }
                        break;
                    // Taken as this element's closing tag. Returning here leaves the reader on
                    // that tag for the caller.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes one XMLTAG element. All attributes come first, because XML attributes belong to
        /// the start tag, and the nested definitions and queries follow as child content.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(CircularRoadmapReportDef.XMLTAG);
            // XmlConvert.ToString writes booleans as true or false, which XmlConvert.ToBoolean in
            // ReadXml reads back.
            writer.WriteAttributeString("AddPowerToTooltip", XmlConvert.ToString(this.bAddPowerToTooltip));
            writer.WriteAttributeString("LeftItemLeftLabel", XmlConvert.ToString(this.bLeftItemLeftLabel));
            // Zero sizes are left out. When read back, the instance keeps its own value, which is
            // 500 or 400 for a freshly constructed def.
            if (this.width != 0)
                writer.WriteAttributeString("Width", XmlConvert.ToString(this.width));
            if (this.height != 0)
                writer.WriteAttributeString("Height", XmlConvert.ToString(this.height));
            writer.WriteAttributeString("DrawShellGrid", XmlConvert.ToString(this.bDrawShellGrid));
            writer.WriteAttributeString("DrawSectorGrid", XmlConvert.ToString(this.bDrawSectorGrid));
            writer.WriteAttributeString("ShowItemLabel", XmlConvert.ToString(this.bShowItemLabel));
            // Colors go through AlfaColorTranslator.ToHtml, the counterpart of FromHtml in
            // ReadXml.
            writer.WriteAttributeString("PlotAreaBackColor", AlfaColorTranslator.ToHtml(this.plotAreaBackColor));
            writer.WriteAttributeString("PlotAreaBorderColor", AlfaColorTranslator.ToHtml(this.plotAreaBorderColor));
            writer.WriteAttributeString("DefaultShellColor", AlfaColorTranslator.ToHtml(this.defaultShellColor));
            writer.WriteAttributeString("SectorLabelColor", AlfaColorTranslator.ToHtml(this.sectorLabelColor));
            writer.WriteAttributeString("ShellLabelColor", AlfaColorTranslator.ToHtml(this.shellLabelColor));
            writer.WriteAttributeString("ItemLabelColor", AlfaColorTranslator.ToHtml(this.itemLabelColor));
            writer.WriteAttributeString("GridColor", AlfaColorTranslator.ToHtml(this.gridColor));
            writer.WriteAttributeString("PlotSectorLineExtension", XmlConvert.ToString(this.plotSectorLineExtension));
            writer.WriteAttributeString("MinItemSize", XmlConvert.ToString(this.minItemSize));
            writer.WriteAttributeString("MaxItemSize", XmlConvert.ToString(this.maxItemSize));
            // Only overridden column names are written. Missing attributes leave the field "" on
            // read, and GetColumnName maps "" back to the default.
            if (this.sectorIdColumn != "")
                writer.WriteAttributeString("SECTORIDCOL", this.sectorIdColumn);
            if (this.sectorRefColumn != "")
                writer.WriteAttributeString("SECTORREFCOL", this.sectorRefColumn);
            if (this.valueColumn != "")
                writer.WriteAttributeString("VALUECOL", this.valueColumn);
            if (this.labelColumn != "")
                writer.WriteAttributeString("LABELCOL", this.labelColumn);
            if (this.tooltipColumn != "")
                writer.WriteAttributeString("TOOLTIPCOL", this.tooltipColumn);
            if (this.angularValueColumn != "")
                writer.WriteAttributeString("ANGVALUECOL", this.angularValueColumn);
            if (this.axialValueColumn != "")
                writer.WriteAttributeString("AXVALUECOL", this.axialValueColumn);
            if (this.powerValueColumn != "")
                writer.WriteAttributeString("PVALUECOL", this.powerValueColumn);
            if (this.powerSemValueColumn != "")
                writer.WriteAttributeString("PSEMVALUECOL", this.powerSemValueColumn);
            if (this.colorColumn != "")
                writer.WriteAttributeString("COLORCOL", this.colorColumn);
            if (this.borderColorColumn != "")
                writer.WriteAttributeString("BORDERCOLORCOL", this.borderColorColumn);
            if (this.viewColumn != "")
                writer.WriteAttributeString("VIEWCOL", this.viewColumn);
            if (this.legendGroupColumn != "")
                writer.WriteAttributeString("LEGENDGROUPCOL", this.legendGroupColumn);
            if (this.legendEntryColumn != "")
                writer.WriteAttributeString("LEGENDENTRYCOL", this.legendEntryColumn);

			writer.WriteAttributeString("SelectionOutlineColor", AlfaColorTranslator.ToHtml(this.SelectionOutlineColor));
			// XmlConvert.ToString writes the double in invariant form, which the invariant
			// TryParse in ReadXml accepts.
			writer.WriteAttributeString("SelectionOutlineWidth", XmlConvert.ToString(this.SelectionOutlineWidth));

			// Save point shape use type
			this.ShapeSourceDef.WriteXml(writer);
            
            // Connector settings are written as their own child, to be matched by the
            // PortfolioReportConnectorsDef branch on read.
            this.ConnectorsDef.WriteXml(writer);

            // The main query is always written. The sector and shell queries are written only when
            // their Query text is non-empty. When one is skipped, a new def reading this XML keeps
            // the constructor's SQ or SHQ object.
            this.query.WriteXml(writer);
            if (!String.IsNullOrEmpty(sectorQuery.Query))
                this.sectorQuery.WriteXml(writer);
            if (!String.IsNullOrEmpty(shellQuery.Query))
                this.shellQuery.WriteXml(writer);

            // Always written, even when it holds no settings of its own.
            this.ConnectionQuery.WriteXml(writer);

            writer.WriteEndElement();        // CircularRoadmapReportDef
        }
    }

    /// <summary>
    /// Describes the property-grid entries for CircularRoadmapReportDef. Each int field is a
    /// placeholder whose type does not follow the edited property, which may be a Color, bool,
    /// double or string. The attribute supplies the display label, the def member name in its
    /// second argument, and the group the entry is shown under.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class CircularRoadmapReportTemplate
    {
        /// <summary>
        /// Common-group entries cover layout, colors, switches and item size bounds of the def.
        /// </summary>
        [QuanoLix.AlfaDMember("Width", "Width", Group = "Common")]
        public int Width;

        [QuanoLix.AlfaDMember("Height", "Height", Group = "Common")]
        public int Height;

        [QuanoLix.AlfaDMember("Add Power To Tooltip", "AddPowerToTooltip", Group = "Common")]
        public int AddPowerToTooltip;

        [QuanoLix.AlfaDMember("Left Item - Left Label", "LeftItemLeftLabel", Group = "Common")]
        public int LeftItemLeftLabel;
        
        [QuanoLix.AlfaDMember("Draw Shell Grid", "DrawShellGrid", Group = "Common")]
        public int DrawShellGrid;

        [QuanoLix.AlfaDMember("Draw Sector Grid", "DrawSectorGrid", Group = "Common")]
        public int DrawSectorGrid;

        [QuanoLix.AlfaDMember("Show Item Label", "ShowItemLabel", Group = "Common")]
        public int ShowPointCaption;

        [QuanoLix.AlfaDMember("Plot Area Background Color", "PlotAreaBackColor", Group = "Common")]
        public int PlotAreaBackColor;

        [QuanoLix.AlfaDMember("Plot Area Border Color", "PlotAreaBorderColor", Group = "Common")]
        public int PlotAreaBorderColor;

        [QuanoLix.AlfaDMember("Default Shell Color", "DefaultShellColor", Group = "Common")]
        public int DefaultShellColor;

        [QuanoLix.AlfaDMember("Sector Label Color", "SectorLabelColor", Group = "Common")]
        public int SectorLabelColor;

        [QuanoLix.AlfaDMember("Shell Label Color", "ShellLabelColor", Group = "Common")]
        public int ShellLabelColor;

        [QuanoLix.AlfaDMember("Item Label Color", "ItemLabelColor", Group = "Common")]
        public int ItemLabelColor;

        [QuanoLix.AlfaDMember("Grid Color", "GridColor", Group = "Common")]
        public int GridColor;

        [QuanoLix.AlfaDMember("Plot Sector Line Extension", "PlotSectorLineExtension", Group = "Common")]
        public int PlotSectorLineExtension;

        [QuanoLix.AlfaDMember("Min. Item Size", "MinItemSize", Group = "Common")]
        public int MinItemSize;

        [QuanoLix.AlfaDMember("Max. Item Size", "MaxItemSize", Group = "Common")]
        public int MaxItemSize;

		[QuanoLix.AlfaDMember("Selection Outline Color", "SelectionOutlineColor", Group = "Common")]
		public int SelectionOutlineColor;

		[QuanoLix.AlfaDMember("Selection Outline Width", "SelectionOutlineWidth", Group = "Common")]
		public int SelectionOutlineWidth;


		/// <summary>
		/// Data-group entries name result columns. Their second arguments are the column properties
		/// of the def, which GetColumnName later resolves.
		/// </summary>
		[QuanoLix.AlfaDMember("Label Column", "LabelColumn", Group = "Data")]
        public int LabelColumn;

        [QuanoLix.AlfaDMember("Tooltip Column", "TooltipColumn", Group = "Data")]
        public int TooltipColumn;

        [QuanoLix.AlfaDMember("View Column", "ViewColumn", Group = "Data")]
        public int ViewColumn;
        
        [QuanoLix.AlfaDMember("Color Column", "ColorColumn", Group = "Data")]
        public int ColorColumn;

        [QuanoLix.AlfaDMember("Value Column", "ValueColumn", Group = "Data")]
        public int ValueColumn;

        [QuanoLix.AlfaDMember("Legend Group Column", "LegendGroupColumn", Group = "Data")]
        public int LegendGroupColumn;

        [QuanoLix.AlfaDMember("Legend Entry Column", "LegendEntryColumn", Group = "Data")]
        public int LegendEntryColumn;
        

        /// <summary>
        /// Special Item Data entries name the columns that hold per-item positioning, power and
        /// border color values.
        /// </summary>
        [QuanoLix.AlfaDMember("Sector Reference Column", "SectorRefColumn", Group = "Special Item Data")]
        public int SectorRefColumn;

        [QuanoLix.AlfaDMember("Angular Value Column", "AngularValueColumn", Group = "Special Item Data")]
        public int AngularValueColumn;

        [QuanoLix.AlfaDMember("Axial Value Column", "AxialValueColumn", Group = "Special Item Data")]
        public int AxialValueColumn;

        [QuanoLix.AlfaDMember("Power Value Column", "PowerValueColumn", Group = "Special Item Data")]
        public int PowerValueColumn;
        
        [QuanoLix.AlfaDMember("Power Semantic Value Column", "PowerSemValueColumn", Group = "Special Item Data")]
        public int PowerSemValueColumn;

        [QuanoLix.AlfaDMember("Border Color Column", "BorderColorColumn", Group = "Special Item Data")]
        public int BorderColorColumn;

        /// <summary>
        /// An entry with a DesignTemplate opens a nested editor built from that template type.
        /// CircularRoadmapReportDescriptor.GetNextDescriptor handles the member named ConnectorsDef
        /// here.
        /// </summary>
        [QuanoLix.AlfaDMember("Connection Query Columns", "ConnectorsDef", DesignTemplate = "ITPlanSolution.PortfolioConnectionsTemplate,ITPlan", Group = "Data")]
        public int ConnectorsDef;
        

        /// <summary>
        /// Sector ID Column is the only entry in its group, and it edits SectorIdColumn.
        /// </summary>
        [QuanoLix.AlfaDMember("Sector ID Column", "SectorIdColumn", Group = "Special Sector Data")]
        public int SectorIdColumn;

        /// <summary>
        /// Second nested entry. GetNextDescriptor matches its second argument, ShapeSourceDef, to
        /// build a PortfolioShapeSourceDescriptor.
        /// </summary>
        [QuanoLix.AlfaDMember("Shape Source", "ShapeSourceDef", DesignTemplate = "ITPlanSolution.PortfolioShapeSourceDesignTemplate,ITPlan", Group = "Common")]
        public int ShapeSourceDef;

    }

    /// <summary>
    /// Edits a CircularRoadmapReportDef in a property grid using the template above.
    /// </summary>
    public class CircularRoadmapReportDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The template is named by an assembly-qualified type string. The type name and the
        /// assembly name ITPlan must both match where the template class lives, because nothing
        /// here checks the string at compile time.
        /// </summary>
        public CircularRoadmapReportDescriptor(IAlfaPropertyGrid aGrid, CircularRoadmapReportDef anObject) :
            base(aGrid, anObject, "Report Description", "ITPlanSolution.CircularRoadmapReportTemplate,ITPlan")
        {
        }

        /// <summary>
        /// Builds the editor for a nested entry. The two members that have their own descriptors
        /// are matched by Getter name and get a child descriptor built on the def's current nested
        /// object, with this descriptor passed along. Every other member goes to the base handling.
        /// </summary>
        public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
        {
            switch (attr.Getter)
            {
                case "ShapeSourceDef":
                    // The cast relies on baseObject being the CircularRoadmapReportDef that was
                    // passed to the constructor.
                    return new PortfolioShapeSourceDescriptor(this.Grid, ((CircularRoadmapReportDef)baseObject).ShapeSourceDef, this);
                case "ConnectorsDef":
                    return new PortfolioConnectionsDescriptor(this.Grid, ((CircularRoadmapReportDef)baseObject).ConnectorsDef, this);
                // Any Getter other than the two names above, including a misspelled one, gets the
                // base class behavior.
                default:
                    return base.GetNextDescriptor(attr);
            }
        }
    }
}
