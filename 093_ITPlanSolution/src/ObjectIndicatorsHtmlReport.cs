/*
 * Renders an HTML summary of the selected base artifact from a template kept in the control's
 * parameters. The report definition lists entries that are either class properties or qualified
 * indicator names. For each entry that resolves, the row template found between INDICATOR ROW
 * markers is copied and its caption, value and picture placeholders are filled. The picture is a
 * gauge table or a gallery icon. The filled rows replace the whole marked block, and the result
 * goes to a temporary HTML file. Init runs on the first data request and loads the definition, the
 * template and an evaluation manager, which later requests reuse.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectIndicatorsHtmlReport : AlfaExecutable
    {
        /// <summary>
        /// Set in the first pass over the entries of each request and read by the second pass; the
        /// first pass only ever sets them to true.
        /// </summary>
        private bool bHasIndicators = false;
        private bool bHasAttributes = false;
        /// <summary>
        /// Also serves as the marker for Init: it stays null until the first data request.
        /// </summary>
        EvaluationManager evMngr = null;
        private ObjectIndicatorsHtmlReportDef reportDef = new ObjectIndicatorsHtmlReportDef();
        private string htmlText = "";

        public ObjectIndicatorsHtmlReport()
            : base()
        {
        }

        /// <summary>
        /// Runs once per instance because the definition's ReadXml appends to the indicator list,
        /// so a second call would duplicate every entry.
        /// </summary>
        private void Init(AlfaPresentationHtml anObject)
        {
            evMngr = new EvaluationManager(Cntx);
            reportDef.ReadXml(anObject.Control.XmlDef);
            htmlText = anObject.Control.Parameters;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationHtml anObject)
        {
            try
            {
                if (evMngr == null)
                    Init(anObject);

                AlfaReference objRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);

                // A class that cannot be found makes every Property entry skip its row.
                AlfaClass aClass = Cntx.FindClassById(objRef.ClassId);
                // Only numeric properties make the instance worth loading; an Indicator entry
                // triggers the two indicator queries.
                for (int i = 0; i < reportDef.Indicators.Count; i++)
                {
                    ReportIndicator ri = reportDef.Indicators[i];
                    if (ri.Type.Equals("Property"))
                    {
                        if (aClass != null)
                        {
                            AlfaProperty ap = aClass.GetProperty(ri.Name);
                            if (ap != null && ap.IsNumeric())
                                bHasAttributes = true;
                        }
                    }
                    if (ri.Type.Equals("Indicator"))
                        bHasIndicators = true;
                }
                Hashtable QualifiedIndNames = new Hashtable();
                Hashtable Values = new Hashtable();
                if (bHasIndicators)
                {
                    // Maps the name pair joined by a slash to the indicator type reference, so an
                    // Indicator entry's Name must use that form, such as Risk/Impact for
                    // evaluation type Risk and indicator type Impact.
                    AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name", "");
                    sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
                    AlfaDataSet ds = Cntx.GetDataSet(sql);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        string evalInd = ds.GetCombinedString(i, "EvaluationType.Name,IndicatorType.Name", "/", true);
                        QualifiedIndNames[evalInd] = ds[i].Reference;
                    }

                    sql = new AlfaSql("Indicator", "IndicatorType,Value,SemanticValue", "");
                    // Only indicators of this object with no aspect are read; when two share an
                    // indicator type, the later row's value replaces the earlier one in the table.
                    sql.Where = "(AND IndicatorType IS NOT NULL Object CONTAINS '" + objRef + "' Aspect IS NULL)";
                    ds = Cntx.GetDataSet(sql);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaReference indRef = ds.GetReference(i, "IndicatorType");
                        Values[indRef] = ds.GetReal(i, "Value");
                    }
                }

                AlfaInstance ai = null;
                if (bHasAttributes)
                    ai = Cntx.GetInstance(objRef);

                // Without both row markers in the template there is nothing to fill, and the
                // method returns leaving HtmlText as it was.
                string elementHtml = GetElementHtml(htmlText, "INDICATOR ROW");
                if (elementHtml == "")
                    return;

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < reportDef.Indicators.Count; i++)
                {
                    ReportIndicator ri = reportDef.Indicators[i];
                    if (ri.Type.Equals("Property"))
                    {
                        if (ai != null && bHasAttributes)
                        {
                            AlfaProperty ap = ai.Class.GetProperty(ri.Name);
                            if (ap != null)
                            {
                                string caption = Cntx.GetPropertyCaption(ai.Class, ap, true);
                                // Placeholders that stay unfilled are HTML comments, so a row with
                                // no value or picture renders only its caption.
                                string indHtml = elementHtml.Replace("<!--INDICATOR NAME-->", GetHtmlString(caption));
                                AlfaValue val = ai.GetValue(ap.Name);
                                if (!AlfaValue.IsNullOrEmpty(val))
                                {
                                    string img = GetAttributePicture(anObject, ri, val);
                                    if (img != "")
                                        indHtml = indHtml.Replace("<!--INDICATOR PICTURE-->", img);
                                    indHtml = indHtml.Replace("<!--INDICATOR VALUE-->", GetHtmlString(val.ToString()));
                                }
                                sb.AppendLine(indHtml);
                            }
                        }
                    }
                    else if (ri.Type.Equals("Indicator"))
                    {
                        string caption = SolTr.Translate(ri.Caption);
                        string indHtml = elementHtml.Replace("<!--INDICATOR NAME-->", GetHtmlString(caption));
                        // An indicator name missing from the lookup yields null, and that entry
                        // produces no row at all.
                        AlfaReference indRef = (AlfaReference)QualifiedIndNames[ri.Name];
                        if (indRef != null)
                        {
                            IndicatorType it = evMngr.GetIndicatorType(indRef);
                            if (it != null)
                            {
                                object objVal = Values[indRef];
                                if (objVal != null)
                                {
                                    double val = (double)objVal;
                                    // double.MinValue is the no-value sentinel used through this
                                    // class; such a row keeps only its caption.
                                    if (val != double.MinValue)
                                    {
                                        // A picture takes the place of the text value; the
                                        // translated semantic value is written only when no
                                        // picture was produced, including the Value report type.
                                        string img = GetIndicatorPicture(anObject, ri, it, val);
                                        if (img != "")
                                            indHtml = indHtml.Replace("<!--INDICATOR PICTURE-->", img);
                                        else
                                        {
                                            AlfaStrValue sv = it.GetSemanticValueTr(val);
                                            indHtml = indHtml.Replace("<!--INDICATOR VALUE-->", GetHtmlString(sv.ToTranslatedString()));
                                        }
                                    }
                                }
                                sb.AppendLine(indHtml);
                            }
                        }
                    }
                }
                // The whole block, both markers included, is replaced by the generated rows; text
                // outside the block is kept as it was.
                string htmlOut = SubstituteElementHtml(htmlText, "INDICATOR ROW", sb.ToString());
                anObject.HtmlText = anObject.CreateTmpHtmlFile(htmlOut);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Ok);
            }
        }

        /// <summary>
        /// Empty text becomes a non-breaking space so the cell keeps its height; other text is
        /// HTML-encoded.
        /// </summary>
        private string GetHtmlString(string aStr)
        {
            if (String.IsNullOrEmpty(aStr))
                return "&#160;";
            return WebUtility.HtmlEncode(aStr);
        }

        /// <summary>
        /// Returns the text strictly between the start and end markers. For
        /// "&lt;!--X--&gt;abc&lt;!--X END--&gt;" and name X it returns abc. The end marker has "
        /// END" before the closing "--&gt;", so a search for the start marker cannot match it. An
        /// absent marker gives an empty string.
        /// </summary>
        public string GetElementHtml(string aHtml, string aName)
        {
            string startTag = "<!--" + aName + "-->";
            string endTag = "<!--" + aName + " END-->";
            int startPos = aHtml.IndexOf(startTag);
            if (startPos == -1)
                return "";
            int endPos = aHtml.IndexOf(endTag);
            if (endPos == -1)
                return "";
            startPos += startTag.Length;
            return aHtml.Substring(startPos, endPos - startPos);
        }

        /// <summary>
        /// Unlike GetElementHtml, the removed span includes both markers: endPos is moved past the
        /// end marker before Remove, and the new text is inserted where the start marker began. If
        /// either marker is absent, the HTML is returned unchanged.
        /// </summary>
        public string SubstituteElementHtml(string aHtml, string aName, string aText)
        {
            string startTag = "<!--" + aName + "-->";
            string endTag = "<!--" + aName + " END-->";
            int startPos = aHtml.IndexOf(startTag);
            if (startPos == -1)
                return aHtml;
            int endPos = aHtml.IndexOf(endTag);
            if (endPos == -1)
                return aHtml;
            endPos += endTag.Length;
            return aHtml.Remove(startPos, endPos - startPos).Insert(startPos, aText);
        }

        /// <summary>
        /// For Gauge, the entry's MaxVal overrides the indicator type's maximum when set. For Icon,
        /// the icon file is registered with the presentation object before its gallery path is
        /// placed in an img tag. Value, and any type not handled, gives an empty string, which
        /// makes the caller write the text value instead.
        /// </summary>
        private string GetIndicatorPicture(AlfaPresentationHtml anObject, ReportIndicator anInd, IndicatorType anIndType, double aVal)
        {
            switch (anInd.ReportType)
            {
                case IndicatorReportType.Gauge:
                    double maxVal = GetIndicatorMaxValue(anIndType);
                    if (anInd.MaxVal != double.MinValue)
                        maxVal = anInd.MaxVal;
                    return CreateGaugeTable(aVal, maxVal);
                case IndicatorReportType.Icon:
                    string iconName = anIndType.GetIndicatorPicture(aVal);
                    if (iconName != "")
                    {
                        anObject.AddIconFile(iconName, AlfaIconType.Gallery);
                        string resUrl = AlfaRunTimeEnv.GetGalleryIconFullPath(iconName, AlfaIconType.Gallery);
                        return "<img src=\"" + resUrl + "\"></img>";
                    }
                    return "";
                case IndicatorReportType.Value:
                    return "";
            }
            return "";
        }

        /// <summary>
        /// Only real and integer values are converted; any other type keeps double.MinValue, so
        /// CreateGaugeTable returns an empty string. Only the Gauge report type draws a picture,
        /// and its maximum comes from the entry alone.
        /// </summary>
        public string GetAttributePicture(AlfaPresentationHtml anObject, ReportIndicator anInd, AlfaValue aVal)
        {
            double val = double.MinValue;
            if (aVal.Type == AlfaValueType.Real)
                val = (aVal as AlfaRealValue).Datum;
            if (aVal.Type == AlfaValueType.Integer)
                val = (aVal as AlfaIntValue).Datum;

            switch (anInd.ReportType)
            {
                case IndicatorReportType.Gauge:
                    double maxVal = anInd.MaxVal;
                    return CreateGaugeTable(val, maxVal);
            }
            return "";
        }

        /// <summary>
        /// Returns the type's maximum as is; double.MinValue means none is set, which later
        /// suppresses the gauge.
        /// </summary>
        private double GetIndicatorMaxValue(IndicatorType anIndType)
        {
            if (anIndType.MaxValue != double.MinValue)
                return anIndType.MaxValue;
            return double.MinValue;
        }

        /// <summary>
        /// Draws GaugeCount cells and fills each cell whose lower bound is below the value. With a
        /// maximum of 10, 5 cells and a value of 6, the step is 2 and the bounds are 0, 2, 4, 6 and
        /// 8, so 3 cells are filled and 2 are left empty. A missing value or maximum, or a cell
        /// count of zero or less, gives an empty string.
        /// </summary>
        private string CreateGaugeTable(double aVal, double aMaxValue)
        {
            if (aMaxValue == double.MinValue || aVal == double.MinValue || reportDef.GaugeCount <= 0)
                return "";
            double div = aMaxValue / reportDef.GaugeCount;

            StringBuilder sb = new StringBuilder();
            // Row height is the cell height plus the spacing above and below plus 2 for the
            // borders; with the defaults that is 12 + 4 + 2 = 18 pixels.
            int h = reportDef.GaugeHeight + reportDef.GaugeSpace * 2 + 2;

            sb.AppendLine("<table cellspacing=\"" + reportDef.GaugeSpace.ToString() + 
                "px\" cellpadding=\"0px\" style=\"font-size:1px;border-collapse: separate;border:0px; height: " + h.ToString() + "px;\">");
            sb.AppendLine(" <tr>");
            string borderHtml = ColorTranslator.ToHtml(reportDef.GaugeBorderColor);
            string backHtml = ColorTranslator.ToHtml(reportDef.GaugeBackColor);
            double from = 0;
            for (int i = 0; i < reportDef.GaugeCount; i++)
            {
                if (from < aVal)
                    sb.AppendLine("    <td style=\"border:Solid 1px " + borderHtml + "; width:" + reportDef.GaugeWidth.ToString() +
                        "px;background-color:" + backHtml + ";\">&#160;</td>");
                else
                    sb.AppendLine("    <td style=\"border:Solid 1px " + borderHtml + "; width:" + reportDef.GaugeWidth.ToString() + "px;\">&#160;</td>");
                from += div;
            }
            sb.AppendLine(" </tr>");
            sb.AppendLine("</table>");
            return sb.ToString();
        }

    }

    /// <summary>
    /// Holds the gauge appearance and the list of report entries. The defaults below apply to any
    /// attribute that is absent or fails to parse.
    /// </summary>
    public class ObjectIndicatorsHtmlReportDef
    {
        public ObjectIndicatorsHtmlReportDef()
            : base()
        {
        }

        private Color gaugeBackColor = Color.DarkGray;
        public Color GaugeBackColor
        {
            get { return gaugeBackColor; }
            set { gaugeBackColor = value; }
        }

        private Color gaugeBorderColor = Color.Black;
        public Color GaugeBorderColor
        {
            get { return gaugeBorderColor; }
            set { gaugeBorderColor = value; }
        }

        private int gaugeWidth = 12;
        public int GaugeWidth
        {
            get { return gaugeWidth; }
            set { gaugeWidth = value; }
        }

        private int gaugeHeight = 12;
        public int GaugeHeight
        {
            get { return gaugeHeight; }
            set { gaugeHeight = value; }
        }

        private int gaugeSpace = 2;
        public int GaugeSpace
        {
            get { return gaugeSpace; }
            set { gaugeSpace = value; }
        }

        private int gaugeCount = 5;
        public int GaugeCount
        {
            get { return gaugeCount; }
            set { gaugeCount = value; }
        }

        private ReportIndicatorArray indicators = new ReportIndicatorArray();
        public ReportIndicatorArray Indicators
        {
            get { return indicators; }
        }

        /// <summary>
        /// Whitespace-only input leaves the defaults. The text is written through a StreamWriter
        /// into a memory stream that is rewound before the XML reader reads it.
        /// </summary>
        public void ReadXml(string aStr)
        {
            if (aStr.Trim() == "")
                return;
            MemoryStream ms = null;
            StreamWriter sw = null;
            System.Xml.XmlTextReader xtr = null;
            try
            {
                ms = new MemoryStream();
                sw = new StreamWriter(ms);
                sw.Write(aStr);
                sw.Flush();
                ms.Position = 0;

                xtr = new System.Xml.XmlTextReader(ms);
                // Clearing the resolver stops the reader from loading external resources that the
                // XML refers to.
                xtr.XmlResolver = null;

                while (xtr.Read())
                {
                    switch (xtr.NodeType)
                    {
                        // Only an element named ReportDef is read into this definition; the first
                        // end element met at this level stops parsing.
                        case System.Xml.XmlNodeType.Element:
                            if (xtr.Name == "ReportDef")
                                ReadXml(xtr);
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                if (ms != null)
                    ms.Close();
                if (sw != null)
                    sw.Close();
                if (xtr != null)
                    xtr.Close();
            }

        }

        /// <summary>
        /// Expects the reader on the ReportDef element. Its attributes set the gauge fields, and a
        /// value that does not parse is ignored, keeping the previous value.
        /// </summary>
        public void ReadXml(System.Xml.XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "GaugeBackColor")
                    try { gaugeBackColor = ColorTranslator.FromHtml(reader.Value); }
                    catch { }
                else if (reader.Name == "GaugeBorderColor")
                    try { gaugeBorderColor = ColorTranslator.FromHtml(reader.Value); }
                    catch { }
                else if (reader.Name == "GaugeWidth")
                    try { gaugeWidth = System.Xml.XmlConvert.ToInt32(reader.Value); }
                    catch { }
                else if (reader.Name == "GaugeHeight")
                    try { gaugeHeight = System.Xml.XmlConvert.ToInt32(reader.Value); }
                    catch { }
                else if (reader.Name == "GaugeSpace")
                    try { gaugeSpace = System.Xml.XmlConvert.ToInt32(reader.Value); }
                    catch { }
                else if (reader.Name == "GaugeCount")
                    try { gaugeCount = System.Xml.XmlConvert.ToInt32(reader.Value); }
                    catch { }
            }

            reader.MoveToElement();
            // A self-closing ReportDef has no children, and reading on would consume nodes that
            // belong to the caller.
            if (reader.IsEmptyElement) // <item />
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element: // The node is an element.
                        // Each Indicator element is parsed by ReportIndicator and appended; other
                        // elements are ignored, and the first end element met ends the loop.
                        if (reader.Name == "Indicator")
                        {
                            ReportIndicator ri = new ReportIndicator();
                            ri.ReadXml(reader);
                            indicators.Add(ri);
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        return;
                }
            }
        }

    }

}
