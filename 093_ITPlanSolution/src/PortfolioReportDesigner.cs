/*
 * Holds the settings of a portfolio chart report and converts them to and from XML. The settings
 * include the data column names for position, power, image, tooltip, colour, labels, captions and
 * segments, plus three axis definitions, queries, background data and nested shape, connector and
 * label definitions. ReadXml(string) wraps the text in an XmlTextReader and passes the first
 * PortfolioReportDef element to ReadXml(XmlReader). That method reads the attributes into fields,
 * then reads each child element into a freshly built object. WriteXml emits the same attribute and
 * element names. PortfolioAxisDef stores one axis, and double.MinValue in its MinValue and
 * MaxValue means "not set", both in its properties and in its XML.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using QuanoLix;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
    public class PortfolioReportDef : IAlfaXmlSerializable
    {
        /// <summary>
        /// Element name that ReadXml(string) searches for and that WriteXml opens. XmlElementTag
        /// returns it for the IAlfaXmlSerializable contract.
        /// </summary>
        public const string XMLTAG = "PortfolioReportDef";

        /// <summary>
        /// These constants are the XML attribute names for the matching column fields in both
        /// ReadXml and WriteXml. They are not starting values: every column field starts as an
        /// empty string.
        /// </summary>
        public const string DefXValColumn = "XVALUE";
        public const string DefYValColumn = "YVALUE";
        public const string DefPValColumn = "PVALUE";
        public const string DefImageColumn = "IMAGE";
        public const string DefTooltipColumn = "TOOLTIP";

        public string XmlElementTag => XMLTAG;

        /// <summary>
        /// Written as an attribute only when it is neither null nor empty, so an unset caption
        /// column leaves no trace in the XML.
        /// </summary>
        public string PortfolioCaptionColumn { get; set; } = string.Empty;

        private string name = "";
        /// <summary>
        /// The three axes are created in the constructor and have no setters. Only ReadXml replaces
        /// them, each time it meets an XAxis, YAxis or PAxis child element.
        /// </summary>
        private PortfolioAxisDef xAxis;
        private PortfolioAxisDef yAxis;
        private PortfolioAxisDef pAxis;
        private bool bQuadrantLayout;
        /// <summary>
        /// ReadXml swaps in a new array when it reads the Quadrants attribute. QuadrantsDesign
        /// instead edits whichever array is current.
        /// </summary>
        private AlfaStrArray quadrants = new AlfaStrArray();
        /// <summary>
        /// ReadXml appends one ReportQueryDef per Query child and never clears the list, so reading
        /// twice into one instance doubles the queries. WriteXml casts every entry to
        /// ReportQueryDef, so only that type may be added through Queries.
        /// </summary>
        private NameableObjectArray queries = new NameableObjectArray();
        /// <summary>
        /// Always written, even when untouched, and replaced by a new object when a
        /// PortfolioConnectionsQuery child is read.
        /// </summary>
        private PortfolioConnectionsQueryDef connQuery = new PortfolioConnectionsQueryDef();
        private bool bAddPowerToTooltip = true;

        /// <summary>
        /// Default size of 500 by 400. An unparsable Width or Height attribute leaves the current
        /// value in place.
        /// </summary>
        private int width = 500;
        private int height = 400;

        /// <summary>
        /// Column names use the empty string to mean "not mapped". WriteXml skips the attribute for
        /// any empty name, so reading such XML keeps "".
        /// </summary>
        private string xValColumn = "";
        private string yValColumn = "";
        private string pValColumn = "";
        private string imageColumn = "";

        private string colorColumn = "";
        private string transparencyColumn = "";
        private string boundarywidthColumn = "";

        private string viewColumn = "";

        private string tooltipColumn = "";

        private string xCaptionColumn = "";
        private string yCaptionColumn = "";
        private string pCaptionColumn = "";

        private string pSemValColumn = "";

        private string xAxisSegColumn = "";
        private string yAxisSegColumn = "";
        private string pAxisSegColumn = "";

        private string legendGroupColumn = "";

        private string legendTextColumn = "";

        private string labelTextColumn = "";
        private string labelForeColorColumn = "";
        private string labelBackgroundColorColumn = "";
        private string labelBorderColorColumn = "";
        private string labelConnectionColorColumn = "";
        private string labelHeightColumn = "";

        /// <summary>
        /// Standard is the default. Only a non-Standard type causes ReportType, the background
        /// attributes and DefBackColor to be written.
        /// </summary>
        private PortfolioReportType reportType = PortfolioReportType.Standard;

        /// <summary>
        /// Type and Orientation are also exposed through BackgroundDesign and
        /// BackgroundOrientation. Captions is saved as the SerieCaptions attribute, and Range as
        /// ColorRange child elements.
        /// </summary>
        private BackgroundPortfolioInfo backInfo = new BackgroundPortfolioInfo();
        /// <summary>
        /// Color.Empty stands for "no default colour", and WriteXml omits DefBackColor in that
        /// case.
        /// </summary>
        private Color defaultBackColor = Color.Empty;

        private PortfolioShapeSourceDef shapeSourceDef = new PortfolioShapeSourceDef();
        private PortfolioReportConnectorsDef connectorsDef = new PortfolioReportConnectorsDef();
        private PortfolioReportLabelDef labelDef = new PortfolioReportLabelDef();
          
        /// <summary>
        /// Always written in HTML colour form. An attribute that fails to convert back leaves this
        /// Gray default.
        /// </summary>
        public System.Drawing.Color SelectionOutlineColor {get; set;} = System.Drawing.Color.Gray;
           
        /// <summary>
        /// Default outline width of 5. ReadXml keeps the current value when the attribute is
        /// negative or not a number.
        /// </summary>
        public double SelectionOutlineWidth { get; set; } = 5;

        /// <summary>
        /// The tags given here become the axis element names in WriteXml and must match the names
        /// ReadXml dispatches on.
        /// </summary>
        public PortfolioReportDef()
        {
            xAxis = new PortfolioAxisDef("XAxis");
            yAxis = new PortfolioAxisDef("YAxis");
            pAxis = new PortfolioAxisDef("PAxis");
        }

           /// <summary>
           /// Stays non-null unless a caller assigns null. WriteXml calls WriteXml on it without
           /// checking.
           /// </summary>
           public PortfolioConnectionsQueryDef ConnectionQuery
        {
            get {return connQuery;}
            set { connQuery = value; }
        }
        public PortfolioShapeSourceDef ShapeSourceDef
        {
            get { return shapeSourceDef; }
            set { shapeSourceDef = value; }
        }

        public PortfolioReportConnectorsDef ConnectorsDef
        {
            get { return connectorsDef; }
            set { connectorsDef = value; }
        }

        public PortfolioReportLabelDef LabelDef
        {
            get { return labelDef; }
            set { labelDef = value; }
        }

        /// <summary>
        /// Forwards to backInfo, so after BackInfo is replaced these accessors read and write the
        /// new object.
        /// </summary>
        public BackgroundPortfolioType BackgroundDesign
        {
            get { return backInfo.Type; }
            set { backInfo.Type = value;}
        }

        public BackgroundPortfolioOrientation BackgroundOrientation
        {
            get { return backInfo.Orientation; }
            set { backInfo.Orientation = value; }
        }

        public BackgroundPortfolioInfo BackInfo
        {
            get { return backInfo; }
            set { backInfo = value;}
        }

        public Color DefaultBackColor
        {
            get { return defaultBackColor; }
            set { defaultBackColor = value; }
        }

        public PortfolioReportType ReportType
        {
            get {return reportType;}
            set
            {
                reportType = value;
            }
        }

        public int Width
        {
            get {return width;}
            set {width = value;}
        }

        public int Height
        {
            get {return height;}
            set {height = value;}
        }

        public string Name
        {
            get {return name;}
            set
            {
                name = value;
            }
        }

           
        /// <summary>
        /// Read-only: a new axis arrives only through ReadXml. Callers holding the old reference
        /// will not see that replacement.
        /// </summary>
        public PortfolioAxisDef XAxis
        {
            get {return xAxis;}
        }

        public PortfolioAxisDef YAxis
        {
            get {return yAxis;}
        }
        public PortfolioAxisDef PAxis
        {
            get {return pAxis;}
        }

        // layout using quadrants show only pins and quadrant segment for selected quadrant
        public bool QuadrantLayout
        {
            // Saved as "true" or "false" through XmlConvert. Any other text on read keeps the
            // current value.
            get {return bQuadrantLayout;}
            set {bQuadrantLayout = value;}
        }

        // Adds caption of power axis to tooltip
        public bool AddPowerToTooltip
        {
            // Defaults to true and is always written, so a saved file carries its explicit value.
            get { return bAddPowerToTooltip; }
            set { bAddPowerToTooltip = value; }
        }

        /// <summary>
        /// Assigning replaces the array object. WriteXml writes the Quadrants attribute only when
        /// the array has at least one entry.
        /// </summary>
        public AlfaStrArray Quadrants
        {
            get { return quadrants; }
            set
            {
                quadrants = value;
            }
        }

        /// <summary>
        /// No setter. Entries come from ReadXml or from callers adding to the returned list.
        /// </summary>
        public NameableObjectArray Queries
        {
            get { return queries; }
        }

        public string XValColumn
        {
            get {return xValColumn;}
            set {xValColumn = value;}
        }
        public string YValColumn
        {
            get {return yValColumn;}
            set {yValColumn = value;}
        }
        public string PValColumn
        {
            get {return pValColumn;}
            set {pValColumn = value;}
        }

        public string ImageColumn
        {
            get {return imageColumn;}
            set {imageColumn = value;}
        }

        public string TooltipColumn
        {
            get {return tooltipColumn;}
            set {tooltipColumn = value;}
        }

        public string ColorColumn
        {
            get {return colorColumn;}
            set {colorColumn = value;}
        }

        public string TransparencyColumn
        {
            get {return transparencyColumn;}
            set {transparencyColumn = value;}
        }

        public string BoundarywidthColumn
        {
            get {return boundarywidthColumn;}
            set {boundarywidthColumn = value;}
        }

        public string LegendGroupColumn
        {
            get {return legendGroupColumn;}
            set {legendGroupColumn = value;}
        }      
        
        public string LegendTextColumn
        {
            get {return legendTextColumn;}
            set {legendTextColumn = value;}
        }      

        public string LabelTextColumn
        {
            get {return labelTextColumn;}
            set {labelTextColumn = value;}
        }

        public string LabelForeColorColumn
        {
            get {return labelForeColorColumn;}
            set {labelForeColorColumn = value;}
        }

        public string LabelBackgroundColorColumn
        {
            get {return labelBackgroundColorColumn;}
            set {labelBackgroundColorColumn = value;}
        }

        public string LabelBorderColorColumn
        {
            get {return labelBorderColorColumn;}
            set {labelBorderColorColumn = value;}
        }

        public string LabelConnectionColorColumn
        {
            get {return labelConnectionColorColumn;}
            set {labelConnectionColorColumn = value;}
        }

        public string LabelHeightColumn
        {
            get {return labelHeightColumn;}
            set {labelHeightColumn = value;}
        }

        public string ViewColumn
        {
            get {return viewColumn;}
            set {viewColumn = value;}
        }

        public string XCaptionColumn
        {
            get {return xCaptionColumn;}
            set {xCaptionColumn = value;}
        }

        public string YCaptionColumn
        {
            get {return yCaptionColumn;}
            set {yCaptionColumn = value;}
        }

        public string PCaptionColumn
        {
            get {return pCaptionColumn;}
            set {pCaptionColumn = value;}
        }

        public string PSemValColumn
        {
            get {return pSemValColumn;}
            set {pSemValColumn = value;}
        }

        public string XAxisSegColumn
        {
            get {return xAxisSegColumn;}
            set {xAxisSegColumn = value;}
        }

        public string YAxisSegColumn
        {
            get {return yAxisSegColumn;}
            set {yAxisSegColumn = value;}
        }

        public string PAxisSegColumn
        {
            get {return pAxisSegColumn;}
            set {pAxisSegColumn = value;}
        }

        /// <summary>
        /// Uses the same text form that WriteXml stores in the Quadrants attribute, but it fills
        /// the existing array instead of creating a new one.
        /// </summary>
        public string QuadrantsDesign
        {
            get {return quadrants.ToText(); }
            set { quadrants.SetFromText(value); }
        }

        public void ReadXml(string aDef)
        {
            // An empty definition returns with every field unchanged. A null string passes this
            // check and reaches the StringReader constructor, which throws ArgumentNullException.
            if(aDef=="")
                return;

            // Both readers are declared outside the try so that the finally block can close
            // whichever ones were created.
            System.Xml.XmlTextReader reader = null;
            System.IO.StringReader stringReader = null;

            try
            {
                stringReader = new System.IO.StringReader(aDef);
                reader = new XmlTextReader(stringReader);

                // Non-matching elements are skipped, so the report can be nested inside another
                // root. The first matching element is handed to the overload, which reads up to
                // that element's own end tag.
                while (reader.Read()) 
                {
                    switch (reader.NodeType) 
                    {
                        case XmlNodeType.Element: 
                            if(reader.Name==XMLTAG)
                                ReadXml(reader);
                            break;
                        // The first end tag this loop sees ends the read. For a PortfolioReportDef
                        // root, the overload has already consumed the end tag, and the loop
                        // reaches end of input.
                        case XmlNodeType.EndElement: 
                            return;
                    }
                }
            }
            finally
            {
                // Closing runs whether parsing succeeds or throws, for example on malformed XML,
                // and the exception still propagates to the caller.
                if(stringReader != null)
                    stringReader.Close();
                if(reader != null)
                    reader.Close();
            }
        }
        /// <summary>
        /// The reader must be positioned on the PortfolioReportDef element. Attributes that are
        /// absent or fail to parse leave the current field values, so reading into a used instance
        /// merges rather than resets.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Attribute names are compared with ordinal, case-sensitive equality, so they must
            // match WriteXml exactly. Unknown attributes are ignored.
            for(int i=0;i<reader.AttributeCount;i++)
            {
                reader.MoveToAttribute(i);
                if(reader.Name=="ReportType")
                {
                    PortfolioReportType rType;
                    // Enum.TryParse without the ignoreCase flag is case-sensitive and also accepts
                    // numeric text, so "1" is accepted even when 1 has no named member. On failure
                    // the current type is kept.
                    if(Enum.TryParse(reader.Value, out rType))
                        reportType = rType;
                }
                else if (reader.Name == "BackgroundDesign")
                {
                    BackgroundPortfolioType bkType;
                    if (Enum.TryParse(reader.Value, out bkType))
                        backInfo.Type = bkType;
                }
                else if (reader.Name == "BackgroundOrientation")
                {
                    BackgroundPortfolioOrientation bkOri;
                    if (Enum.TryParse(reader.Value, out bkOri))
                        backInfo.Orientation = bkOri;
                }
                else if (reader.Name == "DefBackColor")
                {
                    try
                    {
                        // Any conversion failure is swallowed, and the previous colour,
                        // Color.Empty by default, is kept.
                        defaultBackColor = AlfaCore.AlfaColorTranslator.FromHtml(reader.Value);
                    }
                    catch { }
                }
                else if(reader.Name=="Width")
                {
                    try
                    {
                        // XmlConvert expects invariant integer text: "640" sets the width, but
                        // "640.0" or "640px" throws and the width stays 500.
                        width = XmlConvert.ToInt32(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if(reader.Name=="Height")
                {
                    try
                    {
                        height = XmlConvert.ToInt32(reader.Value);
                    }
                    catch { }
                }
                else if (reader.Name == "PortfolioCaptionColumn")
                {
                    // Taken as written. An empty attribute sets an empty name, which WriteXml then
                    // omits.
                    PortfolioCaptionColumn = reader.Value;
                }
                else if(reader.Name=="QuadrantLayout")
                {
                    try
                    {
                        // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0"
                        // (surrounding whitespace is allowed). "True" throws, and the current flag
                        // is kept.
                        bQuadrantLayout = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch { }
                }       
                else if (reader.Name == "Quadrants")
                {
                    // A new array is filled here, so any array a caller obtained earlier through
                    // Quadrants is left unchanged.
                    quadrants = new AlfaStrArray();
                    quadrants.SetFromText(reader.Value);
                }       
                else if (reader.Name == "AddPowerToTooltip")
                {
                    try
                    {
                        bAddPowerToTooltip = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch { }
                }
                else if(reader.Name== DefXValColumn)
                {
                    // Column attributes are copied verbatim and may arrive in any order. A name
                    // that repeats overwrites the earlier value.
                    xValColumn = reader.Value;
                }
                else if(reader.Name== DefYValColumn)
                {
                    yValColumn = reader.Value;
                }
                else if(reader.Name== DefPValColumn)
                {
                    pValColumn = reader.Value;
                }
                else if(reader.Name==DefImageColumn)
                {
                    imageColumn = reader.Value;
                }
                else if(reader.Name==DefTooltipColumn)
                {
                    tooltipColumn = reader.Value;
                }
                else if(reader.Name=="COLOR")
                {
                    // Some column attributes use upper-case names such as COLOR, VIEW and
                    // XCAPTION. The writer must use the identical spelling, or the value is lost
                    // on reload.
                    colorColumn = reader.Value;
                }
                else if(reader.Name=="TransparencyColumn")
                {
                    transparencyColumn = reader.Value;
                }
                else if(reader.Name=="BoundarywidthColumn")
                {
                    boundarywidthColumn = reader.Value;
                }
                else if(reader.Name=="LegendGroupColumn")
                {
                    legendGroupColumn = reader.Value;
                }
                else if(reader.Name=="LegendTextColumn")
                {
                    legendTextColumn = reader.Value;
                }
                else if(reader.Name=="LabelTextColumn")
                {
                    labelTextColumn = reader.Value;
                }
                else if(reader.Name=="LabelForeColorColumn")
                {
                    labelForeColorColumn = reader.Value;
                }
                else if(reader.Name=="LabelBackgroundColorColumn")
                {
                    labelBackgroundColorColumn = reader.Value;
                }
                else if(reader.Name=="LabelBorderColorColumn")
                {
                    labelBorderColorColumn = reader.Value;
                }
                else if(reader.Name=="LabelConnectionColorColumn")
                {
                    labelConnectionColorColumn = reader.Value;
                }
                else if(reader.Name=="LabelHeightColumn")
                {
                    labelHeightColumn = reader.Value;
                }
                else if(reader.Name=="VIEW")
                {
                    viewColumn = reader.Value;
                }
                else if(reader.Name=="XCAPTION")
                {
                    xCaptionColumn = reader.Value;
                }
                else if(reader.Name=="YCAPTION")
                {
                    yCaptionColumn = reader.Value;
                }
                else if(reader.Name=="PCAPTION")
                {
                    pCaptionColumn = reader.Value;
                }
                else if(reader.Name=="PSEMVAL")
                {
                    pSemValColumn = reader.Value;
                }
                else if(reader.Name=="XAXISSEG")
                {
                    xAxisSegColumn = reader.Value;
                }
                else if(reader.Name=="YAXISSEG")
                {
                    yAxisSegColumn = reader.Value;
                }
                else if(reader.Name=="PAXISSEG")
                {
                    pAxisSegColumn = reader.Value;
                }
                else if (reader.Name == "SerieCaptions")
                {
                    try
                    {
                        // The captions text is parsed into the existing Captions object. A parse
                        // failure is swallowed, and whatever was set before it failed remains.
                        backInfo.Captions.SetFromText(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if(reader.Name== "SelectionOutlineColor")
                {
                   try
                   {
                        // The colour is converted into a local first, so a failed conversion
                        // leaves SelectionOutlineColor unchanged.
                        Color col = AlfaCore.AlfaColorTranslator.FromHtml(reader.Value);
                        this.SelectionOutlineColor = col;
                   }
                   catch
                   { }
                }
                else if (reader.Name == "SelectionOutlineWidth")
                {
                    // Parsed with the invariant culture to match the XmlConvert text the writer
                    // produces, whatever the current culture's decimal separator is.
                    // A negative width is ignored and the old value is kept.
                    if (double.TryParse( reader.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double dv))
                    {
                        // Zero passes this check, so a width of 0 is kept.
                        if(dv >=0)
                            this.SelectionOutlineWidth = dv;
                    }
                }
            }
            // MoveToElement returns from the last attribute to the element so that IsEmptyElement
            // describes the element. A self-closing report has no child nodes and no end tag, so
            // reading on would run into the parent's content.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            // Each recognised child element is read into a new object, which is assigned only
            // after its ReadXml returns. An exception therefore leaves the previous object in
            // place.
            while (reader.Read()) 
            {
                switch (reader.NodeType) 
                {
                    case XmlNodeType.Element: 
                        // The new axis gets its element name from this code, because
                        // PortfolioAxisDef.ReadXml never reads a type from the XML.
                        if(reader.Name=="XAxis")
                        {
                            PortfolioAxisDef axis = new PortfolioAxisDef("XAxis");
                            axis.ReadXml(reader);
                            xAxis = axis;
                        }
                        else if(reader.Name=="YAxis")
                        {
                            PortfolioAxisDef axis = new PortfolioAxisDef("YAxis");
                            axis.ReadXml(reader);
                            yAxis = axis;
                        }
                        else if(reader.Name=="PAxis")
                        {
                            PortfolioAxisDef axis = new PortfolioAxisDef("PAxis");
                            axis.ReadXml(reader);
                            pAxis = axis;
                        }
                        else if(reader.Name=="Query")
                        {
                            // Query children and ColorRange children are appended, never replacing
                            // earlier entries.
                            ReportQueryDef query = new ReportQueryDef();
                            query.ReadXml(reader);
                            queries.Add(query);
                        }
                        else if(reader.Name=="PortfolioConnectionsQuery")
                        {
                            PortfolioConnectionsQueryDef query = new PortfolioConnectionsQueryDef();
                            query.ReadXml(reader);
                            connQuery = query;
                        }
                        else if(reader.Name=="ColorRange")
                        {
                            // Each ColorRange child adds one entry to backInfo.Range, in document
                            // order. WriteXml writes them back in the same order.
                            ChartColorRange range = new ChartColorRange();
                            range.ReadXml(reader);
                            backInfo.Range.Add(range);
                        }
                        else if (reader.Name == "PortfolioShapeSourceDef")
                        {
                            // Shape source, connectors and label definitions each replace the
                            // whole current object through their property setters.
                            var def = new PortfolioShapeSourceDef();
                            def.ReadXml(reader);
                            this.ShapeSourceDef = def;
                        }
                        else if (reader.Name == "PortfolioReportConnectorsDef")
                        {
                            var def = new PortfolioReportConnectorsDef();
                            def.ReadXml(reader);
                            this.ConnectorsDef = def;
                        }
                        else if (reader.Name == "PortfolioReportLabelDef")
                        {
                            var def = new PortfolioReportLabelDef();
                            def.ReadXml(reader);
                            this.LabelDef = def;
                        }
                        // Unrecognised elements fall through to here without being consumed as a
                        // unit, so their own children are seen by this loop.
                        break;
                    case XmlNodeType.EndElement: 
                        // Any end tag returns. This relies on each recognised child consuming its
                        // own end tag, and an unrecognised child's end tag also stops the read.
                        return;
                }
            }
        }

        /// <summary>
        /// Writes one PortfolioReportDef element: first the attributes, then the axes, shape
        /// source, connectors, label, connection query, queries and colour ranges. ReadXml matches
        /// children by name, so this order is not required for reading.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            // For a Standard report, the background type, orientation and default colour are not
            // saved. Reloading then keeps the defaults, even if those values had been changed.
            if (this.reportType != PortfolioReportType.Standard)
            {
                writer.WriteAttributeString("ReportType", this.reportType.ToString());
                writer.WriteAttributeString("BackgroundDesign", this.backInfo.Type.ToString());
                writer.WriteAttributeString("BackgroundOrientation", this.backInfo.Orientation.ToString());
                // DefBackColor is left out for Color.Empty, which is also the reader's default, so
                // the reload result is the same.
                if (this.defaultBackColor != Color.Empty)
                {
                    writer.WriteAttributeString("DefBackColor", AlfaCore.AlfaColorTranslator.ToHtml(this.defaultBackColor));
                }
            }

            // Width and Height are always written in invariant form, such as "500", which the
            // reader's XmlConvert.ToInt32 accepts.
            writer.WriteAttributeString("Width", XmlConvert.ToString(width));
            writer.WriteAttributeString("Height", XmlConvert.ToString(height));

            if(!string.IsNullOrEmpty(this.PortfolioCaptionColumn))
            {
                writer.WriteAttributeString("PortfolioCaptionColumn", this.PortfolioCaptionColumn);
            }

            // XmlConvert writes "true" or "false", the forms that XmlConvert.ToBoolean reads back.
            writer.WriteAttributeString("QuadrantLayout", XmlConvert.ToString(bQuadrantLayout));

            // An empty quadrant list writes no attribute, and the reader then keeps its current
            // array.
            if(quadrants.Count > 0)
                writer.WriteAttributeString("Quadrants", quadrants.ToText());

            writer.WriteAttributeString("AddPowerToTooltip", XmlConvert.ToString(bAddPowerToTooltip));

            // A column is written only when its name is not the empty string, and the attribute
            // name matches the one ReadXml tests for.
            if (xValColumn != "")
                writer.WriteAttributeString(DefXValColumn, xValColumn);

            if (yValColumn != "")
                writer.WriteAttributeString(DefYValColumn, yValColumn);

            if (pValColumn != "")
                writer.WriteAttributeString(DefPValColumn, pValColumn);

            if (imageColumn != "") 
                writer.WriteAttributeString(DefImageColumn, imageColumn);

            if (tooltipColumn != "")
                writer.WriteAttributeString(DefTooltipColumn, tooltipColumn);

            if (colorColumn != "")
                writer.WriteAttributeString("COLOR", colorColumn);

            if (transparencyColumn != "")
                writer.WriteAttributeString("TransparencyColumn", transparencyColumn);

            if (boundarywidthColumn != "")
                writer.WriteAttributeString("BoundarywidthColumn", boundarywidthColumn);

            if (legendGroupColumn != "")
                writer.WriteAttributeString("LegendGroupColumn", legendGroupColumn);

            if (legendTextColumn != "")
                writer.WriteAttributeString("LegendTextColumn", legendTextColumn);

            if (labelTextColumn != "")
                writer.WriteAttributeString("LabelTextColumn", labelTextColumn);

            if (labelForeColorColumn != "")
                writer.WriteAttributeString("LabelForeColorColumn", labelForeColorColumn);

            if (labelBackgroundColorColumn != "")
                writer.WriteAttributeString("LabelBackgroundColorColumn", labelBackgroundColorColumn);

            if (labelBorderColorColumn != "")
                writer.WriteAttributeString("LabelBorderColorColumn", labelBorderColorColumn);

            if (labelConnectionColorColumn != "")
                writer.WriteAttributeString("LabelConnectionColorColumn", labelConnectionColorColumn);

            if (labelHeightColumn != "")
                writer.WriteAttributeString("LabelHeightColumn", labelHeightColumn);

            if (viewColumn != "")
                writer.WriteAttributeString("VIEW", viewColumn);

            if (xCaptionColumn != "")
                writer.WriteAttributeString("XCAPTION", xCaptionColumn);

            if (yCaptionColumn != "")
                writer.WriteAttributeString("YCAPTION", yCaptionColumn);

            if (pCaptionColumn != "")
                writer.WriteAttributeString("PCAPTION", pCaptionColumn);

            if (pSemValColumn != "")
                writer.WriteAttributeString("PSEMVAL", pSemValColumn);

            if (xAxisSegColumn != "")
                writer.WriteAttributeString("XAXISSEG", xAxisSegColumn);

            if (yAxisSegColumn != "")
                writer.WriteAttributeString("YAXISSEG", yAxisSegColumn);

            if (pAxisSegColumn != "")
                writer.WriteAttributeString("PAXISSEG", pAxisSegColumn);

            // Both selection attributes are always written. XmlConvert uses invariant text (5
            // gives "5", 2.5 gives "2.5"), which matches the invariant-culture parse in ReadXml.
            writer.WriteAttributeString("SelectionOutlineColor", AlfaCore.AlfaColorTranslator.ToHtml(this.SelectionOutlineColor));
            writer.WriteAttributeString("SelectionOutlineWidth", XmlConvert.ToString(this.SelectionOutlineWidth));

            // SerieCaptions is written only when the captions' text form is non-empty.
            var bkCaptDesign = this.backInfo.Captions.ToText();
            if(bkCaptDesign != "")
            {
                writer.WriteAttributeString("SerieCaptions", bkCaptDesign);
            }

            // Each axis writes an element named after its Type. An axis whose Type differs from
            // XAxis, YAxis or PAxis would be skipped by ReadXml on reload.
            xAxis.WriteXml(writer);
            yAxis.WriteXml(writer);
            pAxis.WriteXml(writer);

            // The nested definitions are written unconditionally, so none of them may be null at
            // this point.
            this.ShapeSourceDef.WriteXml(writer);
            this.ConnectorsDef.WriteXml(writer);
            this.LabelDef.WriteXml(writer);

            this.ConnectionQuery.WriteXml(writer);

            // The cast throws InvalidCastException for any entry that is not a ReportQueryDef.
            for (int i = 0; i < queries.Count; i++)
                ((ReportQueryDef)queries[i]).WriteXml(writer);

            // Ranges are written in list order and re-added in that order by ReadXml.
            for(int i=0;i<backInfo.Range.Count;i++)
            {
                backInfo.Range[i].WriteXml(writer);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Describes one chart axis. Its Type is both the XML element name and the key used for the
    /// display names, and Design properties expose its limits as editable text.
    /// </summary>
    public class PortfolioAxisDef
    {
        public const string XAxis_XMLTAG = "XAxis";
        public const string YAxis_XMLTAG = "YAxis";
        public const string PAxis_XMLTAG = "PAxis";

        private string caption = "";
        private AlfaStrArray segNames  = new AlfaStrArray();
        /// <summary>
        /// double.MinValue marks an unset limit for both minimum and maximum. A real limit equal to
        /// double.MinValue is therefore indistinguishable from "unset" and is dropped on write.
        /// </summary>
        private double minValue = double.MinValue;
        private double maxValue = double.MinValue;

        /// <summary>
        /// Used as the XML element name in WriteXml. The parameterless constructor keeps "XAxis".
        /// </summary>
        private string type = "XAxis";


        public PortfolioAxisDef()
        {
        }


        public PortfolioAxisDef(string aType)
        {
            type = aType;
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        public string Caption
        {
            get {return caption;}
            set {caption = value;}
        }
        public AlfaStrArray SegNames
        {
            get {return segNames;}
            set {segNames = value;}
        }
        public double MinValue
        {
            get {return minValue;}
            set {minValue = value;}
        }
        public double MaxValue
        {
            get {return maxValue;}
            set {maxValue = value;}
        }
        /// <summary>
        /// SegNamesDesign and BubbleSizeLegendDesign both read and write the same segNames array.
        /// </summary>
        public string SegNamesDesign
        {
            get {return segNames.ToText(); }
            set { segNames.SetFromText(value); }
        }
        public string BubbleSizeLegendDesign
        {
            get {return segNames.ToText(); }
            set { segNames.SetFromText(value); }
        }
        /// <summary>
        /// Converts with the current culture, unlike the invariant XML form. With a comma decimal
        /// separator, 1.5 shows as "1,5". The empty string maps to the unset marker, and other
        /// unparsable text makes Double.Parse throw FormatException.
        /// </summary>
        public string MinValueDesign
        {
            get
            {
                if(minValue==double.MinValue)
                    return "";
                return minValue.ToString();
            }
            set
            {
                if(value=="")
                    minValue = double.MinValue;
                else
                    minValue = System.Double.Parse(value);
            }
        }
        /// <summary>
        /// Same rules as MinValueDesign: "" clears to double.MinValue, and any other text must
        /// parse in the current culture.
        /// </summary>
        public string MaxValueDesign
        {
            get
            {
                if(maxValue==double.MinValue)
                    return "";
                return maxValue.ToString();
            }
            set
            {
                if(value=="")
                    maxValue = double.MinValue;
                else
                    maxValue = System.Double.Parse(value);
            }
        }

        /// <summary>
        /// Reads the axis attributes only. Type stays as the caller constructed it, and failed
        /// numeric parses keep the previous limits.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            for(int i=0;i<reader.AttributeCount;i++)
            {
                reader.MoveToAttribute(i);
                if(reader.Name=="Caption")
                {
                    caption = reader.Value;
                }
                else if(reader.Name=="SegNames")
                {
                    // A new array replaces segNames, so an array a caller fetched earlier is left
                    // unchanged.
                    segNames = new AlfaStrArray();
                    segNames.SetFromText(reader.Value);
                }
                else if(reader.Name=="MinValue")
                {
                    try
                    {
                        minValue = System.Xml.XmlConvert.ToDouble(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if(reader.Name=="MaxValue")
                {
                    try
                    {
                        maxValue = System.Xml.XmlConvert.ToDouble(reader.Value);
                    }
                    catch
                    {
                    }
                }
            }
            // For a self-closing axis element there is no end tag, so the method must return here
            // instead of reading on.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            // Child content is skipped up to the first end tag. For an axis with no nested
            // elements, that is the axis's own end tag.
            while (reader.Read()) 
            {
                switch (reader.NodeType) 
                {
                    case System.Xml.XmlNodeType.EndElement: 
                        return;
                }
            }
        }

        /// <summary>
        /// Empty values are omitted: an empty caption, no segment names, or limits still at
        /// double.MinValue. A default axis writes an element with no attributes, and reading it
        /// back keeps the same defaults.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(type);

            if(!string.IsNullOrEmpty(caption))
                writer.WriteAttributeString("Caption", caption);
            if(segNames.Count > 0)
                writer.WriteAttributeString("SegNames", segNames.ToText());
            if(minValue!=double.MinValue)
                writer.WriteAttributeString("MinValue", XmlConvert.ToString(minValue));
            if(maxValue!=double.MinValue)
                writer.WriteAttributeString("MaxValue", XmlConvert.ToString(maxValue));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Maps the three known tags to display names and returns any other type unchanged. The
        /// setter ignores assigned values.
        /// </summary>
        public string DesignType
        {
            get
            {
                string ret = type;
                switch (type) {
                    case XAxis_XMLTAG:
                        ret = "X Axis";
                        break;
                    case YAxis_XMLTAG:
                        ret = "Y Axis";
                        break;
                    case PAxis_XMLTAG:
                        ret = "Power Axis";
                        break;
                }
                return ret;
            }
            set {}
        }

        /// <summary>
        /// Builds a display label from the type and caption. For example, type "PAxis" with caption
        /// "Budget" gives "Power Axis : Budget", and an empty caption gives "Power Axis".
        /// </summary>
        public string ToDesignString()
        {
            string ret = type;
            switch(type) {
                case XAxis_XMLTAG: 
                    ret = "X Axis";
                    break;
                case YAxis_XMLTAG: 
                    ret = "Y Axis";
                    break;
                case PAxis_XMLTAG: 
                    ret = "Power Axis";
                    break;
            }

            if(caption!="")
                ret += " : "+caption;
            return ret;
        }
    }
}
