/*
 * Holds the settings of a gauge chart: value bounds, angles, tick-mark counts, captions, one
 * colour range and a list of trend points. It also reads and writes the colour range, its items
 * and the trend points as XML. Throughout, double.MinValue marks a numeric bound as unset. The
 * *Design string properties show it as an empty string, and the XML writers leave its attribute
 * out, so an unset bound reads back unset. Colour range items and trend points share caption,
 * bound, colour and alpha handling through ChartDecorationBase, and the trend point adds its Type
 * by overriding the virtual attribute methods. TranslateMM on the definition reaches the colour
 * range and all of its items.
 */
using System;
using System.Drawing;
using System.Collections;

using System.Xml;

using QuanoLix;
using AlfaCore;
using ObveVo;

namespace PrideRen
{
    /// <summary>
    /// Settings holder whose fields start at the values below: half-circle type, start angle 180, 5
    /// minor and 10 major tick marks, every flag on, both bounds unset and empty captions and
    /// suffix.
    /// </summary>
    public class GaugeChartDef
    {

        protected GaugeChartType type = GaugeChartType.HalfCircle;
        protected ChartColorRange colorRange = new ChartColorRange();
        protected GaugeChartTrendPointArray trendPoints = new GaugeChartTrendPointArray();
        /// <summary>
        /// double.MinValue is the unset marker, which MinValueDesign shows as an empty string.
        /// </summary>
        protected double minValue = double.MinValue;
        /// <summary>
        /// The upper bound also starts at double.MinValue rather than double.MaxValue, so both
        /// bounds use the same unset test.
        /// </summary>
        protected double maxValue = double.MinValue;
        protected string minValueCaption = "";
        protected string maxValueCaption = "";
        protected int startAngle = 180;
        /// <summary>
        /// Has no initializer, so EndAngle is 0 until it is set.
        /// </summary>
        protected int endAngle;
        protected string numberSuffix = "";
        protected int minorTMNumber = 5;
        protected int majorTMNumber = 10;
        protected bool showTickMarks = true;
        protected bool showChartCaption = true;
        protected bool autoScaleTickMarks = true;
        protected bool showPrimaryValueText = true;
        public bool ShowChartBorder { get; set; }
        public int ChartBorderThickness { get; set; }
        /// <summary>
        /// Color.Empty is the unset marker for both colours.
        /// </summary>
        public Color ChartBackgroundColor { get; set; } = Color.Empty;
        public Color ChartBorderColor { get; set; } = Color.Empty;

        public GaugeChartDef()
		{
	    }

