/*
 * Defines a milestone setting and a color-rule pass for Gantt reports, plus property-grid
 * templates and descriptors for report, item and connection settings. GanttReportMilestone holds
 * fixed appearance values alongside column-name fields, and round-trips them through XML. ReadXml
 * takes attributes first and then child elements until its own end tag, while WriteXml writes
 * non-empty attributes and then the label definition. GanttReportColorRuleManager walks a
 * diagram's rows depth-first, then its items and nested rows, then its connections, and applies
 * any rule colors found by each element's reference. The descriptors answer pick-list requests for
 * a few member names and pass all others to their base classes.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Drawing;
using System.Xml;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ITPlanSolution
{
    // ----------------------------------------------------------------------
    public class GanttReportMilestone : IAlfaXmlSerializable, INameable, IReportQuery
    {
        /// <summary>
        /// The element name that WriteXml opens and closes. ReadXml stops at the first end tag with
        /// this name.
        /// </summary>
        public const string XMLTAG = "Milestone";
        /// <summary>
        /// ToDesignString shows this name first and falls back to the query text only when it is
        /// "".
        /// </summary>
        protected string name = "";
        //--------------------------------------------------------------
        protected Color backColor = Color.White;
        //--------------------------------------------------------------
        protected Color foreColor = Color.Empty;
        //--------------------------------------------------------------
        protected Color borderColor = Color.Empty;
        //--------------------------------------------------------------
        protected string label = "";
        //--------------------------------------------------------------
        protected string hint = "";

        /// <summary>
        /// Query text shared by the Query, NativeSqlEditor and AQLEditor properties. Each *Col
        /// field below stores a column name as its own XML attribute, next to the fixed value of
        /// the same kind (for example BackColorCol beside BackColor).
        /// </summary>
        private string query = "";
        //--------------------------------------------------------------
        private string paramName = "";
        //---------------------------------------------------------------
        private string rowObjectCol = "";
        //---------------------------------------------------------------
        private string dateCol = "";
        //---------------------------------------------------------------------
        private string labelCol = "";
        //---------------------------------------------------------------
        private string legendCol = "";
        //---------------------------------------------------------------
        private string hintCol = "";
        //---------------------------------------------------------------
        private string shapeCol = "";
        //---------------------------------------------------------------
        private string vAlignmentCol = "";
        //---------------------------------------------------------------
        private string groupCol = "";
        //---------------------------------------------------------------
        private string backColorCol = "";
        //---------------------------------------------------------------
        private string foreColorCol = "";
        //---------------------------------------------------------------
        private string borderColorCol = "";

        /// <summary>
        /// Both icon settings are written only when HasContent is true, so a default string.Empty
        /// stays out of the XML.
        /// </summary>
        public string IconName { get; set; } = string.Empty;

        public string IconNameCol { get; set; } = string.Empty;

        //-----------------------------------------------------------------------
        public string LabelCatalog { get; set; } = string.Empty;

        /// <summary>
        /// Starts as a fresh instance, so WriteXml can call LabelDef.WriteXml without creating one
        /// first. ReadXml replaces it when a GanttReportLabelDef child is read.
        /// </summary>
        public GanttReportLabelDef LabelDef { get; set; } = new GanttReportLabelDef();       
        //-------------------------------------------------------------------
        private AlfaMilestoneShape shape;
        //--------------------------------------------------------------
        private AlfaMilestoneVAlignment vAlignment;
        //-------------------------------------------------------------------
      
        private AlfaMilestoneGroup group;
        //--------------------------------------------------------------
        public string XmlElementTag { get { return XMLTAG; } }

        //-------------------------------------------------------------------
        public AlfaMilestoneGroup Group
        {
            get
            {
                return this.group;
            }

            set
            {
                this.group = value;
            }
        }
        //-------------------------------------------------------------------
        public AlfaMilestoneShape Shape
        {
            get
            {
                return this.shape;
            }

            set
            {
                this.shape = value;
            }
        }
        //-------------------------------------------------------------------
        public AlfaMilestoneVAlignment VAlignment
        {
            get
            {
                return this.vAlignment;
            }

            set
            {
                this.vAlignment = value;
            }
        }

        //-------------------------------------------------------------------
        public string VAlignmentCol
        {
            // Like the other *Col properties, this only stores a name. Nothing in this class looks
            // the column up.
            get { return this.vAlignmentCol; }
            set { this.vAlignmentCol = value; }
        }
        //-------------------------------------------------------------------
        public string BackColorCol
        {
            get { return this.backColorCol; }
            set { this.backColorCol = value; }
        }
        //-------------------------------------------------------------------
        public string ForeColorCol
        {
            get { return this.foreColorCol; }
            set { this.foreColorCol = value; }
        }
        //-------------------------------------------------------------------
        public string BorderColorCol
        {
            get { return this.borderColorCol; }
            set { this.borderColorCol = value; }
        }
        //-------------------------------------------------------------------
        public string ShapeCol
        {
            get { return this.shapeCol; }
            set { this.shapeCol = value; }
        }
        //-------------------------------------------------------------------
        public string GroupCol
        {
            get { return this.groupCol; }
            set { this.groupCol = value; }
        }

        //-------------------------------------------------------------
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }
        //-------------------------------------------------------------
        public string ParamName
        {
            get
            {
                return this.paramName;
            }

            set
            {
                this.paramName = value;
            }
        }
        //-------------------------------------------------------------
        public Color ForeColor
        {
            get
            {
                return this.foreColor;
            }

            set
            {
                this.foreColor = value;
            }
        }
        //-------------------------------------------------------------
        public Color BorderColor
        {
            get
            {
                return this.borderColor;
            }

            set
            {
                this.borderColor = value;
            }
        }
        //-------------------------------------------------------------
        public Color BackColor
        {
            get
            {
                return this.backColor;
            }

            set
            {
                this.backColor = value;
            }
        }
        //-------------------------------------------------------------
        public string Label
        {
            get
            {
                return this.label;
            }

            set
            {
                this.label = value;
            }
        }
        //-------------------------------------------------------------
        public string Hint
        {
            get
            {
                return this.hint;
            }

            set
            {
                this.hint = value;
            }
        }

        //-------------------------------------------------------------
        public string Query
        {
            get
            {
                return this.query;
            }

            set
            {
                this.query = value;
            }
        }

        public string RowObjectCol
        {
            get
            {
                return this.rowObjectCol;
            }

            set
            {
                this.rowObjectCol = value;
            }
        }

        public string DateCol
        {
            get
            {
                return this.dateCol;
            }

            set
            {
                this.dateCol = value;
            }
        }


        public string LabelCol
        {
            get
            {
                return labelCol;
            }

            set
            {
                labelCol = value;
            }
        }


        public string LegendCol
        {
            get
            {
                return legendCol;
            }

            set
            {
                legendCol = value;
            }
        }


        public string HintCol
        {
            get
            {
                return hintCol;
            }

            set
            {
                hintCol = value;
            }
        }
        //-----------------------------------------
        public void Set(GanttReportMilestone aDef)
        {
            // Copies every stored setting from aDef into this instance: names, query, colors,
            // enums, all *Col fields, icon names and LabelDef. Nothing is merged, so empty values
            // in aDef overwrite filled ones here.
            this.name = aDef.name;
            this.paramName = aDef.paramName;
            this.query = aDef.query;
            this.backColor = aDef.backColor;
            this.foreColor = aDef.foreColor;
            this.borderColor = aDef.borderColor;
            this.label = aDef.label;
            this.hint = aDef.hint;
            this.Group = aDef.Group;
            this.Shape = aDef.Shape;
            this.VAlignment = aDef.VAlignment;
            this.rowObjectCol = aDef.rowObjectCol;
            this.dateCol = aDef.dateCol;
            this.labelCol = aDef.labelCol;
            this.legendCol = aDef.legendCol;
            this.hintCol = aDef.hintCol;
            this.borderColorCol = aDef.borderColorCol;
            this.foreColorCol = aDef.foreColorCol;
            this.backColorCol = aDef.backColorCol;
            this.groupCol = aDef.groupCol;
            this.shapeCol = aDef.shapeCol;
            this.vAlignmentCol = aDef.vAlignmentCol;
            IconName = aDef.IconName;
            IconNameCol = aDef.IconNameCol;
            LabelDef = aDef.LabelDef;


        }
        //--------------------------------------------------------------

        public void ReadXml(XmlReader reader)
        {
            // Attributes are visited by index. Each recognized name overwrites its field and
            // unknown names are ignored, so fields whose attribute is absent keep their current
            // values.
            int count = reader.AttributeCount;

            for (int i = 0; i < count; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "Name":
                        this.name = reader.Value;
                        break;
                    case "ParamName":
                        this.paramName = reader.Value;
                        break;
                    case "Label":
                        this.label = reader.Value;
                        break;
                    case "Hint":
                        this.hint = reader.Value;
                        break;
                    case "Group":
                        // Enum.TryParse sets the out field to the enum's default value when
                        // parsing fails, so an unreadable Group resets group rather than keeping
                        // the old value. Numeric strings and exact member names both parse.
                        Enum.TryParse(reader.Value, out group);
                        break;
                    case "Shape":
                        Enum.TryParse(reader.Value, out shape);
                        break;
                    case "VAlignment":
                        Enum.TryParse(reader.Value, out vAlignment);
                        break;
                    case "BackColor":
                        // If FromHtml throws, the catch swallows it before the assignment, so a
                        // bad BackColor text keeps the previous color (White on a new instance).
                        try
                        {
                            this.backColor = AlfaColorTranslator.FromHtml(reader.Value);
                        }
                        catch
                        {
                           
                        }
                        break;
                    case "ForeColor":
                        try
                        {
                            this.foreColor = AlfaColorTranslator.FromHtml(reader.Value);
                        }
                        catch
                        {
                           
                        }
                        break;                  
                    case "BorderColor":
                        try
                        {
                            this.borderColor = AlfaColorTranslator.FromHtml(reader.Value);
                        }
                        catch
                        {

                        }
                        break;
                    case "Query":
                        this.query = reader.Value;
                        break;
                    case "RowObjectCol":
                        this.rowObjectCol = reader.Value;
                        break;
                    case "DateCol":
                        this.dateCol = reader.Value;
                        break;
                    case "LabelCol":
                        this.labelCol = reader.Value;
                        break;
                    case "LegendCol":
                        this.legendCol = reader.Value;
                        break;
                    case "HintCol":
                        this.hintCol = reader.Value;
                        break;
                    case "GroupCol":
                        this.groupCol = reader.Value;
                        break;
                    case "ShapeCol":
                        this.shapeCol = reader.Value;
                        break;
                    case "VAlignmentCol":
                        this.vAlignmentCol = reader.Value;
                        break;
                    case "ForeColorCol":
                        this.foreColorCol = reader.Value;
                        break;
                    case "BackColorCol":
                        this.backColorCol = reader.Value;
                        break;
                    case "BorderColorCol":
                        this.borderColorCol = reader.Value;
                        break;
                    case "IconName":
                        IconName = reader.Value;
                        break;
                    case "IconNameCol":
                        IconNameCol = reader.Value;
                        break;

                }
            }


            // After the attribute loop the reader sits on an attribute, and MoveToElement returns
            // it to the element so IsEmptyElement is checked there. A self-closing element has no
            // children and no end tag, so returning here keeps the loop from reading into the
            // following siblings.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            // Reads child nodes until the first end tag named Milestone. Elements other than
            // GanttReportLabelDef are passed over node by node.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "GanttReportLabelDef")
                        {
                            GanttReportLabelDef labelDef = new GanttReportLabelDef();
                            // The label definition reads from the reader positioned on its own
                            // start element, and the result replaces LabelDef only after reading
                            // finishes.
                            labelDef.ReadXml(reader);
                            LabelDef = labelDef;
                        }                      
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == XMLTAG)
                        {
                            // Leaves the reader on the Milestone end tag.
                            return;
                        }
                        break;
                }
            }
        }

        //-------------------------------------------------------------
        public void WriteXml(AlfaXmlWriter writer)
        {
            // Every attribute is written before LabelDef writes its content at the end of the
            // element.
            writer.WriteStartElement(XMLTAG);

            if (!string.IsNullOrEmpty(this.name))
            {
                writer.WriteAttributeString("Name", this.name);
            }

            if (!string.IsNullOrEmpty(this.paramName))
            {
                writer.WriteAttributeString("ParamName", this.paramName);
            }
            
            if (!string.IsNullOrEmpty(this.hint))
            {
                writer.WriteAttributeString("Hint", this.hint);
            }

            // These three enums are always written, even at their default values, as names that
            // ReadXml's Enum.TryParse reads back.
            writer.WriteAttributeString("Group", Group.ToString());
            writer.WriteAttributeString("VAlignment", VAlignment.ToString());
            writer.WriteAttributeString("Shape", Shape.ToString());

            if (!string.IsNullOrEmpty(this.label))
            {
                writer.WriteAttributeString("Label", this.label);
            }

            // Because backColor starts as White, a new milestone writes BackColor by default. Only
            // a color set to Color.Empty is left out, and on read the field then keeps its White
            // default rather than Empty.
            if (this.backColor != Color.Empty)
            {
                writer.WriteAttributeString("BackColor", AlfaColorTranslator.ToHtml(
                    this.backColor));
            }

            if (this.foreColor != Color.Empty)
            {
                writer.WriteAttributeString("ForeColor", AlfaColorTranslator.ToHtml(
                    this.foreColor));
            }
            if (this.borderColor != Color.Empty)
            {
                writer.WriteAttributeString("BorderColor", AlfaColorTranslator.ToHtml(
                    this.borderColor));
            }
            // Empty strings are omitted here and below. ReadXml then leaves those fields at "", so
            // a write followed by a read gives back the same values.
            if (!string.IsNullOrEmpty(this.query))
            {
                writer.WriteAttributeString("Query", this.query);
            }
            if (!string.IsNullOrEmpty(this.rowObjectCol))
            {
                writer.WriteAttributeString("RowObjectCol", this.rowObjectCol);
            }
          
            if (!string.IsNullOrEmpty(this.dateCol))
            {
                writer.WriteAttributeString("DateCol", this.dateCol);
            }
         
            if (!string.IsNullOrEmpty(this.labelCol))
            {
                writer.WriteAttributeString("LabelCol", this.labelCol);
            }
       
            if (!string.IsNullOrEmpty(this.legendCol))
            {
                writer.WriteAttributeString("LegendCol", this.legendCol);
            }
      
            if (!string.IsNullOrEmpty(this.hintCol))
            {
                writer.WriteAttributeString("HintCol", this.hintCol);
            }
      
            if (!string.IsNullOrEmpty(this.groupCol))
            {
                writer.WriteAttributeString("GroupCol", this.groupCol);
            }

            if (!string.IsNullOrEmpty(this.shapeCol))
            {
                writer.WriteAttributeString("ShapeCol", this.shapeCol);
            }
        
            if (!string.IsNullOrEmpty(this.vAlignmentCol))
            {
                writer.WriteAttributeString("VAlignmentCol", this.vAlignmentCol);
            }
          
            if (!string.IsNullOrEmpty(this.borderColorCol))
            {
                writer.WriteAttributeString("BorderColorCol", this.borderColorCol);
            }
            if (!string.IsNullOrEmpty(this.backColorCol))
            {
                writer.WriteAttributeString("BackColorCol", this.backColorCol);
            }
            if (!string.IsNullOrEmpty(this.foreColorCol))
            {
                writer.WriteAttributeString("ForeColorCol", this.foreColorCol);
            }
            if (IconName.HasContent())
            {
                writer.WriteAttributeString("IconName", this.IconName);
            }
            if (IconNameCol.HasContent())
            {
                writer.WriteAttributeString("IconNameCol", this.IconNameCol);
            }


            // Child content follows the attributes. ReadXml picks it up from an element named
            // GanttReportLabelDef.
            LabelDef.WriteXml(writer);

            writer.WriteEndElement();
        }

        //-------------------------------------------------------------

        public string NativeSqlEditor
        {
            // Both editor properties read and write the same Query. Setting trims leading and
            // trailing whitespace, and a null value throws from Trim.
            get
            {
                return this.Query;
            }

            set
            {
                this.Query = value.Trim();
            }
        }
        //-------------------------------------------------------------
        public string AQLEditor
        {
            get
            {
                return this.Query;
            }

            set
            {
                this.Query = value.Trim();
            }
        }
        //-------------------------------------------------------------

        public string ToDesignString()
        {
            // Builds a short design label in this order: Name if not empty, otherwise the query
            // text flattened to one line, otherwise the Milestone tag. The result is capped at 35
            // characters.
            string val = this.Name;

            if (val == "" && Query != "")
            {
                val = Query;

                // Carriage returns, line feeds and tabs each become one space, so a multi-line
                // query shows on a single line.
                val = val.Replace('\r', ' ');
                val = val.Replace('\n', ' ');
                val = val.Replace('\t', ' ');

                if (AlfaSqlParser.IsAQL(val))
                {
                    // Case-insensitive search for the first "FIND ". Adding 5 skips exactly those
                    // five characters, so "find Project where x" becomes "Project where x".
                    // Without a match the text stays whole.
                    int findInd = val.IndexOf("FIND ", StringComparison.InvariantCultureIgnoreCase);

                    if (findInd != -1)
                        val = val.Substring(findInd + 5);
                }
            }
            if (val == "")
                val = GanttReportMilestone.XMLTAG;

            // Anything over 35 characters becomes its first 32 plus "...". A 40-character label
            // yields 35 characters, and one of exactly 35 is left as is.
            if (val.Length > 35)
                val = val.Substring(0, 32) + "...";

            return val;
        }
        //-------------------------------------------------
    }
    //---------------------------------------------------------------
    class GanttReportColorRuleManager : ReportColorRuleManager
    {
        /// <summary>
        /// The diagram that receives rule colors. ApplyRules does nothing while this is null.
        /// </summary>
        private AlfaGanttDiagram diagram = null;
        //-------------------------------------------------------
        public GanttReportColorRuleManager(IAlfaContext aCntx, IReportContext aReportContext,
            AlfaGanttDiagram aDiagram) :
            base(aCntx, aReportContext)
        {
            this.diagram = aDiagram;
        }
        //-------------------------------------------------------
        public override void ApplyRules(System.Collections.ArrayList items)
        {
            // The items list passed in is not used. Colors come from the inherited objRefRuleHash,
            // keyed by each element's RefImage.Reference.
            if (this.diagram == null)
                return;

            // Only top-level rows are visited here. ApplyRowRules handles each row's items and
            // then recurses into its nested rows.
            for (int i = 0; i < this.diagram.Rows.Count; i++)
            {
                AlfaGanttDiagramRow row = this.diagram.Rows[i];
                this.ApplyRowRules(row);
            }

            for (int i = 0; i < this.diagram.Connections.Count; i++)
            {
                AlfaGanttConnection conn = this.diagram.Connections[i];

                // A reference with no rule yields null, and the check below skips it.
                ReportColorRuleInfo info =
                    (ReportColorRuleInfo)objRefRuleHash[conn.RefImage.Reference];

                if (info != null)
                {
                    if (info.BackColor != Color.Empty)
                    {
                        // Connections take only the rule's BackColor. Its ForeColor and
                        // BorderColor are not applied to them.
                        conn.Color = info.BackColor;
                    }
                }
            }
        }
        //-------------------------------------------------------
        private void ApplyRowRules(AlfaGanttDiagramRow aRow)
        {
            // For rows, the rule's BackColor sets the row Color and its ForeColor sets TextColor.
            // A Color.Empty rule value leaves the existing color alone.
            ReportColorRuleInfo info =
                    (ReportColorRuleInfo)objRefRuleHash[aRow.RefImage.Reference];

            if (info != null)
            {
                if (info.BackColor != Color.Empty)
                {
                    aRow.Color = info.BackColor;
                }
                if (info.ForeColor != Color.Empty)
                {
                    aRow.TextColor = info.ForeColor;
                }
            }
            for (int j = 0; j < aRow.Items.Count; j++)
            {
                AlfaGanttItem item = aRow.Items[j];

                // The same info variable is reused for each item's own lookup. Items use their own
                // references, not the row's rule.
                info = (ReportColorRuleInfo)objRefRuleHash[item.RefImage.Reference];

                if (info != null)
                {
                    // Item mapping: rule BackColor sets BackColor, rule ForeColor sets TextColor,
                    // and rule BorderColor sets the item's ForeColor. So a rule with only
                    // BorderColor red changes just item.ForeColor to red.
                    if (info.BackColor != Color.Empty)
                    {
                        item.BackColor = info.BackColor;
                    }
                    if (info.ForeColor != Color.Empty)
                    {
                        item.TextColor = info.ForeColor;
                    }
                    if (info.BorderColor != Color.Empty)
                    {
                        item.ForeColor = info.BorderColor;
                    }
                }
            }
            // Child rows are handled after this row's items, depth-first to any nesting level.
            for (int j = 0; j < aRow.Rows.Count; j++)
            {
                AlfaGanttDiagramRow child = aRow.Rows[j];
                this.ApplyRowRules(child);
            }
        }

    }
    //-------------------------------------------------------------
    [AlfaClass("AlfaDesignTemplate")]
    public class GanttReportTemplate
    {
        /// <summary>
        /// The descriptors match members by the second attribute argument, not the field name. For
        /// example, GanttReportDescriptor checks "CalendarStep", and the item descriptor checks
        /// "GanttItemTypeDesign" for the GanttItemType field.
        /// </summary>
        [AlfaDMember("Caption", "Caption", Group = "Common")]
        public int Caption = 0;
        //---------------------------------------------------------
        [AlfaDMember("Gantt Style", "GanttStyle", Group = "Common")]
        public AlfaGanttStyle GanttStyle;

        //---------------------------------------------------------
        [AlfaDMember("Start Year", "StartYear", Group = "Common")]
        public int StartYear = 0;

        //---------------------------------------------------------
        [AlfaDMember("End Year", "EndYear", Group = "Common")]
        public int EndYear = 0;

        //---------------------------------------------------------
        [AlfaDMember("Caption Width", "CaptionWidth", Group = "Common")]
        public int CaptionWidth = 0;
        //---------------------------------------------------------
        [AlfaDMember("Calendar Step", "CalendarStep", Group = "Common", HasConverter= true)]
        public bool CalendarStep = false;

        //---------------------------------------------------------
        [AlfaDMember("Show Enterprise Milestones", "ShowMilestones", Group = "Common")]
        public int ShowEnterpriseMilestones;

        //---------------------------------------------------------
        [AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]
        public int ShowLegend;

        //---------------------------------------------------------
        [AlfaDMember("Based on Current Date", "TodayBased", Group = "Common")]
        public int TodayBased = 0;

        //---------------------------------------------------------
        [AlfaDMember("Show Project Milestones", "ShowProjectMilestones", Group = "Common")]
        public int ShowProjectMilestones = 0;

        //---------------------------------------------------------
        [AlfaDMember("All Columns As Caption", "AllColumnsAsCaption", Group = "Common")]
        public int AllColumnsAsCaption = 0;

        //---------------------------------------------------------
        [AlfaDMember("Max. Dataset Width", "MaxDataSetWidth", Group = "Common")]
        public int MaxDataSetWidth;


        /// <summary>
        /// This and the three members below name columns for caption and bar background and text
        /// colors, and default to null.
        /// </summary>
        [AlfaDMember("Caption Column Background Color", "HeaderBackColorColumn", Group = "Common")]
        public string HeaderBackColorColumn = null;


        [AlfaDMember("Caption Column Text Color", "HeaderTextColorColumn", Group = "Common")]
        public string HeaderTextColorColumn = null;


        [AlfaDMember("Bar Column Background Color", "BarBackColorColumn", Group = "Common")]
        public string BarBackColorColumn = null;


        [AlfaDMember("Bar Column Text Color", "BarTextColorColumn", Group = "Common")]
        public string BarTextColorColumn = null;

        [AlfaDMember("Row Header Styling", "GanttRowHeaderStyle", Group = "Common")]
        public string RowHeaderStyling = null;
        
    }
    //-------------------------------------------------------------------
    public class GanttReportDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Uses the caption "Report Description" and names GanttReportTemplate with its assembly as
        /// the template.
        /// </summary>
        public GanttReportDescriptor(IAlfaPropertyGrid aGrid, GanttReportDef anObject)
            : base(aGrid, anObject, "Report Description", "ITPlanSolution.GanttReportTemplate,ITPlan")
        {
        }
        //---------------------------------------------------------------
        public GanttReportDescriptor(IAlfaPropertyGrid aGrid, GanttReportDef anObject,
            string aName, string aTemplType)
            : base(aGrid, anObject, aName, aTemplType)
        {
        }
        //---------------------------------------------------------
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // Adds nothing to the base change handling and returns the base result unchanged.
            bool res = base.ChangeMember(md, aVal);

            return res;
        }

        //---------------------------------------------------------
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // Both this method and IsMemberCollectionExclusive return true for CalendarStep, which
            // GetMemberCollection answers with a fixed list. Other members defer to the base.
            if (md.Name == "CalendarStep")
            {
                return true;
            }

            return base.HasMemberCollection(md);
        }
        //---------------------------------------------------------
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "CalendarStep")
            {
                return true;
            }

            return base.IsMemberCollectionExclusive(md);
        }
        //---------------------------------------------------------
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

            if (md.Name == "CalendarStep")
            {
                // Four step names split on commas. If the list came back empty, the method would
                // fall through to the base collection.
                AlfaStrArray arr = new AlfaStrArray("Yearly,Quarterly,Monthly,Weekly", ',');

                if (arr.Count > 0)
                {
                    return new TypeConverter.StandardValuesCollection(arr);
                }
            }

            return base.GetMemberCollection(md);
        }
        //---------------------------------------------------------
        public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
        {
            // The LabelDef member opens a nested GanttReportLabelDescriptor on the report's
            // LabelDef, with this descriptor passed along. The cast relies on the constructors
            // accepting only a GanttReportDef.
            if (attr.Getter == "LabelDef")
            {
                return new GanttReportLabelDescriptor(this.Grid,
                    ((GanttReportDef)this.baseObject).LabelDef, this);
            }

            return base.GetNextDescriptor(attr);
        }
    }
    //------------------------------------------------- 
    [AlfaClass("AlfaDesignTemplate")]
    public class GanttReportItemTemplate : ReportQueryBaseTemplate
    {
        /// <summary>
        /// Item template shown in the grid. GanttItemType appears as "GanttItemTypeDesign", which
        /// GanttReportItemDescriptor restricts to Rectangle and StartEndLine.
        /// </summary>
        [AlfaDMember("Parameter Name", "ParamName", Group = "Common")]
        public int ParamName;

        /// <summary>
        /// Editable through the SQL editor type in the property grid.
        /// </summary>
        [AlfaDMember("LC Query", "LCQuery", Group = "Common", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor,
            Description = "Define a lifecycle query using a text editor.")]
        public int LCQuery;
        //--------------------------------------------
        [AlfaDMember("Gantt Item Type", "GanttItemTypeDesign", Group = "Common", HasConverter=true)]
        public int GanttItemType;
        //---------------------------------------------
        [AlfaDMember("Color", "Color", Group = "Common")]
        public bool Color = false;
        //------------------------------
        [AlfaDMember("Visible", "Visible", Group = "Common")]
        public bool Visible = false;
        //---------------------------------
        [AlfaDMember("Text Orientation", "TextOrientation", Group = "Common")]
        public TextOrientation TextOrientation;
    }
    //-------------------------------------------------
    public class GanttReportItemDescriptor : ReportQueryBaseDescriptor
    {
        /// <summary>
        /// Uses the caption "Report Item Description" and names GanttReportItemTemplate with its
        /// assembly as the template.
        /// </summary>
        public GanttReportItemDescriptor(IAlfaPropertyGrid aGrid, GanttReportItem anObject)
            : base(aGrid, anObject, "Report Item Description", "ITPlanSolution.GanttReportItemTemplate,ITPlan")
        {
        }
        //---------------------------------------------------------
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool res = base.ChangeMember(md, aVal);

          
            return res;
        }
        //---------------------------------------------------------
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // ClassName and GanttItemTypeDesign both report a pick list, and
            // IsMemberCollectionExclusive marks both exclusive. Every other member defers to the
            // base descriptor.
            if (md.Name == "ClassName")
            {
                return true;
            }
            if (md.Name == "GanttItemTypeDesign")
            {
                return true;
            }
            return base.HasMemberCollection(md);
        }
        //---------------------------------------------------------
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassName")
            {
                return true;
            }
            if (md.Name == "GanttItemTypeDesign")
            {
                return true;
            }
            return base.IsMemberCollectionExclusive(md);
        }
        //--------------------------------------
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

            if (md.Name == "ClassName")
            {
                // Class names come from GridReport.GetDescriptorClasses for the current model
                // source. An empty result falls through to the base collection.
                AlfaStrArray arr = GridReport.GetDescriptorClasses(ms);
                if (arr.Count > 0)
                {
                    return new TypeConverter.StandardValuesCollection(arr);
                }
            }

            if (md.Name == "GanttItemTypeDesign")
            {
                // Only these two item types are offered.
                AlfaStrArray arr = new AlfaStrArray("Rectangle,StartEndLine", ',');

                if (arr.Count > 0)
                {
                    return new TypeConverter.StandardValuesCollection(arr);
                }
            }

            return base.GetMemberCollection(md);
        }
    }
    //-------------------------------------------------
    [AlfaClass("AlfaDesignTemplate")]
    public class GanttReportConnectionBaseTemplate : ReportQueryBaseTemplate
    {
        /// <summary>
        /// From, To and Date are shared by both connection templates below. Each template adds its
        /// own color and legend members.
        /// </summary>
        [AlfaDMember("From Column", "From", Group = "Common")]
        public bool FromColumn;
        //---------------------------------------
        [AlfaDMember("To Column", "To", Group = "Common")]
        public bool ToColumn = false;
        //----------------------------------------
        [AlfaDMember("Date Column", "Date", Group = "Common")]
        public bool DateColumn = false;
        //-------------------------------------
    }
    //-------------------------------------
    [AlfaClass("AlfaDesignTemplate")]
    public class GanttReportConnectionTemplate : GanttReportConnectionBaseTemplate
    {
        /// <summary>
        /// The plain connection template exposes color and legend captions directly, under the
        /// getters Color, LegendGroupName and LegendItemName.
        /// </summary>
        [AlfaDMember("Color", "Color", Group = "Common")]
        public bool Color = false;
        //---------------------------------------
        [AlfaDMember("Legend Group Caption", "LegendGroupName", Group = "Common")]
        public bool LegendGroupName = false;

        [AlfaDMember("Legend Caption", "LegendItemName", Group = "Common")]
        public bool LegendItemName = false;
    }
    //-------------------------------------
    [AlfaClass("AlfaDesignTemplate")]
    public class GanttReportConnectionQueryTemplate : GanttReportConnectionBaseTemplate
    {
        /// <summary>
        /// The query template's getter names ColorColumn, LegendGroupColumn, LegendItemColumn and
        /// LineStyleColumn match the GanttReportConnectionQuery properties that store and serialize
        /// them.
        /// </summary>
        [AlfaDMember("Color Column", "ColorColumn", Group = "Common")]
        public bool Color = false;
        //---------------------------------------
        [AlfaDMember("Legend Group Column", "LegendGroupColumn", Group = "Common")]
        public bool LegendGroupName = false;

        [AlfaDMember("Legend Caption Column", "LegendItemColumn", Group = "Common")]
        public bool LegendItemName = false;

        [AlfaDMember("Line Style Column", "LineStyleColumn", Group = "Common")]
        public bool LineStyleColumn = false;
    }
    //------------------------------------------
    public class GanttReportConnectionDescriptorBase : ReportQueryBaseDescriptor
    {
        /// <summary>
        /// The caller supplies the caption and template type name, unlike the item descriptor,
        /// which fixes both.
        /// </summary>
        public GanttReportConnectionDescriptorBase(IAlfaPropertyGrid aGrid, GanttReportConnectionBase anObject,
            string aDesc, string aTemplate) :
            base(aGrid, anObject, aDesc, aTemplate)
        {
            
        }
        //---------------------------------------------------------
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool res = base.ChangeMember(md, aVal);

            return res;
        }
        //---------------------------------------------------------
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // Handles ClassName and GanttItemTypeDesign the same way as GanttReportItemDescriptor,
            // and defers every other member to the base.
            if (md.Name == "ClassName")
            {
                return true;
            }
            if (md.Name == "GanttItemTypeDesign")
            {
                return true;
            }
            return base.HasMemberCollection(md);
        }
        //---------------------------------------------------------
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassName")
            {
                return true;
            }
            if (md.Name == "GanttItemTypeDesign")
            {
                return true;
            }
            return base.IsMemberCollectionExclusive(md);
        }
        //--------------------------------------
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

            if (md.Name == "ClassName")
            {
                // The class list comes from the model source, and an empty list falls back to the
                // base collection.
                AlfaStrArray arr = GridReport.GetDescriptorClasses(ms);
                if (arr.Count > 0)
                {
                    return new TypeConverter.StandardValuesCollection(arr);
                }
            }

            if (md.Name == "GanttItemTypeDesign")
            {
                // Offers the same two item types, Rectangle and StartEndLine, as the item
                // descriptor.
                AlfaStrArray arr = new AlfaStrArray("Rectangle,StartEndLine", ',');

                if (arr.Count > 0)
                {
                    return new TypeConverter.StandardValuesCollection(arr);
                }
            }

            return base.GetMemberCollection(md);
        }
    }
}
