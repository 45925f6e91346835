using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Web;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin;
using System.IO;
using static PrideRen.AlfaPresentationDiagram;
using PrideRen;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using Size = System.Drawing.Size;
using SizeF = System.Drawing.SizeF;

#pragma warning disable CS8600, CS8602, CS8604

namespace ITPlanSolution {
    /// <summary>
    /// Represents the definition of a grid report, including its cells and connector settings.
    /// </summary>
    public class GridReportDef : IAlfaXmlSerializable {
        /// <summary>
        /// XML tag for the grid report definition.
        /// </summary>
        public const string XMLTAG = "GridReportDef";

        /// <summary>
        /// The default mode for displaying connectors.
        /// </summary>
        internal const ConnectorsDisplayModeType DefaultConnectorsDisplayMode = ConnectorsDisplayModeType.HideAll;

        /// <summary>
        /// Gets the XML tag for the report definition.
        /// </summary>
        public string XmlElementTag => XMLTAG;

        private string name = "";
        private int rows = 1;
        private int columns = 1;
        private int rowHeight = -1;
        private int colWidth = -1;
        private Color cellBackColor = Color.Empty;
        private Color cellBorderColor = Color.Empty;
        private Color cellForeColor = Color.Empty;
        private int cellCaptionHeight = 10;
        private Size itemSize = new(40, 15);
        private bool bShowLegend = true;
        protected float itemBorderWidth = 1;
        private GridReportCellDefArray cells = [];
        private GridReportItemDefArray itemInfos = [];
        private string imageColumn = "";
        private string viewColumn = "";
        private string tooltipColumn = "";
        private string colorColumn = "";
        private string borderWidthColumn = "";
        private string borderColorColumn = "";
        private string borderStyleColumn = "";
        private string borderRoundColumn = "";
        private string lineWidthColumn = "";
        private string lineColorColumn = "";
        private string lineStyleColumn = "";
        private string lineStartCapColumn = "";
        private string lineEndCapColumn = "";
        private string lineTextColumn = "";
        private string legendEntryColumn = "";
        private string legendGroupColumn = "";