        public GaugeChartType Type 
        { 
            get 
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        public double MinValue 
        { 
            get
            {
                return this.minValue;
            }
            set
            {
                this.minValue = value;
            }
        }
        public double MaxValue
        {
            get
            {
                return this.maxValue;
            }
            set
            {
                this.maxValue = value;
            }
        }

        /// <summary>
        /// String view of MinValue: the unset marker reads as "" and writing "" stores it again.
        /// Any other text goes through double.Parse with the current culture, so text that does not
        /// parse throws and the field keeps its old value.
        /// </summary>
        public string MinValueDesign
        {
            get
            {
                if (this.minValue == double.MinValue)
                    return "";
                return this.minValue.ToString();
            }
            set
            {
                if (value == "")
                    this.minValue = double.MinValue;
                else
                    this.minValue = double.Parse(value);
            }

        }

        /// <summary>
        /// Same mapping as MinValueDesign for the upper bound. For example, setting "250" stores
        /// 250.0, reading it back gives "250", and setting "" makes the bound unset again.
        /// </summary>
        public string MaxValueDesign
        {
            get
            {
                if (this.maxValue == double.MinValue)
                    return "";
                return this.maxValue.ToString();
            }
            set
            {
                if (value == "")
                    this.maxValue = double.MinValue;
                else
                    this.maxValue = double.Parse(value);
            }

        }

        public string MinValueCaption 
        { 
            get
            {
                return this.minValueCaption;
            }
            set
            {
                this.minValueCaption = value;
            }
        }
        public string MaxValueCaption
        {
            get
            {
                return this.maxValueCaption;
            }
            set
            {
                this.maxValueCaption = value;
            }
        }

        public int StartAngle 
        { 
            get
            {
                return this.startAngle;
            }
            set
            {
                this.startAngle = value;
            }
        }


        public int EndAngle
        {
            get
            {
                return this.endAngle;
            }
            set
            {
                this.endAngle = value;
            }
        }

        public string NumberSuffix
        {
            get
            {
                return this.numberSuffix;
            }
            set
            {
                this.numberSuffix = value;
            }
        }

        public int MinorTMNumber 
        {
            get
            {
                return this.minorTMNumber;
            }
            set
            {
                this.minorTMNumber = value;
            }
        }
        public int MajorTMNumber
        {
            get
            {
                return this.majorTMNumber;
            }
            set
            {
                this.majorTMNumber = value;
            }
        }

        public bool ShowTickMarks
        {
            get
            {
                return this.showTickMarks;
            }
            set
            {
                this.showTickMarks = value;
            }
        }

        public bool ShowChartCaption
        {
            get
            {
                return this.showChartCaption;
            }
            set
            {
                this.showChartCaption = value;
            }
         
        }

        public bool ShowPrimaryValueText
        {
            get
            {
                return this.showPrimaryValueText;
            }
            set
            {
                this.showPrimaryValueText = value;
            }

        }


        public bool AutoScaleTickMarks
        {
            get
            {
                return this.autoScaleTickMarks;
            }
            set
            {
                this.autoScaleTickMarks = value;
            }
        }

        public ChartColorRange ColorRange
        {
            get
            {
                return this.colorRange;
            }
            set
            {
                this.colorRange = value;
            }
        }

        public GaugeChartTrendPointArray TrendPoints
        {
            get
            {
                return this.trendPoints;
            }
            set
            {
                this.trendPoints = value;
            }
        }

        /// <summary>
        /// Runs each non-empty caption and the number suffix through Tr.TranslateMM and stores the
        /// result in place, then does the same for every trend point caption. Last, it hands over
        /// to the colour range for its labels and items. Null or empty strings are skipped, so they
        /// stay as they are.
        /// </summary>
        public void TranslateMM()
        {
            if (!string.IsNullOrEmpty(this.minValueCaption))
            {
                this.minValueCaption = Tr.TranslateMM(this.minValueCaption);
            }
            if (!string.IsNullOrEmpty(this.maxValueCaption))
            {
                this.maxValueCaption = Tr.TranslateMM(this.maxValueCaption);
            }
            if (!string.IsNullOrEmpty(this.numberSuffix))
            {
                this.numberSuffix = Tr.TranslateMM(this.numberSuffix);
            }
            // foreach casts each stored object to GaugeChartTrendPoint, so the list must hold only
            // that type.
            foreach (GaugeChartTrendPoint item in this.trendPoints)
            {
                if (!string.IsNullOrEmpty(item.Caption))
                {
                    item.Caption = Tr.TranslateMM(item.Caption);
                }
            }
            this.colorRange.TranslateMM();
        }

    }

    /// <summary>
    /// ArrayList whose typed indexer returns ChartColorRange. Add is inherited and takes any
    /// object, so the indexer's cast relies on callers adding only ranges.
    /// </summary>
    public class ChartColorRangeArray : ArrayList
    {
        public ChartColorRangeArray()
        {
        }

        public ChartColorRangeArray(int aSize)
            : base(aSize)
        {
        }

