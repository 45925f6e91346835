/*
 * Holds the settings of a matrix report and round-trips them through XML. The settings are layout
 * sizes, margins, colors, reference indices, and six lists: row, column and cell queries plus
 * connection, color and indicator rules. Reset puts the fields back to their defaults and empties
 * the six lists in place. ReadXml(string) always calls Reset first, so attributes missing from the
 * XML keep those defaults. Reading runs from the string overload into ReadXml(XmlReader), which
 * calls ReadAttributes and then ReadXmlElement for each child, while writing runs through
 * WriteXml, WriteAttributes and WriteXmlElements; the tag and the element handling are virtual so
 * derived definitions can extend both directions.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    public class MatrixDiagramReportDef : CustomReportBaseDef, IAlfaXmlSerializable
    {
        /// <summary>
        /// Backed by a byte, with no member for 0, so an unset default(CellReferenceType) has no
        /// name; fields of this type start as Implicit.
        /// </summary>
        public enum CellReferenceType : byte
        {
            Explicit = 1,
            Implicit = 2
        }

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        /// <summary>
        /// Hides one edge in each of the two three-sided margin wrappers, matching the three values
        /// their ToString shows: Left of RightIconMarginsDesign and Top of
        /// IndicatorBarMarginsDesign.
        /// </summary>
        public static void SetPartialMarginsVisibility(AlfaObjDescriptor anObjDescr)
        {
            // Looks up the wrapper property by name and hides one of its sub-members. If
            // FindMember returns null, or the property's Data is not an AlfaObjDescriptor, the
            // member is left unchanged.
            void hideMarginMember(string aMarginName, string aMemgerName)
            {
                if (((AlfaObjPropDescriptor)anObjDescr.FindMember(aMarginName))?.Data is AlfaObjDescriptor aObjDescriptor)
                {
                    aObjDescriptor.SetMemberVisible(aMemgerName, false);
                }
            }

            hideMarginMember(nameof(RightIconMarginsDesign), "Left");
            hideMarginMember(nameof(IndicatorBarMarginsDesign), "Top");
        }

        protected readonly AlfaModelSource _ms;
        protected string name = "";

        /// <summary>
        /// Field initializers differ from Reset: the colors start as Color.Empty here but become
        /// White/LightGray after Reset. WriteAttributes omits any color still equal to Color.Empty.
        /// </summary>
        protected CellReferenceType cellReference = CellReferenceType.Implicit;
        protected int columnRefIndex = 1, rowRefIndex = 2;
        protected Color backColor = Color.Empty;
        protected Color borderColor = Color.Empty;
        protected Color gridColor = Color.Empty;
        protected Size itemSize = new Size(40, 10);
        protected Rectangle itemPadding = Rectangle.FromLTRB(2, 2, 2, 2);
        protected Rectangle margin = Rectangle.FromLTRB(5, 5, 5, 5);
        protected float itemBorderWidth = 1.0F; 
        protected bool bRoundedItems = true;
        protected string heightMultiplierColName = string.Empty, cellElementHeightCaption = string.Empty;
        protected bool bSpanColumnHeaders = true;

        public Rectangle InsetMargins { get; set; } = AlfaGuiScheme.DefaultMatrixItemInsetMargins;
        public Rectangle RightIconMargins { get; set; } = AlfaMatrix.DefaultRightIconMargins;
        public Rectangle IndicatorBarMargins { get; set; } = AlfaMatrix.DefaultIndicatorBarMargins;

        public string PictureColName { get; set; } = string.Empty;

        protected Size itemSpacing = new Size(2, 2);

        /// <summary>
        /// The six lists are created once and never replaced; Reset clears them in place, so
        /// references obtained through the getters stay valid.
        /// </summary>
        protected NameableObjectArray rowQueries = new NameableObjectArray();
        protected NameableObjectArray columnQueries = new NameableObjectArray();
        protected NameableObjectArray cellQueries = new NameableObjectArray();
        protected NameableObjectArray connectionRules = new NameableObjectArray();
        protected NameableObjectArray colorRules = new NameableObjectArray();
        protected NameableObjectArray indicatorRules = new NameableObjectArray();
        protected string renderType = "Diagram"; 

        public const string XMLTAG = "MatrixReportDef";

        /// <summary>
        /// The constructor does not call Reset, so a new instance has the field initializer values
        /// until Reset or ReadXml runs. InsetMargins takes the scheme value from aMs, overriding
        /// its static initializer.
        /// </summary>
        public MatrixDiagramReportDef(AlfaModelSource aMs)
        {
            this._ms = aMs;
            this.InsetMargins = aMs.GuiScheme.MatrixItemInsetMargins;
            // A type pattern on this lets the base constructor give a derived instance its own
            // InsetMargins. Rectangle(4, 0, -4, 0) is (x, y, width, height), giving Left 4 and a
            // width of -4.
            switch (this)
            {                                
                case KanbanReportDataWorkbenchDef: // InsetMargin bei KANBAN-Ansicht in der Workbench auf links außen schieben
                    this.InsetMargins = new Rectangle(4, 0, -4, 0);
                    break;
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int ColumnRefIndex
        {
            get { return columnRefIndex; }
            set { columnRefIndex = value; }
        }

        public int RowRefIndex
        {
            get { return rowRefIndex; }
            set { rowRefIndex = value; }
        }

        public CellReferenceType CellReference
        {
            get { return cellReference; }
            set { cellReference = value; }
        }

        public Rectangle Margin
        {
            get { return margin; }
            set { margin = value; }
        }

        public Rectangle ItemPadding
        {
            get { return itemPadding; }
            set { itemPadding = value; }
        }

        public Size ItemSpacing
        {
            get { return itemSpacing; }
            set { itemSpacing = value; }
        }

        public float ItemBorderWidth
        {
            get { return itemBorderWidth; }
            set { itemBorderWidth = value; }
        }

        public NameableObjectArray ColorRules
        {
            get { return colorRules; }
        }

        public NameableObjectArray IndicatorRules
        {
            get { return indicatorRules; }
        }

        public NameableObjectArray RowQueries
        {
            get { return rowQueries; }
        }

        public NameableObjectArray ColumnQueries
        {
            get { return columnQueries; }
        }

        public NameableObjectArray CellQueries
        {
            get { return cellQueries; }
        }

        public NameableObjectArray ConnectionRules
        {
            get { return connectionRules; }
        }

        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }

        public Color GridColor
        {
            get { return gridColor; }
            set { gridColor = value; }
        }

        public Size ItemSize
        {
            get { return itemSize; }
            set { itemSize = value; }
        }

        public bool RoundedItems
        {
            get { return bRoundedItems; }
            set { bRoundedItems = value; }
        }

        public bool Enable
        {
            get { return bRoundedItems; }
            set { bRoundedItems = value; }
        }

        public string RenderType
        {
            get { return renderType; }
            set { renderType = value; }
        }

        #region Design-Properties

        /// <summary>Innenabstand zwischen dem Rand des MatrixItems und Inhalt</summary>
        public MarginsDesign ItemPaddingDesign
        {
            get { return new MarginsDesign(this, nameof(ItemPadding)); }
        }

        /// <summary>Randabstände um einzelnen Zellen (linker, oberer, rechter und unterer Wert).</summary>
        public MarginsDesign MarginsDesign
        {
            // Refers to the Margin property by a literal string instead of nameof, so renaming
            // Margin needs this string changed as well.
            get { return new MarginsDesign(this, "Margin"); }
        }

        /// <summary>Abstand der Elemente in Pixeln (horizontal und vertikal)</summary>
        public SizeDesign ItemSpacingDesign
        {
            get { return new SizeDesign(this, nameof(ItemSpacing)); }
        }

        /// <summary>Breite und Höhe der MatrixItems in Pixeln.</summary>
        public SizeDesign ItemSizeDesign
        {
            get { return new SizeDesign(this, nameof(ItemSize)); }
        }

        public MarginsDesign InsetMarginsDesign
        {
            get { return new MarginsDesign(this, nameof(InsetMargins)); }
        }

        public MarginsTRBDesign RightIconMarginsDesign
        {
            get { return new MarginsTRBDesign(this, nameof(RightIconMargins)); }
        }

        public MarginsLRBDesign IndicatorBarMarginsDesign
        {
            get { return new MarginsLRBDesign(this, nameof(IndicatorBarMargins)); }
        }

        /// <summary>
        /// Margin wrapper whose ToString shows only Top, Right and Bottom; for example Top 2, Right
        /// 3, Bottom 4 displays as "2, 3, 4".
        /// </summary>
        public class MarginsTRBDesign : MarginsDesign
        {
            public MarginsTRBDesign(object aBaseObject, string aProperty) : base(aBaseObject, aProperty) { }

            public override string ToString()
            {
                return string.Join(", ", Top, Right, Bottom);
            }
        }

        /// <summary>
        /// Margin wrapper whose ToString shows only Left, Right and Bottom;
        /// SetPartialMarginsVisibility hides its Top member.
        /// </summary>
        public class MarginsLRBDesign : MarginsDesign
        {
            public MarginsLRBDesign(object aBaseObject, string aProperty) : base(aBaseObject, aProperty) { }

            public override string ToString()
            {
                return string.Join(", ", Left, Right, Bottom);
            }
        }

        #endregion

        public string HeightMultiplierColName
        {
            get { return heightMultiplierColName; }
            set { heightMultiplierColName = value; }
        }

        public string CellElementHeightCaption
        {
            get { return cellElementHeightCaption; }
            set { cellElementHeightCaption = value; }
        }

        public bool SpanColumnHeaders
        {
            get { return bSpanColumnHeaders; }
            set { bSpanColumnHeaders = value; }
        }

        /// <summary>
        /// Serialized under the attribute name JoinAdjacentTwinItems and restored to the constant
        /// below by Reset.
        /// </summary>
        public bool JoinAdjacentTwinItems { get; set; } = DefaultJoinAdjacentTwinItems;

        private const bool DefaultJoinAdjacentTwinItems = false; 

        /// <summary>
        /// Runs base.Reset first, then restores every setting here. InsetMargins is read from
        /// _ms.GuiScheme, so _ms must be non-null when Reset runs.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            cellReference = CellReferenceType.Implicit;
            columnRefIndex = 1;
            rowRefIndex = 2;
            backColor = Color.White;
            borderColor = Color.LightGray;
            gridColor = Color.LightGray;
            itemSize = new Size(40, 10);
            itemBorderWidth = 1.0F;
            bRoundedItems = true;
            bSpanColumnHeaders = true;
            JoinAdjacentTwinItems = DefaultJoinAdjacentTwinItems;
            itemSpacing = new Size(2, 2);
            itemPadding = Rectangle.FromLTRB(2, 2, 2, 2);
            margin = Rectangle.FromLTRB(5, 5, 5, 5);
            InsetMargins = _ms.GuiScheme.MatrixItemInsetMargins;
            RightIconMargins = AlfaMatrix.DefaultRightIconMargins;
            IndicatorBarMargins = AlfaMatrix.DefaultIndicatorBarMargins;
            // Clearing instead of allocating new lists keeps the list instances that callers may
            // already hold.
            rowQueries.Clear();
            columnQueries.Clear();
            cellQueries.Clear();
            connectionRules.Clear();
            colorRules.Clear();
            indicatorRules.Clear();
        }

        /// <summary>
        /// Used by both ReadXml(string) and WriteXml, so a derived class that overrides it reads
        /// and writes under the same tag.
        /// </summary>
        protected virtual string GetXMLTAG()
        {
            return XMLTAG;
        }

        /// <summary>
        /// Parses a whole definition string. Reset runs before the empty check, so an empty string
        /// yields a definition with all defaults and empty lists.
        /// </summary>
        public void ReadXml(string aDef)
        {
            Reset();

            if (aDef == "")
                return;

            XmlTextReader reader = null;
            System.IO.StringReader xmlSR = null;
            try
            {
                xmlSR = new System.IO.StringReader(aDef);
                reader = new XmlTextReader(xmlSR);
                // Setting XmlResolver to null stops the reader from resolving external resources
                // such as DTDs.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only an element named like GetXMLTAG() is parsed; any other element
                            // at this level is read past without effect.
                            if (reader.Name == GetXMLTAG())
                                ReadXml(reader);
                            break;
                        // The first end element ends the parse. ReadXml(XmlReader) consumes the
                        // matching element's own end tag, so the end tag seen here belongs to an
                        // enclosing element.
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // Both readers are closed in the finally block, so they are released on return or
                // on an exception.
                if (xmlSR != null)
                    xmlSR.Close();
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Walks every attribute by index after the base class has read its own. Unknown names are
        /// ignored. Values that fail to parse inside a try block are swallowed, leaving the field
        /// at the value Reset gave it.
        /// </summary>
        public override void ReadAttributes(System.Xml.XmlReader reader)
        {
            base.ReadAttributes(reader);
            for (int iAtt = 0; iAtt < reader.AttributeCount; iAtt++)
            {
                reader.MoveToAttribute(iAtt);

                switch (reader.Name)
                {
                    case "Name":
                        name = reader.Value;
                        break;

                    case "CellReference":
                        try
                        {
                            // Enum.Parse accepts the member name ("Explicit", "Implicit") or its
                            // numeric text ("1", "2").
                            cellReference = (CellReferenceType)Enum.Parse(typeof(CellReferenceType), reader.Value);
                        }
                        catch { }
                        break;

                    case "ColumnRefIndex":
                        try
                        {
                            columnRefIndex = XmlConvert.ToInt32(reader.Value);
                        }
                        catch { }
                        break;

                    case "RowRefIndex":
                        try
                        {
                            rowRefIndex = XmlConvert.ToInt32(reader.Value);
                        }
                        catch { }
                        break;

                    case "ItemSpacing":
                        // ParseSize takes the attribute text, written by WriteAttributes as
                        // "width, height" such as "2, 2", along with a fallback size.
                        itemSpacing = AttributeManager.ParseSize(reader.Value, new Size(2, 2));
                        break;

                    case "ItemPadding":
                        itemPadding = AttributeManager.ParseEdgeRectangle(reader.Value, Rectangle.FromLTRB(2, 2, 2, 2));
                        break;

                    case "Margin":
                        margin = AttributeManager.ParseEdgeRectangle(reader.Value, Rectangle.FromLTRB(5, 5, 5, 5));
                        break;

                    case "BackColor":
                        try
                        {
                            // ColorTranslator.FromHtml accepts "#RRGGBB" and named colors; on a
                            // parse exception backColor keeps its Reset value White.
                            backColor = ColorTranslator.FromHtml(reader.Value);
                        }
                        catch { }
                        break;

                    case "BorderColor":
                        try
                        {
                            borderColor = ColorTranslator.FromHtml(reader.Value);
                        }
                        catch { }
                        break;

                    case "GridColor":
                        try
                        {
                            gridColor = ColorTranslator.FromHtml(reader.Value);
                        }
                        catch { }
                        break;

                    case "ItemSize":
                        itemSize = AttributeManager.ParseSize(reader.Value, new Size(40, 15));
                        break;

                    case "ItemBorderWidth":
                        try
                        {
                            itemBorderWidth = XmlConvert.ToSingle(reader.Value);
                        }
                        catch { }
                        break;

                    case "RoundedItems":
                        try
                        {
                            bRoundedItems = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch { }
                        break;

                    case "HeightMultiplierColName":
                        try
                        {
                            this.HeightMultiplierColName = reader.Value;
                        }
                        catch { }
                        break;

                    // nameof keeps this case label equal to the property name, matching the
                    // "PictureColName" literal written by WriteAttributes.
                    case nameof(PictureColName):
                        PictureColName = reader.Value;
                        break;
                        
                    case "CellElementHeightCaption":
                        try
                        {
                            this.CellElementHeightCaption = reader.Value;
                        }
                        catch { }
                        break;

                    case "SpanColumnHeaders":
                        try
                        {
                            bSpanColumnHeaders = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch { }
                        break;

                    case nameof(JoinAdjacentTwinItems):
                        try
                        {
                            JoinAdjacentTwinItems = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch { }
                        break;

                    case nameof(InsetMargins):
                        InsetMargins = AttributeManager.ParseEdgeRectangle(reader.Value, AlfaGuiScheme.DefaultMatrixItemInsetMargins);
                        break;

                    case nameof(RightIconMargins):
                        RightIconMargins = AttributeManager.ParseEdgeRectangle(reader.Value, PrideRen.AlfaMatrix.DefaultRightIconMargins);
                        break;

                    case nameof(IndicatorBarMargins):
                        try
                        {
                            IndicatorBarMargins = AttributeManager.ParseEdgeRectangle(reader.Value, PrideRen.AlfaMatrix.DefaultIndicatorBarMargins);
                        }
                        catch { }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads attributes first, then child elements until this element's end tag. ReadAttributes
        /// leaves the reader on an attribute, so MoveToElement is needed before IsEmptyElement can
        /// be checked.
        /// </summary>
        public virtual void ReadXml(System.Xml.XmlReader reader)
        {
            // reads the items attributes (ie. properties)
            ReadAttributes(reader);
            // reader is normally in the element pos, move to it.
            reader.MoveToElement();
            // An empty element such as <MatrixReportDef ... /> has no end tag, so reading on would
            // consume the parent's content.
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        ReadXmlElement(reader);
                        break;
                    // Child readers are expected to consume their own end tags, so the first
                    // EndElement seen here closes this element.
                    case System.Xml.XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Handles one child element by name; derived classes override it to add elements. Headers
        /// fill the three query lists, and each rule element becomes a new rule object appended to
        /// its list, so repeated rule elements accumulate. Unknown names are not consumed, so the
        /// caller's loop reads into their content.
        /// </summary>
        protected virtual void ReadXmlElement(XmlReader reader)
        {
            switch (reader.Name)
            {
                case "RowHeader":
                    ReadQueryListXml(reader, rowQueries);
                    break;
                case "ColumnHeader":
                    ReadQueryListXml(reader, columnQueries);
                    break;
                case "Cell":
                    ReadQueryListXml(reader, cellQueries);
                    break;
                case "ConnectionRule":
                    ReportConnectionRule aConnectionRule = new ReportConnectionRule();
                    aConnectionRule.ReadXml(reader);
                    connectionRules.Add(aConnectionRule);
                    break;
                case "ColorRule":
                    ReportColorRule aColorRule = new ReportColorRule();
                    aColorRule.ReadXml(reader);
                    colorRules.Add(aColorRule);
                    break;
                case "IndicatorRule":
                    ReportIndicatorRule aIndicatorRule = new ReportIndicatorRule();
                    aIndicatorRule.ReadXml(reader);
                    indicatorRules.Add(aIndicatorRule);
                    break;
            }
        }

        /// <summary>
        /// Collects each Query child of a RowHeader, ColumnHeader or Cell element into queryList,
        /// which is a NameableObjectArray passed as an ArrayList. Other child elements are read
        /// past without being added.
        /// </summary>
        private void ReadQueryListXml(XmlReader reader, ArrayList queryList)
        {
            // An empty header such as <RowHeader/> has no end tag, so returning here keeps the
            // loop from reading past it.
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Query")
                        {
                            ReportQueryDef aQueryDef = new ReportQueryDef();
                            aQueryDef.ReadXml(reader);
                            queryList.Add(aQueryDef);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes the base attributes first, then these settings. Name is written only when
        /// non-empty, ItemBorderWidth only when it differs from 1.0, PictureColName only when it
        /// has content, and each color only when not Color.Empty; the rest are always written.
        /// </summary>
        public override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);

            if (!string.IsNullOrEmpty(name))
                writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("CellReference", cellReference.ToString());
            writer.WriteAttributeString("ColumnRefIndex", XmlConvert.ToString(columnRefIndex));
            writer.WriteAttributeString("RowRefIndex", XmlConvert.ToString(rowRefIndex));
            // Builds the same "width, height" text that ParseSize reads back, for example "2, 2".
            writer.WriteAttributeString("ItemSpacing", XmlConvert.ToString(itemSpacing.Width) + ", " + XmlConvert.ToString(itemSpacing.Height));
            writer.WriteAttributeString("ItemPadding", AlfaXMLUtils.ConvertToXmlString(itemPadding));
            writer.WriteAttributeString("Margin", AlfaXMLUtils.ConvertToXmlString(margin));
            // Skipping Color.Empty means a color never set to a real value is left out, and on
            // reading back Reset's default for it applies instead.
            if (backColor != Color.Empty)
                writer.WriteAttributeString("BackColor", AlfaColorTranslator.ToHtml(backColor));
            if (gridColor != Color.Empty)
                writer.WriteAttributeString("GridColor", AlfaColorTranslator.ToHtml(gridColor));
            if (borderColor != Color.Empty)
                writer.WriteAttributeString("BorderColor", AlfaColorTranslator.ToHtml(borderColor));
            writer.WriteAttributeString("ItemSize", XmlConvert.ToString(itemSize.Width) + ", " + XmlConvert.ToString(itemSize.Height));
            if (itemBorderWidth != 1.0F)
                writer.WriteAttributeString("ItemBorderWidth", XmlConvert.ToString(itemBorderWidth));
            writer.WriteAttributeString("RoundedItems", XmlConvert.ToString(bRoundedItems));
            writer.WriteAttributeString("HeightMultiplierColName", HeightMultiplierColName);
            if (PictureColName.HasContent())
                writer.WriteAttributeString("PictureColName", PictureColName);
            writer.WriteAttributeString("CellElementHeightCaption", CellElementHeightCaption);
            writer.WriteAttributeString("SpanColumnHeaders", XmlConvert.ToString(bSpanColumnHeaders));
            writer.WriteAttributeString("JoinAdjacentTwinItems", XmlConvert.ToString(JoinAdjacentTwinItems));
            writer.WriteAttributeString("InsetMargins", AlfaXMLUtils.ConvertToXmlString(InsetMargins));
            writer.WriteAttributeString("RightIconMargins", AlfaXMLUtils.ConvertToXmlString(RightIconMargins));
            writer.WriteAttributeString("IndicatorBarMargins", AlfaXMLUtils.ConvertToXmlString(IndicatorBarMargins));
        }

        /// <summary>
        /// Writes one element under GetXMLTAG() that holds the attributes and then the child
        /// elements, in the shape ReadXml(XmlReader) expects.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(GetXMLTAG());
            this.WriteAttributes(writer);
            WriteXmlElements(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Query lists are wrapped in RowHeader, ColumnHeader and Cell elements, and only when
        /// non-empty. Rules are written directly as siblings, each writing its own element.
        /// ReadXmlElement dispatches by name, so the order written here is not needed for reading.
        /// </summary>
        protected virtual void WriteXmlElements(AlfaXmlWriter writer)
        {
            if (rowQueries.Count > 0)
            {
                writer.WriteStartElement("RowHeader");
                for (int i = 0; i < rowQueries.Count; i++)
                    ((ReportQueryDef)rowQueries[i]).WriteXml(writer);
                writer.WriteEndElement();
            }
            if (columnQueries.Count > 0)
            {
                writer.WriteStartElement("ColumnHeader");
                for (int i = 0; i < columnQueries.Count; i++)
                    ((ReportQueryDef)columnQueries[i]).WriteXml(writer);
                writer.WriteEndElement();
            }
            if (cellQueries.Count > 0)
            {
                writer.WriteStartElement("Cell");
                for (int i = 0; i < cellQueries.Count; i++)
                    ((ReportQueryDef)cellQueries[i]).WriteXml(writer);
                writer.WriteEndElement();
            }
            // Rule lists have no wrapper element, and an empty list writes nothing.
            for (int i = 0; i < connectionRules.Count; i++)
                ((ReportConnectionRule)connectionRules[i]).WriteXml(writer);
            for (int i = 0; i < colorRules.Count; i++)
                ((ReportColorRule)colorRules[i]).WriteXml(writer);
            for (int i = 0; i < indicatorRules.Count; i++)
                ((ReportIndicatorRule)indicatorRules[i]).WriteXml(writer);
        }
    }
}
