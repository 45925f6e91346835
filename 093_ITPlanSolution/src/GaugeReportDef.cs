/*
 * Holds a gauge report's settings (scale, captions, colors, tick marks, border, a primary and a
 * secondary query, color ranges and trend points) and saves them to and loads them from XML.
 * WriteXml emits one GaugeReportDef element: its attributes carry the scalar settings, and its
 * children carry the two queries followed by each color range item and trend point.
 * ReadXml(string) scans a text for that element and hands the positioned reader to
 * ReadXml(XmlReader). That method copies attributes onto the inherited and local fields, then
 * walks the children and passes query content to ReadQuery. Values that fail to parse are skipped,
 * so loading overwrites only what the text supplies.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

using QuanoLix;
using PrideRen;
using AlfaCore;
using ZendeLin;

namespace ITPlanSolution
{
    public class GaugeReportDef :GaugeChartDef,IAlfaXmlSerializable {
        /// <summary>
        /// Element name written by WriteXml and searched for by ReadXml(string); both sides must
        /// agree or a saved definition will not load.
        /// </summary>
        public const string XMLTAG="GaugeReportDef";

        /// <summary>
        /// Wrapper element names around each query's own XML; ReadXml decides which query a child
        /// fills by these tags, not by position.
        /// </summary>
        public const string PQuery_XMLTAG="PrimaryQuery";
        public const string SQuery_XMLTAG="SecondaryQuery";

        public const string DefValueColumn="Value";
        public const string DefCaptionColumn="Caption";

        public string XmlElementTag { get { return XMLTAG; } }
        private string name = "";
        /// <summary>
        /// Both queries start non-null, so WriteXml can call WriteXml on them even when no query
        /// was ever loaded.
        /// </summary>
        private ReportQueryDef pQuery = new ReportQueryDef();
        private ReportQueryDef sQuery = new ReportQueryDef();
        /// <summary>
        /// The empty-string defaults matter: WriteXml skips a column whose value equals "", so an
        /// unset column writes no attribute.
        /// </summary>
        private string captionColumn = "";
        private string valueColumn = "";
        /// <summary>
        /// Colors start as White rather than Color.Empty, so WriteXml emits them unless a caller
        /// sets Color.Empty.
        /// </summary>
        private Color primaryValueColor = Color.White;
        private Color secondaryValueColor = Color.White;

		/// <summary>
		/// Gives both queries their translated display names; ReadXml sets the same names again
		/// after replacing a query, because ReadQuery returns a new ReportQueryDef.
		/// </summary>
		public GaugeReportDef() {
			sQuery.Name=SolTr.Translate("Secondary Query");
			pQuery.Name=SolTr.Translate("Primary Query");
		}

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public ReportQueryDef PrimaryQuery
        {
            get { return pQuery; }
            set { pQuery = value; }
        }

        public ReportQueryDef SecondaryQuery
        {
            get { return sQuery; }
            set { sQuery = value; }
        }

        public string ValueColumn
        {
            get { return valueColumn; }
            set { valueColumn = value; }
        }

        public Color PrimaryValueColor
        {
            get { return primaryValueColor; }
            set { primaryValueColor = value; }
        }

        public string CaptionColumn
        {
            get { return captionColumn; }
            set { captionColumn = value; }
        }

        public Color SecondaryValueColor
        {
            get { return secondaryValueColor; }
            set { secondaryValueColor = value; }
        }

        /// <summary>
        /// String face of the inherited type field, used by the property grid, which offers
        /// HalfCircle, FullCircle and Linear. Enum.Parse is case-sensitive here, and unlike in
        /// ReadXml nothing catches the ArgumentException raised for a name that is not in
        /// GaugeChartType.
        /// </summary>
        public string TypeDesign {
            get { return this.type.ToString(); }
            set { this.type = (GaugeChartType) Enum.Parse(typeof(GaugeChartType), value); }
        } 

        /// <summary>
        /// Entry point for a stored definition string; an empty string leaves every field at its
        /// current value. The scan stops at the first end tag it meets: for
        /// "&lt;Wrap&gt;&lt;X&gt;&lt;/X&gt;&lt;GaugeReportDef/&gt;&lt;/Wrap&gt;" it returns at
        /// &lt;/X&gt; and never reads the gauge element.
        /// </summary>
        public void ReadXml(string aDef) {
            if (aDef == "") return;

            XmlTextReader reader = null;
            StringReader strRdr = null;

            try {
                strRdr = new StringReader(aDef);
                reader = new XmlTextReader(strRdr);
                // With DTD processing set to Ignore, a DOCTYPE declaration in the text is skipped
                // rather than processed.
                reader.DtdProcessing = DtdProcessing.Ignore;

                while (reader.Read()) {
                    switch (reader.NodeType) {
                        case XmlNodeType.Element:
                            if (reader.Name == XMLTAG) {
                                // The inner reader returns at the first end tag its own loop
                                // meets; this loop then keeps reading, and any later end tag ends
                                // the scan.
                                ReadXml(reader);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally {
                // Both readers are closed even when parsing throws; XML errors are not caught here
                // and reach the caller.
                if (strRdr != null) strRdr.Close();
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Expects the reader on a GaugeReportDef start tag, where ReadXml(string) leaves it.
        /// Attribute names are matched exactly and unknown ones are ignored. A missing attribute
        /// leaves its field unchanged, so reading into an object that already holds values mixes
        /// old and new settings.
        /// </summary>
        public void ReadXml(XmlReader reader) {
            for (int i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute(i);
                if (reader.Name == "Type") {
                    try { type = (GaugeChartType)Enum.Parse(typeof(GaugeChartType), reader.Value); }
                    catch { }
                }
                else if (reader.Name == "MinValue") {
                    try { minValue = XmlConvert.ToDouble(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "MaxValue") {
                    try { maxValue = XmlConvert.ToDouble(reader.Value); }
                    catch{}
                }
                else if (reader.Name == "MinValueCaption") {
                    minValueCaption = reader.Value;
                }
                else if (reader.Name == "MaxValueCaption") {
                    maxValueCaption = reader.Value;
                }
                else if (reader.Name == "NumberSuffix") {
                    numberSuffix = reader.Value;
                }
                else if (reader.Name == "ValueColumn") {
                    valueColumn = reader.Value;
                }
                else if (reader.Name == "CaptionColumn") {
                    captionColumn = reader.Value;
                }
                else if (reader.Name == "PrimaryValueColor") {
                    // ColorTranslator.FromHtml accepts the forms that ColorTranslator.ToHtml
                    // produces in WriteXml, such as "#FF8000" or a color name.
                    try { primaryValueColor = ColorTranslator.FromHtml(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "SecondaryValueColor") {
                    try { secondaryValueColor = ColorTranslator.FromHtml(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "MinorTMNumber") {
                    try { minorTMNumber = XmlConvert.ToInt32(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "MajorTMNumber") {
                    try { majorTMNumber = XmlConvert.ToInt32(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "ShowTickMarks") {
                    try { showTickMarks = XmlConvert.ToBoolean(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "AutoScaleTickMarks") {
                    try { autoScaleTickMarks = XmlConvert.ToBoolean(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "ShowChartCaption") {
                    try { showChartCaption = XmlConvert.ToBoolean(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "ShowPrimaryValueText") {
                    try { showPrimaryValueText = XmlConvert.ToBoolean(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "ChartBackgroundColor") {
                    // These four settings are assigned through inherited properties rather than
                    // fields, so any logic in those setters runs during loading.
                    try { ChartBackgroundColor = ColorTranslator.FromHtml(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "ShowChartBorder") {
                    try { ShowChartBorder = XmlConvert.ToBoolean(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "ChartBorderColor") {
                    try { ChartBorderColor = ColorTranslator.FromHtml(reader.Value); }
                    catch { }
                }
                else if (reader.Name == "ChartBorderThickness") {
                    try { ChartBorderThickness = XmlConvert.ToInt32(reader.Value); }
                    catch { }
                }
            }

            // Leaves the attribute list so that IsEmptyElement and the loop below see the element
            // itself; for <GaugeReportDef Type="Linear"/> there are no children and reading ends
            // here.
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;

            // A do-while, so the first pass looks at the GaugeReportDef start tag itself, which
            // matches no branch, before Read moves into the children.
            do {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        if (reader.Name == PQuery_XMLTAG) {
                            // A query child replaces the whole query object; a query absent from
                            // the XML keeps the previous one.
                            pQuery = ReadQuery(reader);
                            pQuery.Name = SolTr.Translate("Primary Query");
                        }
                        else if (reader.Name == SQuery_XMLTAG) {
                            sQuery = ReadQuery(reader);
                            sQuery.Name = SolTr.Translate("Secondary Query");
                        }
                        else if (reader.Name=="ColorRangeItem") {
                            // Range items and trend points are appended to whatever the lists
                            // already hold; nothing here clears them first.
                            ChartColorRangeItem rs = new ChartColorRangeItem();
                            rs.ReadXml(reader);
                            colorRange.Colors.Add(rs);
                        }
                        else if (reader.Name=="TrendPoint") {
                            GaugeChartTrendPoint rs = new GaugeChartTrendPoint();
                            rs.ReadXml(reader);
                            trendPoints.Add(rs);
                        }	
                        break;
                    // Returns at the first end tag this loop reaches.
                    case System.Xml.XmlNodeType.EndElement:
                        return;
                }
            }
            while (reader.Read());

        }

        /// <summary>
        /// Reads one PrimaryQuery or SecondaryQuery wrapper. An empty wrapper yields a default
        /// ReportQueryDef. Otherwise each Query child is parsed into the same object, other
        /// elements are passed over, and the method returns at the next end tag the loop meets.
        /// </summary>
        private ReportQueryDef ReadQuery(XmlReader reader) {

            ReportQueryDef rs = new ReportQueryDef();

            if (reader.IsEmptyElement) return rs;

            do {
                switch (reader.NodeType) {
                    case System.Xml.XmlNodeType.Element:
                        if (reader.Name == "Query") {
                            rs.ReadXml(reader);
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        return rs;
                }
            } while (reader.Read());

            // Reached only when the input ends before any end tag; the partly filled query is
            // still returned.
            return rs;
        }

        /// <summary>
        /// All attributes are written before the first child element starts. The children follow in
        /// this order: PrimaryQuery, SecondaryQuery, color range items, then trend points.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer) {
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("Type", this.type.ToString());
            // A bound equal to double.MinValue is not written, so reading the output back leaves
            // that bound at the target object's current value.
            if (this.minValue != double.MinValue){
                writer.WriteAttributeString("MinValue", System.Xml.XmlConvert.ToString(this.minValue));
            }
            if (this.maxValue != double.MinValue) {
                writer.WriteAttributeString("MaxValue", System.Xml.XmlConvert.ToString(this.maxValue));
            }
            // Empty strings, and below them Color.Empty colors, are omitted in the same way, so a
            // reader keeps its existing values for them.
            if (this.minValueCaption!="") {
                writer.WriteAttributeString("MinValueCaption", this.minValueCaption);
            }
            if (this.maxValueCaption!="") {
                writer.WriteAttributeString("MaxValueCaption", this.maxValueCaption);
            }
            if (this.numberSuffix!="") {
                writer.WriteAttributeString("NumberSuffix", this.numberSuffix);
            }
            if (this.valueColumn!="") {
                writer.WriteAttributeString("ValueColumn", this.valueColumn);
            }
            if (this.captionColumn!="") {
                writer.WriteAttributeString("CaptionColumn", this.captionColumn);
            }
            if (this.primaryValueColor!=Color.Empty) {
                writer.WriteAttributeString("PrimaryValueColor", ColorTranslator.ToHtml(this.primaryValueColor));
            }
            if (this.secondaryValueColor!=Color.Empty) {
                writer.WriteAttributeString("SecondaryValueColor", ColorTranslator.ToHtml(this.secondaryValueColor));
            }
            if (this.ChartBackgroundColor != Color.Empty) {
                writer.WriteAttributeString("ChartBackgroundColor", ColorTranslator.ToHtml(this.ChartBackgroundColor));
            }
            // Booleans and counts are always written, so loading the output always overwrites
            // them; XmlConvert writes "true" or "false", which XmlConvert.ToBoolean reads back.
            writer.WriteAttributeString("ShowChartBorder", XmlConvert.ToString(this.ShowChartBorder));
            if (this.ChartBorderColor != Color.Empty) {
                writer.WriteAttributeString("ChartBorderColor", ColorTranslator.ToHtml(this.ChartBorderColor));
            }
            writer.WriteAttributeString("ChartBorderThickness", XmlConvert.ToString(this.ChartBorderThickness));
            writer.WriteAttributeString("MinorTMNumber", System.Xml.XmlConvert.ToString(this.minorTMNumber));
            writer.WriteAttributeString("MajorTMNumber", System.Xml.XmlConvert.ToString(this.majorTMNumber));
            writer.WriteAttributeString("ShowTickMarks", System.Xml.XmlConvert.ToString(this.showTickMarks));
            writer.WriteAttributeString("AutoScaleTickMarks", System.Xml.XmlConvert.ToString(this.autoScaleTickMarks));
            writer.WriteAttributeString("ShowChartCaption", System.Xml.XmlConvert.ToString(this.showChartCaption));
            writer.WriteAttributeString("ShowPrimaryValueText", System.Xml.XmlConvert.ToString(this.showPrimaryValueText));
            // Each query writes its content inside its wrapper, which is the layout ReadQuery
            // expects under PQuery_XMLTAG and SQuery_XMLTAG.
            writer.WriteStartElement(PQuery_XMLTAG);
                pQuery.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement(SQuery_XMLTAG);
                sQuery.WriteXml(writer);
            writer.WriteEndElement();
            // Each item writes its own element; ReadXml recognises them only under the names
            // ColorRangeItem and TrendPoint.
            for (int i=0;i<this.colorRange.Colors.Count;i++) {
                this.colorRange.Colors[i].WriteXml(writer);
            }
            for (int i=0;i<this.trendPoints.Count;i++) {
                this.trendPoints[i].WriteXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}