        /// <summary>
        /// Gets or sets the column name that contains picture data for the report.
        /// </summary>
        public string PictureColumn { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the root connections query definition.
        /// </summary>
        public GridReportConnectionsQueryDef RootConnectionsQueryDef { get; set; } = new GridReportConnectionsQueryDef();

        /// <summary>
        /// Gets or sets the connector fields definition.
        /// </summary>
        public GridReportConnectorFieldsDef ConnectorFieldsDefinition { get; set; } = new GridReportConnectorFieldsDef();

        /// <summary>
        /// Gets or sets the name of the report.
        /// </summary>
        public string Name {
            get => name;
            set => name = value;
        }

        /// <summary>
        /// Gets the collection of cell definitions in the grid.
        /// </summary>
        public GridReportCellDefArray Cells => cells;

        /// <summary>
        /// Gets or sets the number of rows in the grid.
        /// </summary>
        public int Rows {
            get => rows;
            set => rows = value;
        }

        /// <summary>
        /// Gets or sets the number of columns in the grid.
        /// </summary>
        public int Columns {
            get => columns;
            set => columns = value;
        }

        /// <summary>
        /// Gets or sets the height of each row in the grid.
        /// </summary>
        public int RowHeight {
            get => rowHeight;
            set => rowHeight = value;
        }

        /// <summary>
        /// Gets or sets the width of each column in the grid.
        /// </summary>
        public int ColumnWidth {
            get => colWidth;
            set => colWidth = value;
        }

        /// <summary>
        /// Gets the collection of items in the report.
        /// </summary>
        public GridReportItemDefArray ItemInfos => itemInfos;

        /// <summary>
        /// Gets or sets the background color of the cells.
        /// </summary>
        public Color CellBackColor {
            get => cellBackColor;
            set => cellBackColor = value;
        }

        /// <summary>
        /// Gets or sets the border color of the cells.
        /// </summary>
        public Color CellBorderColor {
            get => cellBorderColor;
            set => cellBorderColor = value;
        }

        /// <summary>
        /// Gets or sets the foreground color of the cells.
        /// </summary>
        public Color CellForeColor {
            get => cellForeColor;
            set => cellForeColor = value;
        }

        /// <summary>
        /// Gets or sets the size of each item in the grid.
        /// </summary>
        public Size ItemSize {
            get => itemSize;
            set => itemSize = value;
        }

        /// <summary>
        /// Gets or sets the height of the cell captions.
        /// </summary>
        public int CellCaptionHeight {
            get => cellCaptionHeight;
            set => cellCaptionHeight = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the legend.
        /// </summary>
        public bool ShowLegend {
            get => bShowLegend;
            set => bShowLegend = value;
        }

        /// <summary>
        /// Gets or sets the border width for the items in the report.
        /// </summary>
        public float ItemBorderWidth {
            get => itemBorderWidth;
            set => itemBorderWidth = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the image for the items.
        /// </summary>
        public string ImageColumn {
            get => imageColumn;
            set => imageColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the view for the items.
        /// </summary>
        public string ViewColumn {
            get => viewColumn;
            set => viewColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the tooltip for the items.
        /// </summary>
        public string TooltipColumn {
            get => tooltipColumn;
            set => tooltipColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the color for the items.
        /// </summary>
        public string ColorColumn {
            get => colorColumn;
            set => colorColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the border color for the items.
        /// </summary>
        public string BorderColorColumn {
            get => borderColorColumn;
            set => borderColorColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the border width for the items.
        /// </summary>
        public string BorderWidthColumn {
            get => borderWidthColumn;
            set => borderWidthColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the border style for the items.
        /// </summary>
        public string BorderStyleColumn {
            get => borderStyleColumn;
            set => borderStyleColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the border round value for the items.
        /// </summary>
        public string BorderRoundColumn {
            get => borderRoundColumn;
            set => borderRoundColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the line color for the items.
        /// </summary>
        public string LineColorColumn {
            get => lineColorColumn;
            set => lineColorColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the line width for the items.
        /// </summary>
        public string LineWidthColumn {
            get => lineWidthColumn;
            set => lineWidthColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the line style for the items.
        /// </summary>
        public string LineStyleColumn {
            get => lineStyleColumn;
            set => lineStyleColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the line start cap for the items.
        /// </summary>
        public string LineStartCapColumn {
            get => lineStartCapColumn;
            set => lineStartCapColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the line end cap for the items.
        /// </summary>
        public string LineEndCapColumn {
            get => lineEndCapColumn;
            set => lineEndCapColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the text for the line in the items.
        /// </summary>
        public string LineTextColumn {
            get => lineTextColumn;
            set => lineTextColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the legend group for the items.
        /// </summary>
        public string LegendGroupColumn {
            get => legendGroupColumn;
            set => legendGroupColumn = value;
        }

        /// <summary>
        /// Gets or sets the column name that contains the legend entry for the items.
        /// </summary>
        public string LegendEntryColumn {
            get => legendEntryColumn;
            set => legendEntryColumn = value;
        }

        /// <summary>
        /// Gets or sets the mode in which connectors are displayed initially.
        /// </summary>
        public ConnectorsDisplayModeType InitialConnectorsDisplayMode { get; set; }

        /// <summary>
        /// Reset the report definition to its default state.
        /// </summary>
        public void Reset() {
            // Items and cells are cleared in place, so references obtained earlier through
            // ItemInfos and Cells stay attached to this definition.
            name = "";
            rows = 1;
            columns = 1;
            rowHeight = -1;
            colWidth = -1;
            cellBackColor = Color.Empty;
            cellBorderColor = Color.Empty;
            cellForeColor = Color.Empty;
            itemSize = new Size(40, 15);
            cellCaptionHeight = 10;
            bShowLegend = true;
            itemBorderWidth = 1;
            imageColumn = "";
            viewColumn = "";
            tooltipColumn = "";
            colorColumn = "";
            borderWidthColumn = "";
            borderColorColumn = "";
            borderStyleColumn = "";
            borderRoundColumn = "";
            lineWidthColumn = "";
            lineColorColumn = "";
            lineStyleColumn = "";
            lineStartCapColumn = "";
            lineEndCapColumn = "";
            lineTextColumn = "";
            legendEntryColumn = "";
            legendGroupColumn = "";
            InitialConnectorsDisplayMode = DefaultConnectorsDisplayMode; // = ConnectorsDisplayModeType.None
            PictureColumn = string.Empty;
            RootConnectionsQueryDef = new GridReportConnectionsQueryDef();
            ConnectorFieldsDefinition = new GridReportConnectorFieldsDef();
            itemInfos.Clear();
            cells.Clear();
        }

        /// <summary>
        /// Reads the XML definition of the report from a string.
        /// </summary>
        /// <param name="aDef">The XML definition as a string.</param>
        public void ReadXml(string aDef) {
            Reset();
            // Only the empty string returns early, leaving the defaults set by Reset. A null
            // definition goes on to the StringReader constructor, which throws
            // ArgumentNullException.
            if (aDef == "") {
                return;
            }

            XmlTextReader? reader = null;
            var input = new StringReader(aDef);

            try {
                reader = new XmlTextReader(input);
                // With no resolver, DTDs and external entities named in the definition are not
                // fetched while parsing.
                reader.XmlResolver = null;
                while (reader.Read()) {
                    switch (reader.NodeType) {
                        case XmlNodeType.Element:
                            // Only an element with this tag is parsed. Its nested content is
                            // consumed by ReadXml(reader), and the first end element seen at this
                            // level ends the read.
                            if (reader.Name == XMLTAG) {
                                ReadXml(reader);
                                // Numbering and naming run only after every cell has been read, so
                                // ids and generated names follow document order.
                                EnumerateDefs();
                                RescanNames();
                            }

                            break;
                        case XmlNodeType.EndElement:
                            //return from function
                            return;
                    }
                }
            }
            finally {
                input.Close();
                reader?.Close();
            }
        }

        /// <summary>
        /// Reads the XML definition of the report from an XML reader.
        /// </summary>
        /// <param name="reader">The XML reader containing the report definition.</param>
        [SuppressMessage("Style", "IDE0078:Use pattern matching", Justification = "<Pending>")]
        public void ReadXml(XmlReader reader) {
            // Attributes are applied in document order. Where two attributes set the same field
            // (Size and Rows/Columns, UnitSize and RowHeight/ColumnWidth, the two connector mode
            // attributes), the one that comes later wins. This overload does not call Reset: used
            // directly, it keeps earlier values and appends cells and items to those already
            // present.
            for (var i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute(i);

                switch (reader.Name) {
                    // The first number goes to rows and the second to columns, matching the order
                    // WriteXml writes them in. For example, "3, 4" gives 3 rows and 4 columns.
                    case "Size": {
                        Size sz = AttributeManager.ParseSize(reader.Value, new Size(1, 1));
                        rows = sz.Width;
                        columns = sz.Height;
                        break;
                    }
                    case "Name":
                        name = reader.Value;
                        break;
                    case "Rows":
                        // A value that XmlConvert cannot parse throws and is ignored, so the field
                        // keeps its previous value (the Reset default when reached through
                        // ReadXml(string)). The other try/catch blocks below follow the same rule.
                        try {
                            rows = XmlConvert.ToInt32(reader.Value);
                        }
                        catch {
                            //nothing
                        }

                        break;
                    case "Columns":
                        try {
                            columns = XmlConvert.ToInt32(reader.Value);
                        }
                        catch {
                            //nothing
                        }

                        break;

                    case "RowHeight":
                        try {
                            rowHeight = XmlConvert.ToInt32(reader.Value);
                        }
                        catch {
                            //nothing
                        }

                        break;

                    case "ColumnWidth":

                        try {
                            colWidth = XmlConvert.ToInt32(reader.Value);
                        }
                        catch {
                            //nothing
                        }

                        break;
                    case "CellBackColor":

                        // A colour string the translator rejects is ignored the same way, keeping
                        // Color.Empty after a reset.
                        try {
                            cellBackColor = AlfaColorTranslator.FromHtml(reader.Value);
                        }
                        catch {
                            //nothing
                        }

                        break;
                    case "CellBorderColor":

                        try {
                            cellBorderColor = AlfaColorTranslator.FromHtml(reader.Value);
                        }
                        catch {
                            //nothing
                        }

                        break;
                    case "CellForeColor":
                        try {
                            cellForeColor = AlfaColorTranslator.FromHtml(reader.Value);
                        }
                        catch {
                            //nothing
                        }

                        break;
                    case "CellCaptionHeight":
                        try {
                            cellCaptionHeight = XmlConvert.ToInt32(reader.Value);
                        }
                        catch {
                            //nothing
                        }

                        break;
                    case "ItemSize":
                        itemSize = AttributeManager.ParseSize(reader.Value, new Size(40, 15));
                        break;

                    // Width maps to the column width and height to the row height. "120, 30" gives
                    // colWidth 120 and rowHeight 30, the same order WriteXml uses.
                    case "UnitSize": {
                        Size sz = AttributeManager.ParseSize(reader.Value, new Size(-1, -1));
                        colWidth = sz.Width;
                        rowHeight = sz.Height;
                        break;
                    }

                    case "ShowLegend":
                        try {
                            bShowLegend = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch {
                            //nothing
                        }

                        break;
                    case "ItemBorderWidth":
                        try {
                            itemBorderWidth = XmlConvert.ToSingle(reader.Value);
                        }
                        catch {
                            //nothing
                        }

                        break;
                    case "IMAGECOL":
                        imageColumn = reader.Value;
                        break;
                    case "VIEWCOL":
                        viewColumn = reader.Value;
                        break;
                    case "TOOLTIPCOL":
                        tooltipColumn = reader.Value;
                        break;
                    case "COLORCOL":
                        colorColumn = reader.Value;
                        break;
                    case "BORDERWIDTHCOL":
                        borderWidthColumn = reader.Value;
                        break;
                    case "BORDERCOLORCOL":
                        borderColorColumn = reader.Value;
                        break;
                    case "BORDERSTYLECOL":
                        borderStyleColumn = reader.Value;
                        break;
                    case "BORDERROUNDCOL":
                        borderRoundColumn = reader.Value;
                        break;
                    case "LINEWIDTHCOL":
                        lineWidthColumn = reader.Value;
                        break;
                    case "LINECOLORCOL":
                        lineColorColumn = reader.Value;
                        break;
                    case "LINESTYLECOL":
                        lineStyleColumn = reader.Value;
                        break;
                    case "LINESTARTCAPCOL":
                        lineStartCapColumn = reader.Value;
                        break;
                    case "LINEENDCAPCOL":
                        lineEndCapColumn = reader.Value;
                        break;
                    case "LINETEXTCOL":
                        lineTextColumn = reader.Value;
                        break;
                    case "LEGENDGROUPCOL":
                        legendGroupColumn = reader.Value;
                        break;
                    case "LEGENDENTRYCOL":
                        legendEntryColumn = reader.Value;
                        break;
                    case "PictureColumn":
                        PictureColumn = reader.Value;
                        break;
                    // Older boolean form: true maps to QueryBased and false to None. WriteXml only
                    // emits InitialConnectorsDisplayMode, so a definition read this way is saved
                    // in the newer form.
                    case "ShowInterItemConnectionsByDefault":
                        try {
                            var bShow = XmlConvert.ToBoolean(reader.Value);
                            InitialConnectorsDisplayMode = bShow ? ConnectorsDisplayModeType.ShowAll : ConnectorsDisplayModeType.HideAll;
                        }
                        catch (Exception) {
                            //nothing
                        }

                        break;
                    case "InitialConnectorsDisplayMode":
                        // Enum.TryParse also accepts numeric strings and comma-separated names. On
                        // failure the mode is left unchanged.
                        if (Enum.TryParse<ConnectorsDisplayModeType>(reader.Value, out ConnectorsDisplayModeType convertedType)) {
                            InitialConnectorsDisplayMode = convertedType;
                        }
                        break;
                }
            }

            // Attribute iteration leaves the reader on the last attribute, so it has to move back
            // to the element before IsEmptyElement can be checked. A self-closing tag has no end
            // element. Without the early return, the loop below would read past it into the
            // following content.
            reader.MoveToElement();
            if (reader.IsEmptyElement) {
                return;
            }

            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        if (reader.Name == "GridReportCellDef") {
                            var cellDef = new GridReportCellDef();
                            cellDef.ReadXml(reader);
                            cells.Add(cellDef);
                        }
                        else if (reader.Name == "GridReportItemDef") {
                            var itemDef = new GridReportItemDef();
                            itemDef.ReadXml(reader);
                            // Every item read from XML is marked as defined by attributes,
                            // whatever the element itself says.
                            itemDef.DesignType = GridReportItemDef.ItemDesignType.DefAttributes;
                            itemInfos.Add(itemDef);
                        }
                        else if (reader.Name == "GridReportConnectionsQueryDef") {
                            var queryDef = new GridReportConnectionsQueryDef();
                            queryDef.ReadXml(reader);
                            RootConnectionsQueryDef = queryDef;
                        }
                        else if (reader.Name == "GridReportConnectorFieldsDef") {
                            var connectorDef = new GridReportConnectorFieldsDef();
                            connectorDef.ReadXml(reader);
                            ConnectorFieldsDefinition = connectorDef;
                        }

                        break;
                    // This end element belongs to GridReportDef, because child elements consume
                    // their own end tags in their ReadXml calls.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes the XML definition of the report to a string.
        /// </summary>
        /// <returns>The XML definition as a string.</returns>
        public string WriteXml() {
            // The writer is flushed before the stream is rewound; without the flush, buffered
            // output would be missing from the result.
            var stream = new MemoryStream();
            var writer = new AlfaXmlWriter(stream, Encoding.UTF8);
            WriteXml(writer);
            writer.Flush();

            stream.Position = 0;
            // StreamReader detects a byte order mark by default, so a UTF-8 BOM written by the
            // writer is not included in the returned string.
            var sr = new StreamReader(stream, Encoding.UTF8);
            string result = sr.ReadToEnd();
            sr.Close();
            writer.Close();

            return result;
        }

        /// <summary>
        /// Writes the XML definition of the report to an AlfaXmlWriter.
        /// </summary>
        /// <param name="xmlWriter">The writer that receives the definition.</param>
        public void WriteXml(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteStartElement(XMLTAG);

            if (!string.IsNullOrEmpty(name)) {
                xmlWriter.WriteAttributeString("Name", name);
            }

            if (rows != int.MinValue || rows != int.MaxValue) {
                if (columns != int.MinValue || columns != int.MaxValue) {
                    xmlWriter.WriteAttributeString("Size", XmlConvert.ToString(rows) + ", " + XmlConvert.ToString(columns));
                }
            }

            // Colours equal to Color.Empty are left out. The reader's default is also Color.Empty,
            // so an omitted colour reads back unchanged.
            if (cellBackColor != Color.Empty) {
                xmlWriter.WriteAttributeString("CellBackColor", AlfaColorTranslator.ToHtml(cellBackColor));
            }

            if (cellBorderColor != Color.Empty) {
                xmlWriter.WriteAttributeString("CellBorderColor", AlfaColorTranslator.ToHtml(cellBorderColor));
            }

            if (cellForeColor != Color.Empty) {
                xmlWriter.WriteAttributeString("CellForeColor", AlfaColorTranslator.ToHtml(cellForeColor));
            }

            if (itemSize.Width != int.MinValue || itemSize.Width != int.MaxValue) {
                if (itemSize.Height != int.MinValue || itemSize.Height != int.MaxValue) {
                    xmlWriter.WriteAttributeString("ItemSize", XmlConvert.ToString(itemSize.Width) + ", " + XmlConvert.ToString(itemSize.Height));
                }
            }

            if (rowHeight != int.MinValue || rowHeight != int.MaxValue) {
                if (colWidth != int.MinValue || colWidth != int.MaxValue) {
                    xmlWriter.WriteAttributeString("UnitSize", XmlConvert.ToString(colWidth) + ", " + XmlConvert.ToString(rowHeight));
                }
            }

            // Caption height and the legend flag are written even when they hold their default
            // values.
            xmlWriter.WriteAttributeString("CellCaptionHeight", XmlConvert.ToString(cellCaptionHeight));
            xmlWriter.WriteAttributeString("ShowLegend", XmlConvert.ToString(bShowLegend));

            // 1 is the default after Reset, so omitting it still reads back as 1.
            if (itemBorderWidth != 1) {
                xmlWriter.WriteAttributeString("ItemBorderWidth", XmlConvert.ToString(itemBorderWidth));
            }

            // Empty column names are omitted because the reader's default for each is the empty
            // string.
            if (imageColumn != "") {
                xmlWriter.WriteAttributeString("IMAGECOL", imageColumn);
            }

            if (viewColumn != "") {
                xmlWriter.WriteAttributeString("VIEWCOL", viewColumn);
            }

            if (tooltipColumn != "") {
                xmlWriter.WriteAttributeString("TOOLTIPCOL", tooltipColumn);
            }

            if (colorColumn != "") {
                xmlWriter.WriteAttributeString("COLORCOL", colorColumn);
            }

            if (borderWidthColumn != "") {
                xmlWriter.WriteAttributeString("BORDERWIDTHCOL", borderWidthColumn);
            }

            if (borderColorColumn != "") {
                xmlWriter.WriteAttributeString("BORDERCOLORCOL", borderColorColumn);
            }

            if (borderStyleColumn != "") {
                xmlWriter.WriteAttributeString("BORDERSTYLECOL", borderStyleColumn);
            }

            if (borderRoundColumn != "") {
                xmlWriter.WriteAttributeString("BORDERROUNDCOL", borderRoundColumn);
            }

            if (lineWidthColumn != "") {
                xmlWriter.WriteAttributeString("LINEWIDTHCOL", lineWidthColumn);
            }

            if (lineColorColumn != "") {
                xmlWriter.WriteAttributeString("LINECOLORCOL", lineColorColumn);
            }

            if (lineStyleColumn != "") {
                xmlWriter.WriteAttributeString("LINESTYLECOL", lineStyleColumn);
            }

            if (lineStartCapColumn != "") {
                xmlWriter.WriteAttributeString("LINESTARTCAPCOL", lineStartCapColumn);
            }

            if (lineEndCapColumn != "") {
                xmlWriter.WriteAttributeString("LINEENDCAPCOL", lineEndCapColumn);
            }

            if (lineTextColumn != "") {
                xmlWriter.WriteAttributeString("LINETEXTCOL", lineTextColumn);
            }

            if (legendGroupColumn != "") {
                xmlWriter.WriteAttributeString("LEGENDGROUPCOL", legendGroupColumn);
            }

            if (legendEntryColumn != "") {
                xmlWriter.WriteAttributeString("LEGENDENTRYCOL", legendEntryColumn);
            }

            if (PictureColumn.HasContent()) {
                xmlWriter.WriteAttributeString("PictureColumn", PictureColumn);
            }

            // Written as the enum member name, which the reader parses back with Enum.TryParse.
            xmlWriter.WriteAttributeString("InitialConnectorsDisplayMode", InitialConnectorsDisplayMode.ToString());

            for (var i = 0; i < cells.Count; i++) {
                cells[i].WriteXml(xmlWriter);
            }

            for (var i = 0; i < itemInfos.Count; i++) {
                itemInfos[i].WriteXml(xmlWriter);
            }

            // The connections query is written only when it has text. The connector fields element
            // is always written.
            if (!RootConnectionsQueryDef.Query.IsEmptyOrNull()) {
                RootConnectionsQueryDef.WriteXml(xmlWriter);
            }

            ConnectorFieldsDefinition.WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Gets an array of all color rules defined in the report.
        /// </summary>
        /// <returns>The color rules of all cells.</returns>
        public ArrayList GetColorRules() {
            // Rules are flattened in cell order and then rule order. Nothing is deduplicated, so a
            // rule shared by two cells appears twice.
            var arr = new ArrayList();
            for (var i = 0; i < cells.Count; i++) {
                GridReportCellDef cell = cells[i];
                for (var j = 0; j < cell.ColorRules.Count; j++) {
                    arr.Add(cell.ColorRules[j]);
                }
            }

            return arr;
        }

        /// <summary>
        /// Gets an array of all indicator rules defined in the report.
        /// </summary>
        /// <returns>The indicator rules of all cells.</returns>
        public ArrayList GetIndicatorRules() {
            var arr = new ArrayList();
            for (var i = 0; i < cells.Count; i++) {
                GridReportCellDef cell = cells[i];
                for (var j = 0; j < cell.IndicatorRules.Count; j++) {
                    arr.Add(cell.IndicatorRules[j]);
                }
            }

            return arr;
        }

        /// <summary>
        /// Enumerates the definitions in the report, assigning unique IDs to each cell and its items.
        /// </summary>
        private void EnumerateDefs() {
            // One counter is passed by ref through all cells, so whatever the cells number from it
            // continues from cell to cell instead of restarting per cell.
            var iCount = 0;
            for (var i = 0; i < cells.Count; i++) {
                GridReportCellDef cell = cells[i];
                // Cell ids are 1-based positions, so the third cell gets NumId 3.
                cell.NumId = i + 1;
                cell.EnumerateDefs(ref iCount);
            }
        }

        /// <summary>
        /// Rescans the names of the report items, ensuring unique names are assigned.
        /// </summary>
        private void RescanNames() {
            // A single table is shared by the cells and, through RescanItemNames, by their items,
            // so generated names avoid every name recorded so far anywhere in the report.
            var hash = new Hashtable();
            for (var i = 0; i < cells.Count; i++) {
                GridReportCellDef cell = cells[i];
                if (cell.Name != "") {
                    // The indexer is used rather than Add, so a repeated explicit name overwrites
                    // the entry instead of throwing. Explicit names are kept exactly as given.
                    hash[cell.Name] = cell.Name;
                }
                else {
                    cell.Name = GetUniqueName(hash, "Cell ");
                }

                cell.RescanItemNames(hash, i + 1);
            }
        }

        /// <summary>
        /// Generates a unique name based on the provided prefix and a hash table of existing names.
        /// </summary>
        /// <param name="aHash">A hash table containing existing names to check against.</param>
        /// <param name="aPrefix">The prefix for the unique name.</param>
        /// <returns>The generated name, which is also added to the hash table.</returns>
        public static string GetUniqueName(Hashtable aHash, string aPrefix) {
            // Counting starts at 1 and returns the first free suffix. With "Cell 1" and "Cell 2"
            // taken, the prefix "Cell " yields "Cell 3". Lookups use Hashtable's default comparer,
            // so they are case-sensitive.
            var iCount = 1;
            while (true) {
                // Invariant culture keeps the numeric suffix free of locale-specific digits.
                string name = aPrefix + iCount.ToString(CultureInfo.InvariantCulture);
                if (aHash[name] == null) {
                    // The new name is registered immediately, so the next call with the same table
                    // will not return it again.
                    aHash.Add(name, name);
                    return name;
                }

                iCount++;
            }
        }

        /// <summary>
        /// Checks if the report contains an object-based root query.
        /// </summary>
        /// <returns>True if any cell contains an object-based root query.</returns>
        public bool ContainsObjectBasedRootQuery() {
            // Stops at the first cell that reports an object-based root query.
            for (var i = 0; i < cells.Count; i++) {
                if (cells[i].ContainsObjectBasedRootQuery()) {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Base class for items in a grid report, providing common properties and methods.
    /// </summary>
    public class GridReportItemBase : DiagramItemBase {
        protected GridReportItemBaseDef baseDef;
        protected GridReportItemBase parent;
        private int level;
        protected GridReportItemArray items = new();
        protected RectangleF orgRect = RectangleF.Empty;
        protected SizeF contentSize = SizeF.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridReportItemBase"/> class with the specified base definition.
        /// </summary>
        /// <param name="aBaseDef">The base definition for the grid report item.</param>
        public GridReportItemBase(GridReportItemBaseDef aBaseDef) {
            // A null definition is accepted here. Text attributes and the shape template are then
            // left at their inherited values.
            baseDef = aBaseDef;
            if (aBaseDef != null) {
                textAttr = aBaseDef.TextAttr;
                ShapeTemplate = aBaseDef.ShapeTemplate;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GridReportItemBase"/> class with the specified base definition and parent.
        /// </summary>
        /// <param name="aBaseDef">The base definition for the grid report item.</param>
        /// <param name="aParent">The parent grid report item.</param>
        public GridReportItemBase(GridReportItemBaseDef aBaseDef, GridReportItemBase aParent) {
            baseDef = aBaseDef;
            if (aBaseDef != null) {
                textAttr = aBaseDef.TextAttr;
                ShapeTemplate = aBaseDef.ShapeTemplate;
            }

            parent = aParent;
            // aParent must not be null because its level is read. A root built with the other
            // constructor stays at level 0, and each child is one level deeper.
            level = aParent.level + 1;
        }

        /// <summary>
        /// Gets or sets the base definition of the grid report item.
        /// </summary>
        public GridReportItemBaseDef BaseDef {
            get { return baseDef; }
            set { baseDef = value; }
        }

        /// <summary>
        /// Gets or sets the content size of the grid report item.
        /// </summary>
        public SizeF ContentSize {
            get => contentSize;
            set => contentSize = value;
        }

        /// <summary>
        /// Gets or sets the original size of the grid report item.
        /// </summary>
        public SizeF OrgSize {
            get => orgRect.Size;
            // orgRect is a field, so assigning to its Size changes the stored rectangle in place
            // rather than a copy.
            set => orgRect.Size = value;
        }

        /// <summary>
        /// Gets or sets the level of the grid report item in the hierarchy.
        /// </summary>
        public int Level {
            get => level;
            set => level = value;
        }

        /// <summary>
        /// Gets or sets the original rectangle for the grid report item.
        /// </summary>
        public RectangleF OrgRectangle {
            get => orgRect;
            set => orgRect = value;
        }

        /// <summary>
        /// Gets the collection of child items for this grid report item.
        /// </summary>
        public GridReportItemArray Items => items;

        /// <summary>
        /// Gets the parent grid report item.
        /// </summary>
        public GridReportItemBase Parent => parent;

        /// <summary>
        /// Returns the path from this item to the root item.
        /// </summary>
        /// <returns>An array of references to the parent items.</returns>
        public AlfaRefArray GetParentPath() {
            // The path starts with this item and ends with the root. A root item yields a single
            // entry.
            var arr = new AlfaRefArray();
            GridReportItemBase item = this;
            while (true) {
                arr.Add(item.Reference);
                if (item.parent == null) {
                    break;
                }

                item = item.parent;
            }

            return arr;
        }

        /// <summary>
        /// Retrieves all subitems of this item, including nested subitems, and adds them to the specified array.
        /// </summary>
        /// <param name="anArray">The array to populate with all subitems.</param>
        public void GetAllItems(GridReportItemArray anArray) {
            for (var i = 0; i < items.Count; i++) {
                // Children are assumed to be GridReportItem. The traversal is depth-first
                // pre-order: for children B (with child C) and D, the array receives B, C, D.
                GridReportItem item = items[i];
                anArray.Add(item);
                item.GetAllItems(anArray);
            }
        }

        /// <summary>
        /// Retrieves all subitems of this item, including nested subitems.
        /// </summary>
        /// <returns>An array containing all subitems.</returns>
        public GridReportItemArray GetAllItems() {
            var arr = new GridReportItemArray();
            GetAllItems(arr);
            return arr;
        }

        /// <summary>
        /// Retrieves the subitems of this item based on the specified inversion flag.
        /// </summary>
        /// <param name="bInverse">If true, returns subitems that are inverted; otherwise, returns direct subitems.</param>
        /// <returns>An array containing the requested subitems.</returns>
        public GridReportItemArray GetSubItems(bool bInverse) {
            var arr = new GridReportItemArray();
            for (var i = 0; i < items.Count; i++) {
                GridReportItem item = items[i];
                // Inverse selects only children whose direction is Inverse. Otherwise every other
                // direction is returned. Only direct children are considered, not nested ones.
                if (bInverse && item.ItemDef.Direction == TreeExpandDirection.Inverse || !bInverse && item.ItemDef.Direction != TreeExpandDirection.Inverse) {
                    arr.Add(item);
                }
            }

            return arr;
        }

        /// <summary>
        /// Offsets the original rectangle of this item by the specified size.
        /// </summary>
        /// <param name="anOffset">The offset size to apply.</param>
        /// <param name="bRecursive">If true, applies the offset recursively to all subitems.</param>
        public void OffsetOrg(SizeF anOffset, bool bRecursive) {
            // Without recursion only this rectangle moves and its subitems stay where they were.
            // With recursion the whole subtree shifts by the same amount.
            orgRect.Offset(anOffset.Width, anOffset.Height);
            if (bRecursive) {
                items.OffsetOrg(anOffset, true);
            }
        }

        /// <summary>
        /// Sets the original size of this item.
        /// </summary>
        /// <param name="aSize">The size to set.</param>
        public void SetOrgSize(SizeF aSize) {
            // Only the size changes; the location is kept.
            orgRect.Width = aSize.Width;
            orgRect.Height = aSize.Height;
        }

        /// <summary>
        /// Sets the original location of this item.
        /// </summary>
        /// <param name="aLoc">The location to set.</param>
        public void SetOrgLoc(PointF aLoc) {
            // Only the location changes; the size is kept.
            orgRect.Location = aLoc;
        }
    }

    public class GridReportItem : GridReportItemBase {
        protected ReportLineInfo? lineInfo;
        protected Point clusterPos = Point.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridReportItem"/> class.
        /// </summary>
        /// <param name="aParentItem">The parent item.</param>
        /// <param name="anItemDef">The definition of this item.</param>
        public GridReportItem(GridReportItemBase aParentItem, GridReportItemDef anItemDef) : base(anItemDef, aParentItem) { }

        /// <summary>
        /// Gets or sets the line information for this grid report item, which defines how lines are drawn in relation to this item.
        /// </summary>
        public ReportLineInfo LineInfo {
            get => lineInfo;
            set => lineInfo = value;
        }

        /// <summary>
        /// Gets the item definition of this grid report item.
        /// </summary>
        public GridReportItemDef ItemDef => (GridReportItemDef)baseDef;

        /// <summary>
        /// Gets or sets the position of this item in the cluster, which is used for layout and rendering purposes.
        /// </summary>
        public Point ClusterPos {
            // X is the column and Y the row; GetColumnItems and GetRowItems filter on these.
            get => clusterPos;
            set => clusterPos = value;
        }
    }

    /// <summary>
    /// Represents an array of grid report items, providing methods for manipulation and retrieval of items.
    /// </summary>
#pragma warning disable CA1711
    public class GridReportItemArray : AlfaObjectArray {
        /// <summary>
        /// Initializes a new instance of the <see cref="GridReportItemArray"/> class with an initial capacity.
        /// </summary>
        public GridReportItemArray() : base(4) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GridReportItemArray"/> class with a specified size.
        /// </summary>
        /// <param name="aSize">The initial size of the array.</param>
        public GridReportItemArray(int aSize) : base(aSize) { }

        /// <summary>
        /// Gets or sets the grid report item at the specified index.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        public new GridReportItem this[int index] {
            // The cast to ArrayList reaches the base indexer; indexing this directly would call
            // this same indexer again and recurse. Reading an element that is not a GridReportItem
            // throws InvalidCastException.
            get => (GridReportItem)((ArrayList)this)[index];
            set => ((ArrayList)this)[index] = value;
        }

        /// <summary>
        /// Returns all subitems of this array, including nested subitems.
        /// </summary>
        /// <returns>An array containing all items and their nested subitems.</returns>
        public GridReportItemArray GetAllItems() {
            var arr = new GridReportItemArray();
            GetAllItems(arr);
            return arr;
        }

        public void GetAllItems(GridReportItemArray anArray) {
            for (var i = 0; i < Count; i++) {
                GridReportItem item = this[i];
                anArray.Add(item);
                item.GetAllItems(anArray);
            }
        }

        /// <summary>
        /// Offsets the original rectangles of items in this array by the specified size.
        /// </summary>
        /// <param name="anOffset">The offset size to apply.</param>
        /// <param name="bRecursive">If true, applies the offset recursively to all subitems.</param>
        public void OffsetOrg(SizeF anOffset, bool bRecursive) {
            for (var i = 0; i < Count; i++) {
                this[i].OffsetOrg(anOffset, bRecursive);
            }
        }

        /// <summary>
        /// Calculates the bounding rectangle that encompasses all items in the array.
        /// </summary>
        /// <returns>The union of the original rectangles of all items and their subitems.</returns>
        public RectangleF GetBounds() {
            // RectangleF.IsEmpty is true whenever width or height is zero or less. A rectangle
            // like that is replaced by the next one rather than unioned with it. An empty array
            // returns RectangleF.Empty.
            var bounds = RectangleF.Empty;

            for (var i = 0; i < Count; i++) {
                GridReportItem item = this[i];

                bounds = bounds.IsEmpty ? item.OrgRectangle : RectangleF.Union(bounds, item.OrgRectangle);

                // Nested subitems are included, so the result covers the whole subtree of every
                // item in the array.
                RectangleF sub = item.Items.GetBounds();

                bounds = sub.IsEmpty ? bounds : bounds.IsEmpty ? sub : RectangleF.Union(bounds, sub);
            }

            return bounds;
        }

        /// <summary>
        /// Retrieves items that are located in a specific column based on their cluster position.
        /// </summary>
        /// <param name="aColumn">The column index to filter items by.</param>
        /// <returns>An array of items located in the specified column.</returns>
        public GridReportItemArray GetColumnItems(int aColumn) {
            // Only members of this array are filtered; nested subitems are not searched.
            var arr = new GridReportItemArray();
            for (var i = 0; i < Count; i++) {
                GridReportItem item = this[i];
                if (item.ClusterPos.X == aColumn) {
                    arr.Add(item);
                }
            }

            return arr;
        }

        /// <summary>
        /// Retrieves items that are located in a specific row based on their cluster position.
        /// </summary>
        /// <param name="aRow">The row index to filter items by.</param>
        /// <returns>An array of items located in the specified row.</returns>
        public GridReportItemArray GetRowItems(int aRow) {
            var arr = new GridReportItemArray();
            for (var i = 0; i < Count; i++) {
                GridReportItem item = this[i];
                if (item.ClusterPos.Y == aRow) {
                    arr.Add(item);
                }
            }

            return arr;
        }

        /// <summary>
        /// Sets the size of each item in the array to the maximum size found among the items, optionally adjusting width and height.
        /// </summary>
        /// <param name="bEqualWidth">If true, sets the width of all items to the maximum width found.</param>
        /// <param name="bEqualHeight">If true, sets the height of all items to the maximum height found.</param>
        public void SetItemsEqualOrgSize(bool bEqualWidth, bool bEqualHeight) {
            // With both flags false nothing changes. An empty array leaves nothing to change
            // either.
            if (!bEqualWidth && !bEqualHeight) {
                return;
            }

            // The maximum starts at zero, so the result is never smaller than zero in either
            // dimension. For sizes (40, 15) and (60, 10) with both flags set, every item becomes
            // (60, 15). With only the width flag set they become (60, 15) and (60, 10).
            var maxSize = SizeF.Empty;

            for (var i = 0; i < Count; i++) {
                SizeF size = this[i].OrgSize;
                if (maxSize.Width < size.Width) {
                    maxSize.Width = size.Width;
                }

                if (maxSize.Height < size.Height) {
                    maxSize.Height = size.Height;
                }
            }

            for (var i = 0; i < Count; i++) {
                GridReportItem item = this[i];
                SizeF size = item.OrgSize;
                if (bEqualWidth) {
                    size.Width = maxSize.Width;
                }

                if (bEqualHeight) {
                    size.Height = maxSize.Height;
                }

                // Only the size is replaced; item locations are not moved.
                item.SetOrgSize(size);
            }
        }
    }
#pragma warning restore CA1711
}