        /// <summary>
        /// The new indexer hides the object indexer only when the variable's static type is this
        /// class. Access through an ArrayList reference gets the untyped one.
        /// </summary>
        public new ChartColorRange this[int index]
        {
            get { return (ChartColorRange)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Appends a copy of each source range, made with the ChartColorRange copy constructor.
        /// Existing entries are kept, so copying into a non-empty array adds to what is already
        /// there.
        /// </summary>
        public void CopyFrom(ChartColorRangeArray anArray)
        {
            for (int i = 0; i < anArray.Count; ++i)
            {
                ChartColorRange newItem = new ChartColorRange(anArray[i]);
                Add(newItem);
            }

        }

        /// <summary>
        /// Returns the largest item count of any range, or 0 for an empty array. For example,
        /// ranges with 2, 5 and 3 colour items give 5.
        /// </summary>
        public int GetMaxColorRange()
        {
            int retVal = 0;
            for (int i = 0; i < Count; ++i)
                retVal = Math.Max(retVal, this[i].Colors.Count);
            return retVal;
        }

        public override string ToString()
        {
            return "(Collection)";
        }
    }

    /// <summary>
    /// Colour range: a type, an optional lower bound, start and end labels, an optional start
    /// colour and an ordered list of ChartColorRangeItem. It is stored as a ColorRange element with
    /// the items as child elements.
    /// </summary>
    public class ChartColorRange : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ColorRange";
        public string XmlElementTag { get { return XMLTAG; } }

        protected ChartColorRangeType type = ChartColorRangeType.Simple;
        protected double minValue = double.MinValue;
        protected string startLabel = "";
        protected string endLabel = "";
        protected Color startColor = Color.Empty;

        protected ChartColorRangeItemArray colors = new ChartColorRangeItemArray();

        public ChartColorRange()
        {
        }

        /// <summary>
        /// Copies the scalar fields and fills this instance's own fresh list with copies of the
        /// source items. Editing the copy's items therefore leaves the source items unchanged.
        /// </summary>
        public ChartColorRange(ChartColorRange aRange)
        {
            this.type = aRange.type;
            this.minValue = aRange.minValue;
            this.startLabel = aRange.startLabel;
            this.endLabel = aRange.endLabel;
            this.startColor = aRange.startColor;
            this.colors.CopyFrom(aRange.colors);
        }
        public ChartColorRangeType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        public double MinValue
        {
            get
            {
                return this.minValue;
            }
            set
            {
                this.minValue = value;
            }
        }

        /// <summary>
        /// Same empty-string and double.Parse mapping as the gauge definition's MinValueDesign.
        /// </summary>
        public string MinValueDesign
        {
            get
            {
                if (this.minValue == double.MinValue)
                    return "";
                return this.minValue.ToString();
            }
            set
            {
                if (value == "")
                    this.minValue = double.MinValue;
                else
                    this.minValue = double.Parse(value);
            }

        }
        public string StartLabel
        {
            get
            {
                return this.startLabel;
            }
            set
            {
                this.startLabel = value;
            }
        }
        public string EndLabel
        {
            get
            {
                return this.endLabel;
            }
            set
            {
                this.endLabel = value;
            }
        }

        public Color StartColor
        {
            get
            {
                return this.startColor;
            }
            set
            {
                this.startColor = value;
            }
        }

        public ChartColorRangeItemArray Colors
        {
            get
            {
                return this.colors;
            }
            set
            {
                this.colors = value;
            }
        }


        /// <summary>
        /// For example, a range holding three items shows "Count = 3".
        /// </summary>
        public override string ToString()
        {
            return "Count = " + this.colors.Count;
        }


        #region TorlafenXmlSerialization

        /// <summary>
        /// Expects the reader on the ColorRange start element. Attributes are matched by name and
        /// unknown names are ignored. A Type, MinValue or StartColor value that fails to parse is
        /// logged, and that field keeps its previous value. Enum.Parse here is case-sensitive.
        /// Child elements are read next, and the method returns with the reader on the ColorRange
        /// end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {

            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Type")
                {
                    try
                    {
                        this.type = (ChartColorRangeType)Enum.Parse(typeof(ChartColorRangeType), reader.Value);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                }
                else if (reader.Name == "MinValue")
                {
                    try
                    {
                        // XmlConvert uses the invariant format, matching WriteXml: 12.5 is stored
                        // as "12.5" whatever the current culture.
                        this.minValue = System.Xml.XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                }
                else if (reader.Name == "StartColor")
                {
                    try
                    {
                        // StartColor is read with TorlafenColorTranslator to match ToHtml in
                        // WriteXml. Item colours use System.Drawing.ColorTranslator.
                        this.startColor = AlfaColorTranslator.FromHtml(reader.Value);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                }
                else if (reader.Name == "StartLabel")
                {
                    // Both labels are taken verbatim, with no parsing or failure path.
                    this.startLabel = reader.Value;
                }
                else if (reader.Name == "EndLabel")
                {
                    this.endLabel = reader.Value;
                }
            }
            // The loop leaves the reader on the last attribute. IsEmptyElement only reports
            // correctly once the reader is back on the element node.
            reader.MoveToElement();
            // A self-closing ColorRange has no end tag, so reading on would consume the elements
            // that follow it.
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // The item's ReadXml stops on its own end tag, or on its empty start
                            // tag, so the next Read continues with the following sibling. Other
                            // child element names are passed over.
                            if (reader.Name == "ColorRangeItem")
                            {
                                ChartColorRangeItem item = new ChartColorRangeItem();
                                item.ReadXml(reader);
                                this.colors.Add(item);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Returning here leaves the reader on the ColorRange end tag for the
                            // caller.
                            if (reader.Name == ChartColorRange.XMLTAG)
                                return;
                            break;

                    }
                }
            }

        }

