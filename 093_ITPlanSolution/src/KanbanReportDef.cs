/*
 * Holds the settings of a kanban-style matrix report and reads and writes them as XML attributes
 * plus ClassEntry child elements. At run time it turns those settings into per-class entries. A
 * Simple report keeps its item settings on the definition itself, and CreateSimpleClassEntry
 * copies them into one entry. Lane reports instead carry a list of ClassEntry elements, and each
 * one places an item class in a lane along the rows or the columns. InitStructures must run before
 * GetEntry: it indexes the entries by class name, gives each an Id, resolves its class through the
 * context and sets the lane fields that the report type does not take from the data. Reset puts
 * every setting back to its default, so a following read starts clean.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using System.Xml;
using System.Drawing;

namespace ITPlanSolution
{
    /// <summary>
    /// Several methods test whether this instance is a KanbanReportDataWorkbenchDef and only then
    /// read or write its CanEditItem and ImageColumns, so those settings share this class's XML
    /// attributes.
    /// </summary>
    public class KanbanReportDef : MatrixDiagramReportDef
    {
        // tags for XML serialization
        public new const string XMLTAG = "KanbanReportDef";

        /// <summary>
        /// Simple turns the definition's own settings into a single entry. RowLane and ColumnLane
        /// take each entry's lane from LaneRow or LaneColumn; see ClassEntry.GetLane. The XML
        /// stores the member name, not the number.
        /// </summary>
        public enum ReportType : byte { Simple = 1, RowLane = 2, ColumnLane = 3 }

        /// <summary>
        /// Item permissions and behaviour for a Simple report. CreateSimpleClassEntry copies them
        /// into its one entry, while each ClassEntry of a lane report has its own copies.
        /// </summary>
        protected bool bCanCreateItem = false;
        protected bool bCanAddItem = false;
        protected bool bCanDeleteItem = false;
        protected bool bCanDetachItem = false;
        protected bool bCanMoveItem = false;
        protected bool bEnableObjectCreation = false;
        protected bool bRowBackRelation = false;
        protected bool bColumnBackRelation = false;
        protected bool bRowHeaderSorting = false;
        protected bool bColHeaderSorting = false;
        /// <summary>
        /// Item class of a Simple report. It may include a stereotype, which ClassEntry.SetClass
        /// and GetEntry split off with AlfaClass.ParseClassName.
        /// </summary>
        protected string itemClass = "";
        protected string columnProperty = "";
        protected string rowProperty = "";
        protected HeaderSourceType rowHeaderSource = HeaderSourceType.Query;
        protected HeaderSourceType colHeaderSource = HeaderSourceType.Query;
        /// <summary>
        /// Color.Empty means no colour is set. WriteAttributes then omits the attribute, so a
        /// reload leaves the colour at Empty as well.
        /// </summary>
        protected Color itemBackColor = Color.Empty;
        protected Color itemBorderColor = Color.Empty;

        public ReportType Type { get; set; } = ReportType.Simple;
        /// <summary>
        /// Minimum number of lanes. KanbanReportImpl uses more lanes when the matrix already has
        /// more cells beyond its headers.
        /// </summary>
        public int LaneCount { get; set; } = 1;
        /// <summary>
        /// Entries in their read order. The index of an entry in this list becomes part of its Id
        /// in InitStructures.
        /// </summary>
        private List<ClassEntry> entries = new List<ClassEntry>();
        /// <summary>
        /// Filled only by InitStructures. Until that call, GetEntry returns null for every class.
        /// </summary>
        private Dictionary<string, ClassEntry> entryDict = new Dictionary<string, ClassEntry>(); // key: class name

        /// <summary>
        /// Both ref indexes start at -1. ReadXml and Reset force them back to -1, so no stored
        /// value for them stays in effect.
        /// </summary>
        public KanbanReportDef(AlfaModelSource aMs) : base(aMs)
        {
            renderType = "AffinityMatrix";
            columnRefIndex = -1;
            rowRefIndex = -1;
        }
        protected override string GetXMLTAG()
        {
            return XMLTAG;
        }
        public string ItemClass
        {
            get { return itemClass; }
            set { itemClass = value; }
        }

        public string ColumnProperty
        {
            get { return columnProperty; }
            set { columnProperty = value; }
        }

        public string RowProperty
        {
            get { return rowProperty; }
            set { rowProperty = value; }
        }

        public bool CanCreateItem
        {
            get { return bCanCreateItem; }
            set { bCanCreateItem = value; }
        }
        public bool CanAddItem
        {
            get { return bCanAddItem; }
            set { bCanAddItem = value; }
        }
        public bool CanDeleteItem
        {
            get { return bCanDeleteItem; }
            set { bCanDeleteItem = value; }
        }
        public bool CanDetachItem
        {
            get { return bCanDetachItem; }
            set { bCanDetachItem = value; }
        }
        public bool CanMoveItem
        {
            get { return bCanMoveItem; }
            set { bCanMoveItem = value; }
        }

        public HeaderSourceType RowHeaderSource
        {
            get { return rowHeaderSource; }
            set { rowHeaderSource = value; }
        }

        public HeaderSourceType ColHeaderSource
        {
            get { return colHeaderSource; }
            set { colHeaderSource = value; }
        }

        public Color ItemBackColor
        {
            get { return itemBackColor; }
            set { itemBackColor = value; }
        }

        public Color ItemBorderColor
        {
            get { return itemBorderColor; }
            set { itemBorderColor = value; }
        }

        public bool RowHeaderSorting
        {
            get { return bRowHeaderSorting; }
            set { bRowHeaderSorting = value; }
        }
        public bool ColHeaderSorting
        {
            get { return bColHeaderSorting; }
            set { bColHeaderSorting = value; }
        }
        public bool EnableObjectCreation
        {
            get { return bEnableObjectCreation; }
            set { bEnableObjectCreation = value; }
        }
        public bool RowBackRelation
        {
            get { return bRowBackRelation; }
            set { bRowBackRelation = value; }
        }

        public bool ColumnBackRelation
        {
            get { return bColumnBackRelation; }
            set { bColumnBackRelation = value; }
        }


        /// <summary>
        /// Returns the live list, so callers that add or remove entries change what InitStructures
        /// and WriteXmlElements see.
        /// </summary>
        public List<ClassEntry> Entries
        {
            get { return entries; }
        }

        /// <summary>
        /// Clears the entries and the lookup together, so a later ReadXml starts from an empty list
        /// rather than adding to an old one.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            columnRefIndex = -1;
            rowRefIndex = -1;
            itemClass = "";
            columnProperty = "";
            rowProperty = "";
            bCanCreateItem = false;
            bCanDeleteItem = false;
            bCanMoveItem = false;
            bCanAddItem = false;
            bCanDetachItem = false;
            rowHeaderSource = HeaderSourceType.Query;
            colHeaderSource = HeaderSourceType.Query;
            bRowHeaderSorting = false;
            bColHeaderSorting = false;
            bEnableObjectCreation = false;
            bRowBackRelation = false;
            bColumnBackRelation = false;
            itemBackColor = Color.Empty;
            itemBorderColor = Color.Empty;
            this.Type = ReportType.Simple;
            this.LaneCount = 1;
            entries.Clear();
            entryDict.Clear();
        }

        /// <summary>
        /// Resolves the entries against aCntx. For a Simple report the entry list is first rebuilt
        /// from the definition's own settings. The lookup is then rebuilt from scratch. Only the
        /// first entry of each class name is indexed and set up. For example, with entries A, B, A
        /// the Ids are KR__0 and KR__1, and the second A keeps its empty Id, no resolved class and
        /// its lane values as read.
        /// </summary>
        public  void InitStructures(IAlfaContext aCntx)
        {
            if (this.Type == ReportType.Simple)
            {
                CreateSimpleClassEntry();
            }
            entryDict.Clear();
            for (int i = 0; i < entries.Count; i++)
            {
                ClassEntry entry = entries[i];
                if (!entryDict.ContainsKey(entry.ClassName))
                {
                    entryDict[entry.ClassName] = entry;
                    // The Id uses the list index with invariant culture, so it reads the same in
                    // every locale. CellId builds on it, giving Cell_KR__0 for the first entry.
                    entry.Id = "KR__" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    entry.SetClass(aCntx);
                    // Each case fixes only the lane fields the type does not take from the data.
                    // ColumnLane keeps the loaded LaneColumn, and RowLane keeps the loaded
                    // LaneRow, which are what GetLane returns. Spans of -1 are the value that
                    // RowColumnToXml writes as an empty attribute.
                    switch (this.Type)
                    {
                        case ReportType.ColumnLane:
                            entry.LaneRow = 1;
                            entry.LaneRowSpan = -1;
                            entry.LaneColumnSpan = 1;
                            break;
                        case ReportType.RowLane:
                            entry.LaneRowSpan = 1;
                            entry.LaneColumn = 1;
                            entry.LaneColumnSpan = -1;
                            break;
                        case ReportType.Simple:
                            entry.LaneRow = 1;
                            entry.LaneRowSpan = -1;
                            entry.LaneColumn = 1;
                            entry.LaneColumnSpan = -1;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the single entry of a Simple report from the definition's own fields and replaces
        /// every entry in the list with it. Any ClassEntry elements that were read in are
        /// discarded.
        /// </summary>
        public virtual void CreateSimpleClassEntry()
        {
            ClassEntry entry = new ClassEntry();
            entry.ClassName = this.itemClass;
            entry.RowProperty = this.rowProperty;
            entry.ColumnProperty = this.columnProperty;
            entry.CanCreateItem = this.bCanCreateItem;
            entry.CanAddItem = this.bCanAddItem;
            entry.CanDeleteItem = this.bCanDeleteItem;
            entry.CanDetachItem = this.bCanDetachItem;
            entry.CanMoveItem = this.bCanMoveItem;
            entry.EnableObjectCreation = this.bEnableObjectCreation;
            entry.RowBackRelation = this.bRowBackRelation;
            entry.ColumnBackRelation = this.bColumnBackRelation;

            // CanEditItem exists only on the workbench subclass. For other definitions the entry
            // keeps its default of false.
            if (this is KanbanReportDataWorkbenchDef dwbDef) entry.CanEditItem = dwbDef.CanEditItem;

            entry.LaneRow = 1;
            entry.LaneRowSpan = -1;
            entry.LaneColumn = 1;
            entry.LaneColumnSpan = -1;

            // The list is cleared first, so repeated calls to InitStructures do not pile up copies
            // of the simple entry.
            this.entries.Clear();
            this.entries.Add(entry);
        }

        //---------------------------------------------- XML Serialization -----------------------------------------

        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            // Runs after the base read, so any ref index it set is replaced by -1, the same value
            // the constructor and Reset use.
            columnRefIndex = -1;
            rowRefIndex = -1;
        }

        public override void ReadAttributes(XmlReader reader)
        {
            // Reads this class's attributes after the base has read its own. Unknown names fall
            // through the switch unchanged. Each value that fails to parse is swallowed and leaves
            // the field at its current value, which after Reset is the default.
            base.ReadAttributes(reader);
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                string attName = reader.Name;
                switch (attName)
                {
                    case "ColumnProperty":
                        columnProperty = reader.Value;
                        break;
                    case "RowProperty":
                        rowProperty = reader.Value;
                        break;
                    case "ItemClass":
                        itemClass = reader.Value;
                        break;
                    case "CanCreateItem":
                        // XmlConvert.ToBoolean accepts only XML boolean text such as true, false,
                        // 1 or 0. Other text throws, and the catch keeps the previous value.
                        try
                        {
                            this.bCanCreateItem = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "CanAddItem":
                        try
                        {
                            this.bCanAddItem = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "CanDeleteItem":
                        try
                        {
                            this.bCanDeleteItem = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "CanDetachItem":
                        try
                        {
                            this.bCanDetachItem = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "CanMoveItem":
                        try
                        {
                            this.bCanMoveItem = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "RowHeaderSource":
                        // Enum.TryParse avoids an exception. A value it cannot parse leaves the
                        // header source unchanged.
                        if (Enum.TryParse<HeaderSourceType>(reader.Value, out HeaderSourceType rowHeaderSource))
                        {
                            this.rowHeaderSource = rowHeaderSource;
                        }
                        break;
                    case "ColHeaderSource":
                        if (Enum.TryParse<HeaderSourceType>(reader.Value, out HeaderSourceType colHeaderSource))
                        {
                            this.colHeaderSource = colHeaderSource;
                        }
                        break;
                    case "ItemBackColor":
                        try
                        {
                            // ColorTranslator.FromHtml parses HTML colour text such as #RRGGBB or
                            // a colour name. Text it rejects keeps the current colour.
                            this.itemBackColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "ItemBorderColor":
                        try
                        {
                            this.itemBorderColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "RowHeaderSorting":
                        try
                        {
                            this.bRowHeaderSorting = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "ColHeaderSorting":
                        try
                        {
                            this.bColHeaderSorting = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "EnableObjectCreation":
                        try
                        {
                            this.bEnableObjectCreation = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "RowBackRelation":
                        try
                        {
                            this.bRowBackRelation = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "ColumnBackRelation":
                        try
                        {
                            this.bColumnBackRelation = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    // Matched against the member names that WriteAttributes writes with
                    // Type.ToString().
                    case "Type":
                        if (Enum.TryParse<ReportType>(reader.Value, out ReportType rType))
                        {
                            this.Type = rType;
                        }
                        break;
                    case "LaneCount":
                        try
                        {
                            // A LaneCount that is not an integer keeps the current count, which is
                            // 1 after Reset.
                            this.LaneCount = XmlConvert.ToInt32(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    // Applied only when this instance is the workbench subclass. On other
                    // definitions the attribute is ignored. The value is split on commas into an
                    // AlfaStrArray.
                    case nameof(KanbanReportDataWorkbenchDef.ImageColumns):
                        if (this is KanbanReportDataWorkbenchDef workBenchDef)
                        {
                            try
                            {
                                workBenchDef.ImageColumns = new AlfaStrArray(reader.Value, ",");
                            }
                            catch
                            {
                            }
                        }
                        break;
                    case nameof(KanbanReportDataWorkbenchDef.CanEditItem):
                        if (this is KanbanReportDataWorkbenchDef workBenchDef1)
                        {
                            try
                            {
                                workBenchDef1.CanEditItem = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch
                            {
                            }
                        }
                        break;

                }
            }
        }

        public override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            // Enum values and colour text are written as names or HTML text. Booleans and integers
            // go through XmlConvert, which gives the culture-independent text that ReadAttributes
            // parses back.
            writer.WriteAttributeString("Type", Type.ToString());
            writer.WriteAttributeString("LaneCount", XmlConvert.ToString(LaneCount));
            writer.WriteAttributeString("ItemClass", itemClass);
            writer.WriteAttributeString("ColumnProperty", columnProperty);
            writer.WriteAttributeString("RowProperty", rowProperty);
            writer.WriteAttributeString("CanCreateItem", XmlConvert.ToString(bCanCreateItem));
            writer.WriteAttributeString("CanAddItem", XmlConvert.ToString(bCanAddItem));
            writer.WriteAttributeString("CanDeleteItem", XmlConvert.ToString(bCanDeleteItem));
            writer.WriteAttributeString("CanDetachItem", XmlConvert.ToString(bCanDetachItem));
            writer.WriteAttributeString("CanMoveItem", XmlConvert.ToString(bCanMoveItem));
            writer.WriteAttributeString("RowHeaderSource", rowHeaderSource.ToString());
            writer.WriteAttributeString("ColHeaderSource", colHeaderSource.ToString());
            writer.WriteAttributeString("RowHeaderSorting", XmlConvert.ToString(bRowHeaderSorting));
            writer.WriteAttributeString("ColHeaderSorting", XmlConvert.ToString(bColHeaderSorting));
            writer.WriteAttributeString("EnableObjectCreation", XmlConvert.ToString(bEnableObjectCreation));
            writer.WriteAttributeString("RowBackRelation", XmlConvert.ToString(bRowBackRelation));
            writer.WriteAttributeString("ColumnBackRelation", XmlConvert.ToString(bColumnBackRelation));

            // Colours are written only when set, which matches the Color.Empty default that Reset
            // and the field initialisers use.
            if (itemBackColor != Color.Empty) writer.WriteAttributeString("ItemBackColor", AlfaColorTranslator.ToHtml(itemBackColor));
            if (itemBorderColor != Color.Empty) writer.WriteAttributeString("ItemBorderColor", AlfaColorTranslator.ToHtml(itemBorderColor));

            if (this is KanbanReportDataWorkbenchDef dbDef)
            {
                // Written only for the workbench subclass, which is the same condition under which
                // ReadAttributes reads these two attributes.
                writer.WriteAttributeString("CanEditItem", XmlConvert.ToString(dbDef.CanEditItem));
                // The null-conditional makes a null ImageColumns compare as false, so an empty or
                // missing list writes no attribute.
                if (dbDef.ImageColumns?.Count > 0)
                    writer.WriteAttributeString("ImageColumns", dbDef.ImageColumns.ToCommaString());
            }
        }

        protected override void ReadXmlElement(XmlReader reader)
        {
            base.ReadXmlElement(reader);
            // Each ClassEntry child element is appended to the list. Only Reset or
            // CreateSimpleClassEntry clears the list, so reading into an unreset definition adds
            // to its old entries.
            if (reader.Name == "ClassEntry")
            {
                ClassEntry entry = new ClassEntry();
                entry.ReadXml(reader);
                entries.Add(entry);
            }
        }

        protected override void WriteXmlElements(AlfaXmlWriter writer)
        {
            base.WriteXmlElements(writer);
            // A Simple report writes no ClassEntry elements, because InitStructures rebuilds its
            // one entry from the definition's attributes.
            if (this.Type != ReportType.Simple)
            {
                if (entries.Count > 0)
                {
                    foreach (ClassEntry entry in entries)
                    {
                        entry.WriteXml(writer);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up an entry by class name, which may include a stereotype. If there is no exact
        /// match and ParseClassName reports a stereotype, it falls back to the entry for the base
        /// class name. So one entry for a base class also covers its stereotyped variants that have
        /// no entry of their own. Returns null when neither key is found or InitStructures has not
        /// run.
        /// </summary>
        public ClassEntry GetEntry(string aClassName)
        {
            if (entryDict.TryGetValue(aClassName, out ClassEntry entry))
            {
                return entry;
            }
            else
            {
                string stereotypeName = "";
                string className = AlfaClass.ParseClassName(aClassName, ref stereotypeName);
                if (stereotypeName != "" && entryDict.TryGetValue(className, out entry))
                {
                    return entry;
                }
            }
            return null;

        }

        /// <summary>
        /// Settings for one item class on the board. These are its permissions, the properties that
        /// place its items along rows and columns, and its lane position and span. Id, Class,
        /// BaseClassName and Stereotype are not serialized; InitStructures and SetClass fill them
        /// in.
        /// </summary>
        public class ClassEntry : IAlfaXmlSerializable
        {
            public const string XMLTAG = "ClassEntry";

            public string XmlElementTag
            {
                get { return XMLTAG; }
            }

            public bool CanCreateItem { get; set; } = false;
            public bool CanAddItem { get; set; } = false;
            public bool CanEditItem { get; set; } = false;
            public bool CanDeleteItem { get; set; } = false;
            public bool CanDetachItem { get; set; } = false;
            public bool CanMoveItem { get; set; } = false;
            public bool EnableObjectCreation { get; set; } = false;
            public bool RowBackRelation { get; set; } = false;
            public bool ColumnBackRelation { get; set; } = false;

            public string ClassName { get; set; } = "";
            public AlfaClass Class { get; set; } = null;
            public string ColumnProperty { get; set; } = "";
            public string RowProperty { get; set; } = "";
            /// <summary>
            /// Lane positions and spans start at 1. The value -1 is written and read as an empty
            /// XML attribute.
            /// </summary>
            public int LaneColumn { get; set; } = 1;
            public int LaneRow { get; set; } = 1;
            public int LaneColumnSpan { get; set; } = 1;
            public int LaneRowSpan { get; set; } = 1;
            /// <summary>
            /// Set by InitStructures as KR__ followed by the entry's list index. Empty until then.
            /// </summary>
            public string Id { get; set; } = "";
            public string BaseClassName { get; set; } = "";
            public string Stereotype { get; set; } = "";


            public ClassEntry()
            {
            }


            public string ClassNameDesign
            {
                // Shows a translated Unknown when the class name is null or empty; otherwise it
                // shows the name as stored, stereotype included.
                get { return this.ClassName.IsEmptyOrNull() ? SolTr.Translate("Unknown") : this.ClassName; }
            }

            public string CellId { get { return "Cell_" + this.Id; } }


            public void SetClass(IAlfaContext aCntx)
            {
                // Splits ClassName into its base class name and stereotype, then resolves the
                // class by the base name only. Class stays whatever FindClassByName returns for a
                // name the context does not know.
                string stereotypeName = "";
                this.BaseClassName = AlfaClass.ParseClassName(this.ClassName, ref stereotypeName);
                this.Class = aCntx.FindClassByName(this.BaseClassName);
                this.Stereotype = stereotypeName;
            }

            /// <summary>
            /// ColumnLane reads the lane from LaneColumn. RowLane, Simple and any other type read
            /// it from LaneRow.
            /// </summary>
            public int GetLane(ReportType aType)
            {
                int lane = LaneRow;
                if (aType == ReportType.ColumnLane) lane = LaneColumn;
                return lane;
            }

            //------------------------------- XML serialization -------------------------------

            public void ReadXml(XmlReader reader)
            {
                // Reads attributes only, with no child elements. Attributes it does not know are
                // skipped, and a boolean that fails to parse keeps its current value.
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    string attName = reader.Name;
                    switch (attName)
                    {
                        case "ClassName":
                            this.ClassName = reader.Value;
                            break;
                        case "ColumnProperty":
                            this.ColumnProperty = reader.Value;
                            break;
                        case "RowProperty":
                            this.RowProperty = reader.Value;
                            break;
                        case "CanCreateItem":
                            try
                            {
                                this.CanCreateItem = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch
                            {
                            }
                            break;
                        case "CanAddItem":
                            try
                            {
                                this.CanAddItem = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch
                            {
                            }
                            break;
                        // Uses the same attribute name as the workbench definition's CanEditItem,
                        // so entry and definition agree on the XML name.
                        case nameof(KanbanReportDataWorkbenchDef.CanEditItem):
                            try
                            {
                                this.CanEditItem = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch
                            {
                            }
                            break;
                        case "CanDeleteItem":
                            try
                            {
                                this.CanDeleteItem = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch
                            {
                            }
                            break;
                        case "CanDetachItem":
                            try
                            {
                                this.CanDetachItem = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch
                            {
                            }
                            break;
                        case "CanMoveItem":
                            try
                            {
                                this.CanMoveItem = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch
                            {
                            }
                            break;
                        case "EnableObjectCreation":
                            try
                            {
                                this.EnableObjectCreation = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch
                            {
                            }
                            break;
                        case "RowBackRelation":
                            try
                            {
                                this.RowBackRelation = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch
                            {
                            }
                            break;
                        case "ColumnBackRelation":
                            try
                            {
                                this.ColumnBackRelation = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch
                            {
                            }
                            break;
                        case "LaneColumn":
                            // Lane attributes go through RowColumnFromXml, so an empty or
                            // non-numeric value becomes -1 rather than keeping the default of 1.
                            this.LaneColumn = RowColumnFromXml(reader.Value);
                            break;
                        case "LaneRow":
                            this.LaneRow = RowColumnFromXml(reader.Value);
                            break;
                        case "LaneColumnSpan":
                            this.LaneColumnSpan = RowColumnFromXml(reader.Value);
                            break;
                        case "LaneRowSpan":
                            this.LaneRowSpan = RowColumnFromXml(reader.Value);
                            break;
                    }
                }
            }

            public void WriteXml(AlfaXmlWriter writer)
            {
                // Writes one self-contained ClassEntry element. The definition's ReadXmlElement
                // recognises it by that tag and hands it to ReadXml.
                writer.WriteStartElement(XMLTAG);
                writer.WriteAttributeString("ClassName", this.ClassName);
                writer.WriteAttributeString("ColumnProperty", this.ColumnProperty);
                writer.WriteAttributeString("RowProperty", this.RowProperty);
                writer.WriteAttributeString("CanCreateItem", XmlConvert.ToString(this.CanCreateItem));
                writer.WriteAttributeString("CanAddItem", XmlConvert.ToString(this.CanAddItem));
                writer.WriteAttributeString(nameof(KanbanReportDataWorkbenchDef.CanEditItem), XmlConvert.ToString(this.CanEditItem));
                writer.WriteAttributeString("CanDeleteItem", XmlConvert.ToString(this.CanDeleteItem));
                writer.WriteAttributeString("CanDetachItem", XmlConvert.ToString(this.CanDetachItem));
                writer.WriteAttributeString("CanMoveItem", XmlConvert.ToString(this.CanMoveItem));
                writer.WriteAttributeString("EnableObjectCreation", XmlConvert.ToString(this.EnableObjectCreation));
                writer.WriteAttributeString("RowBackRelation", XmlConvert.ToString(this.RowBackRelation));
                writer.WriteAttributeString("ColumnBackRelation", XmlConvert.ToString(this.ColumnBackRelation));
                writer.WriteAttributeString("LaneColumn", RowColumnToXml(this.LaneColumn));
                writer.WriteAttributeString("LaneRow", RowColumnToXml(this.LaneRow));
                writer.WriteAttributeString("LaneColumnSpan", RowColumnToXml(this.LaneColumnSpan));
                writer.WriteAttributeString("LaneRowSpan", RowColumnToXml(this.LaneRowSpan));
                writer.WriteEndElement();
            }


            /// <summary>
            /// Returns -1 for null, empty or unparsable text, otherwise the integer parsed with
            /// XmlConvert. For example, 3 gives 3, and both an empty string and abc give -1.
            /// </summary>
            private int RowColumnFromXml(string anXmlValue)
            {
                int value = -1;
                if (!string.IsNullOrEmpty(anXmlValue))
                {
                    try
                    {
                        value = XmlConvert.ToInt32(anXmlValue);
                    }
                    catch
                    {
                    }
                }
                return value;
            }

            /// <summary>
            /// The reverse of RowColumnFromXml: -1 becomes an empty string, and any other value
            /// becomes its XmlConvert text. So a -1 span survives a write and read round trip.
            /// </summary>
            private string RowColumnToXml(int aValue)
            {
                string xmlValue = "";
                if (aValue != -1)
                {
                    xmlValue = XmlConvert.ToString(aValue);
                }
                return xmlValue;
            }

            /// <summary>
            /// Like RowColumnFromXml, empty text gives -1. But int.Parse has no catch here, so
            /// non-numeric text throws to the caller of the design setter.
            /// </summary>
            private int RowColumnFromString(string aStrValue)
            {
                int value = -1;
                if (!string.IsNullOrEmpty(aStrValue))
                {
                    value = int.Parse(aStrValue);
                }
                return value;
            }

            /// <summary>
            /// Uses the current culture's ToString, unlike the invariant XmlConvert text that is
            /// written to XML.
            /// </summary>
            private string RowColumnToString(int aValue)
            {
                string strValue = "";
                if (aValue != -1)
                {
                    strValue = aValue.ToString();
                }
                return strValue;
            }
            /// <summary>
            /// Reads LaneRow, but setting it assigns the same lane to both LaneColumn and LaneRow.
            /// The value stays right whichever lane type GetLane later uses.
            /// </summary>
            public string LaneDesign
            {
                get { return RowColumnToString(LaneRow); }
                set { LaneColumn = RowColumnFromString(value); LaneRow = LaneColumn; }
            }
            public string LaneColumnDesign
            {
                get { return RowColumnToString(LaneColumn); }
                set { LaneColumn = RowColumnFromString(value); }
            }
            public string LaneRowDesign
            {
                get { return RowColumnToString(LaneRow); }
                set { LaneRow = RowColumnFromString(value); }
            }
            public string LaneColumnSpanDesign
            {
                get { return RowColumnToString(LaneColumnSpan); }
                set { LaneColumnSpan = RowColumnFromString(value); }
            }

            public string LaneRowSpanDesign
            {
                get { return RowColumnToString(LaneRowSpan); }
                set { LaneRowSpan = RowColumnFromString(value); }
            }
        }


        /// <summary>
        /// Query is the default for both header sources, both in the field initialisers and in
        /// Reset.
        /// </summary>
        public enum HeaderSourceType : byte { Query = 1, Property = 2 }
    }
}