        /// <summary>
        /// Writes one ColorRange element. Type is always written; MinValue, the labels and
        /// StartColor are written only when set, so missing attributes read back as the constructor
        /// defaults. Items follow as child elements in list order.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(ChartColorRange.XMLTAG);
            writer.WriteAttributeString("Type", this.type.ToString());
            // Leaving the unset marker out means ReadXml keeps minValue at its double.MinValue
            // default.
            if (this.minValue != double.MinValue)
            {
                writer.WriteAttributeString("MinValue", System.Xml.XmlConvert.ToString(this.minValue));
            }
            if (this.startLabel != "")
            {
                writer.WriteAttributeString("StartLabel", this.startLabel);
            }
            if (this.endLabel != "")
            {
                writer.WriteAttributeString("EndLabel", this.endLabel);
            }
            if (this.StartColor != Color.Empty)
                writer.WriteAttributeString("StartColor", AlfaColorTranslator.ToHtml(this.startColor));
            // Each entry is cast to ChartColorRangeItem, so the list must hold only items.
            for (int i = 0; i < colors.Count; ++i)
                ((ChartColorRangeItem)(colors[i])).WriteXml(writer);
            writer.WriteEndElement();

        }

        #endregion

        /// <summary>
        /// Applies Tr.TranslateMM in place to the non-empty start and end labels and to every
        /// non-empty item caption. Other fields are untouched.
        /// </summary>
        public void TranslateMM()
        {
            if (!string.IsNullOrEmpty(this.startLabel))
            {
                this.startLabel = Tr.TranslateMM(this.startLabel);
            }
            if (!string.IsNullOrEmpty(this.endLabel))
            {
                this.endLabel = Tr.TranslateMM(this.endLabel);
            }
            foreach (ChartColorRangeItem item in this.colors)
            {
                if (!string.IsNullOrEmpty(item.Caption))
                {
                    item.Caption = Tr.TranslateMM(item.Caption);
                }
            }
        }
    }

    /// <summary>
    /// ArrayList with a typed indexer for ChartColorRangeItem; Add still accepts any object.
    /// </summary>
    public class ChartColorRangeItemArray : ArrayList
    {
        public ChartColorRangeItemArray()
        {
        }

        public ChartColorRangeItemArray(int aSize)
            : base(aSize)
        {
        }

        public new ChartColorRangeItem this[int index]
        {
            get { return (ChartColorRangeItem)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Appends a copy-constructed item for each source item, so the new entries share no
        /// instances with the source. Existing entries stay.
        /// </summary>
        public void CopyFrom(ChartColorRangeItemArray anArray)
        {
            for (int i = 0; i < anArray.Count; ++i)
            {
                ChartColorRangeItem newItem = new ChartColorRangeItem(anArray[i]);
                Add(newItem);
            }

        }

        public override string ToString()
        {
            return "(Collection)";
        }
    }

    /// <summary>
    /// Shared state for colour range items and trend points: a value span, caption, colour and
    /// alpha (default 100). Attribute-level XML reading and writing go through the virtual
    /// ReadAttribute and WriteAttributes, so subclasses can add attributes.
    /// </summary>
    public class ChartDecorationBase
    {
        protected double minValue = double.MinValue;
        protected double maxValue = double.MinValue;
        protected string caption = "";
        protected Color color = Color.Empty;
        protected int alpha = 100;

        public ChartDecorationBase()
        {
        }

        /// <summary>
        /// Copies all five fields. Colour is a struct and strings are immutable, so the copy shares
        /// nothing that could be changed through it.
        /// </summary>
        public ChartDecorationBase(ChartDecorationBase anItem)
        {
            this.minValue = anItem.minValue;
            this.maxValue = anItem.maxValue;
            this.caption = anItem.caption;
            this.color = anItem.color;
            this.alpha = anItem.alpha;
        }
        public double MinValue
        {
            get
            {
                return this.minValue;
            }
            set
            {
                this.minValue = value;
            }
        }
        public double MaxValue
        {
            get
            {
                return this.maxValue;
            }
            set
            {
                this.maxValue = value;
            }
        }
        public string Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                this.caption = value;
            }
        }
        public Color Color
        {
            get
            {
                return this.color;
            }
            set
            {
                this.color = value;
            }
        }

        public int Alpha
        {
            get
            {
                return this.alpha;
            }
            set
            {
                this.alpha = value;
            }
        }

        public string MinValueDesign
        {
            get
            {
                if (this.minValue == double.MinValue)
                    return "";
                return this.minValue.ToString();
            }
            set
            {
                if (value == "")
                    this.minValue = double.MinValue;
                else
                    this.minValue = double.Parse(value);
            }

        }

        public string MaxValueDesign
        {
            get
            {
                if (this.maxValue == double.MinValue)
                    return "";
                return this.maxValue.ToString();
            }
            set
            {
                if (value == "")
                    this.maxValue = double.MinValue;
                else
                    this.maxValue = double.Parse(value);
            }

        }

        /// <summary>
        /// Moves to each attribute in turn and dispatches through the virtual ReadAttribute, so an
        /// override sees every attribute. The reader is left on the last attribute, which is why
        /// callers then call MoveToElement.
        /// </summary>
        protected virtual void ReadAttributes(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);
                this.ReadAttribute(reader);
            }
        }

        /// <summary>
        /// Handles Caption, MinValue, MaxValue, Color and Alpha; any other name is ignored. A value
        /// that fails to parse is logged and leaves its field unchanged.
        /// </summary>
        protected virtual void ReadAttribute(XmlReader reader)
        {

            if (reader.Name == "Caption")
            {
                this.caption = reader.Value;
            }
            else if (reader.Name == "MinValue")
            {

                try
                {
                    this.minValue = System.Xml.XmlConvert.ToDouble(reader.Value);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
            }
            else if (reader.Name == "MaxValue")
            {
                try
                {
                    this.maxValue = System.Xml.XmlConvert.ToDouble(reader.Value);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
            }
            else if (reader.Name == "Color")
            {
                try
                {
                    // Uses ColorTranslator.FromHtml, the counterpart of the ToHtml call in
                    // WriteAttributes.
                    this.color = ColorTranslator.FromHtml(reader.Value);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
            }
            else if (reader.Name == "Alpha")
            {
                try
                {
                    this.alpha = System.Xml.XmlConvert.ToInt32(reader.Value);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Caption, the bounds and the colour are written only when set, but Alpha always is. A new
        /// item with no settings therefore writes only Alpha="100".
        /// </summary>
        protected virtual void WriteAttributes(AlfaXmlWriter writer)
        {
            if (this.caption != "")
                writer.WriteAttributeString("Caption", this.caption);
            if (this.minValue != double.MinValue)
                writer.WriteAttributeString("MinValue", System.Xml.XmlConvert.ToString(this.minValue));
            if (this.maxValue != double.MinValue)
                writer.WriteAttributeString("MaxValue", System.Xml.XmlConvert.ToString(this.maxValue));
            if (this.color != Color.Empty)
                writer.WriteAttributeString("Color", ColorTranslator.ToHtml(this.color));
            writer.WriteAttributeString("Alpha", System.Xml.XmlConvert.ToString(this.alpha));
        }

    }
    /// <summary>
    /// A bounded colour band inside a ChartColorRange, stored as a ColorRangeItem element with no
    /// content of its own.
    /// </summary>
    public class ChartColorRangeItem : ChartDecorationBase, IAlfaXmlSerializable
    {
        public const string XMLTAG = "ColorRangeItem";
        public string XmlElementTag { get { return XMLTAG; } }

        public ChartColorRangeItem()
        {
        }

        public ChartColorRangeItem(ChartColorRangeItem anItem)
            : base(anItem)
        {
        }
        #region TorlafenXmlSerialization

        /// <summary>
        /// Reads the attributes and returns to the element node. For a non-empty element, it then
        /// skips forward to the ColorRangeItem end tag, ignoring any child content.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this.ReadAttributes(reader);
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == ChartColorRangeItem.XMLTAG)
                        return;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(ChartColorRangeItem.XMLTAG);
            this.WriteAttributes(writer);
            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Shows "???" for unset caption and bounds and "Empty" for an unset colour. For example,
        /// caption "Low", MinValue 0 and the rest unset give "Low : 0 : ??? : Empty".
        /// </summary>
        public override string ToString()
        {
            return ""
                    + (this.caption == "" ? "???" : this.caption) + " : "
                    + (this.minValue == double.MinValue ? "???" : this.minValue.ToString()) + " : "
                    + (this.maxValue == double.MinValue ? "???" : this.maxValue.ToString()) + " : "
                    + (this.color == Color.Empty ? "Empty" : ColorTranslator.ToHtml(this.color));

        }
    }

    /// <summary>
    /// ArrayList with a typed indexer for GaugeChartTrendPoint; Add still accepts any object.
    /// </summary>
    public class GaugeChartTrendPointArray : ArrayList
    {
        public GaugeChartTrendPointArray()
        {
        }

        public GaugeChartTrendPointArray(int aSize)
            : base(aSize)
        {
        }

        public new GaugeChartTrendPoint this[int index]
        {
            get { return (GaugeChartTrendPoint)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Appends a copy of each source trend point, made with its copy constructor, after any
        /// existing entries.
        /// </summary>
        public void CopyFrom(GaugeChartTrendPointArray anArray)
        {
            for (int i = 0; i < anArray.Count; ++i)
            {
                GaugeChartTrendPoint newItem = new GaugeChartTrendPoint(anArray[i]);
                Add(newItem);
            }

        }

        public override string ToString()
        {
            return "(Collection)";
        }

    }

    /// <summary>
    /// Trend point on the gauge: ChartDecorationBase plus a type that defaults to Marker, stored as
    /// a TrendPoint element.
    /// </summary>
    public class GaugeChartTrendPoint : ChartDecorationBase, IAlfaXmlSerializable
    {
        public const string XMLTAG = "TrendPoint";
        public string XmlElementTag { get { return XMLTAG; } }

        GaugeChartTrendPointType type = GaugeChartTrendPointType.Marker;

        public GaugeChartTrendPoint()
        {
            // Only the parameterless constructor sets alpha to 30. The copy constructor takes
            // alpha from the source instead.
            this.alpha = 30;
        }
        public GaugeChartTrendPoint(GaugeChartTrendPoint anItem)
            : base(anItem)
        {
            this.type = anItem.type;
        }

        public GaugeChartTrendPointType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Handles Type itself and passes every other attribute to the base. A Type value that does
        /// not parse is logged and Marker, or the prior value, stays.
        /// </summary>
        protected override void ReadAttribute(XmlReader reader)
        {
            if (reader.Name == "Type")
            {
                try
                {
                    this.type = (GaugeChartTrendPointType)Enum.Parse(typeof(GaugeChartTrendPointType), reader.Value);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
            }
            else
                base.ReadAttribute(reader);
        }


        #region TorlafenXmlSerialization

        /// <summary>
        /// Same reading steps as ChartColorRangeItem.ReadXml, but it stops at the TrendPoint end
        /// tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this.ReadAttributes(reader);
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == GaugeChartTrendPoint.XMLTAG)
                        return;
                }
            }
        }

        /// <summary>
        /// Type is always written first, followed by the base attributes. A new trend point
        /// therefore writes Type="Marker" Alpha="30".
        /// </summary>
        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            writer.WriteAttributeString("Type", this.type.ToString());
            base.WriteAttributes(writer);
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(GaugeChartTrendPoint.XMLTAG);
            this.WriteAttributes(writer);
            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Prefixes the type to the item format. A new trend point gives "Marker : ??? : ??? : ???
        /// : Empty".
        /// </summary>
        public override string ToString()
        {
            return ""
                    + this.type.ToString() + " : "
                    + (this.caption == "" ? "???" : this.caption) + " : "
                    + (this.minValue == double.MinValue ? "???" : this.minValue.ToString()) + " : "
                    + (this.maxValue == double.MinValue ? "???" : this.maxValue.ToString()) + " : "
                    + (this.color == Color.Empty ? "Empty" : ColorTranslator.ToHtml(this.color));

        }
    }
}
