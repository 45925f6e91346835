/*
 * Holds the settings of a business chart report (chart type, query, column choices, titles, size,
 * colors and axis limits) and moves them to and from one XML element whose attributes mirror the
 * fields. GetDefAsString runs WriteXml into a UTF-8 memory stream and returns the text.
 * ReadXml(string) passes the matching element to a private reader, which sets fields from
 * attributes, fixes undersized dimensions, remaps the old Stacked flag, and then reads the nested
 * column and query elements. Several settings use double.MinValue, null or Color.Empty to mean
 * "unset"; the design-time string properties show these as empty text and WriteXml leaves them
 * out. Check enforces column rules per chart type, and the nested EligibleColumnsCollections sorts
 * query columns into per-role lists by their affinity flags.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using QuanoLix;
using PrideRen;
using QuanoLix.Utilities;
using static PrideRen.AlfaBarchartGraphics;
using static PrideRen.AlfaCombinationchartBusinessGraphic;
using AlfaCore;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using static PrideRen.AlfaCombinationchartSerie;

namespace ITPlanSolution
{
	/// <summary>
	/// Helper class for passing BusinessChart report definition
	/// </summary>
	public class BusinessChartReportDef
	{

		/// <summary>
		/// Element name that WriteXml emits and that both ReadXml overloads match, to find the
		/// start of a definition and to stop at its end tag. Changing it means stored definitions
		/// are no longer found.
		/// </summary>
		public const string XMLTAG = "BusinessChartReportDef";
		/// <summary>
		/// Extra choice that EligibleColumnsCollections.Initialize places in the Ref list after the
		/// empty entry, so a row reference can be picked even though no query column has that name.
		/// </summary>
		public const string RowRefPseudoColName = "Row Reference";
		/// <summary>
		/// Stays BarChart when the bgType attribute is missing or Enum.TryParse rejects its value.
		/// </summary>
		private BusinessChartReportType bgType = BusinessChartReportType.BarChart;
		private string query = "";
		private string queryInstructions = "";
		/// <summary>
		/// The series and X fields hold column names joined by '|', which the Check methods split.
		/// yCol is checked as one name. They are protected so that an override of CheckUniformChart
		/// in a derived class can read them.
		/// </summary>
		protected string serieCols = "";
		protected string xCols = "";
		protected string yCol = "";
		private string refCol = "";
		private string colorCol = "";
		private string viewCol = "";
		private string title = "";
		private string xTitle = "";
		private string yTitle = "";
		/// <summary>
		/// Starts at -1 and WriteXml always writes it. ReadXml keeps the current value when the
		/// attribute is not a valid Int32.
		/// </summary>
		private int maxSeriesCount = -1;
		private bool bStacked = false;
		private bool bVertical = true;
		/// <summary>
		/// The width and height defaults equal DefaultChartWidth and DefaultChartHeight, so a new
		/// object already passes NormalizeChartDimensions.
		/// </summary>
		private int width = 500;
		private int height = 400;
		private string xFormat = "";
		private bool bDefaultSorting = true;
		private bool bAscSortingDW = false;
		private bool bValueTagVertical = false;
		private bool bHideValueLabels = false;
		private bool bShowTotalDWB = true;
		private LabelOrientation labelOrientation = LabelOrientation.Auto;
		private string sumCol = "";
		private bool bShowConnectors = true;
		/// <summary>
		/// Color.Empty means "no color chosen". WriteXml omits each color attribute whose field
		/// still equals Color.Empty, so reading that XML back leaves the color as it was.
		/// </summary>
		private Color connectorColor = Color.Empty;
		private Color positiveColor = Color.Empty;
		private Color negativeColor = Color.Empty;
		private int pieBorderThickness = 1;
		private Color pieBorderColor = Color.Empty;
		private Color valueTagColor = Color.Empty;
		/// <summary>
		/// double.MinValue marks an axis limit as unset. WriteXml skips the attribute and the
		/// design properties show an empty string. Min and max share this marker, so a real limit
		/// of exactly double.MinValue cannot be kept.
		/// </summary>
		private double yAxisMinValue = double.MinValue;
		private double yAxisMaxValue = double.MinValue;
		/// <summary>
		/// A zero radius is the unset value. WriteXml writes PieRadius and DoughnutRadius only when
		/// they are non-zero.
		/// </summary>
		private int pieRadius = 0;
		private int doughnutRadius = 0;
		private bool bShowPercentValues = false;
		private string totalUnitOfMeasure = "";
		private string totalPrefix = "";
		private string totalSuffix = "";
		/// <summary>
		/// Written on every save, so a stored definition always carries an explicit decimal count.
		/// </summary>
		private int decimals = 2;
		private bool bShowLegend = true;
		private bool bShowTooltip = true;
		private string numberPrefix = "";

		#region Common consts

		/// <summary>
		/// A size below its minimum is replaced by the default, not raised to the minimum. For
		/// example, a width of 80 becomes 500, not 100. ReadXml and NormalizeChartDimensions apply
		/// this rule, while ValidateWidth and ValidateHeight throw instead.
		/// </summary>
		private const int MinChartWidth = 100;
		private const int DefaultChartWidth = 500;
		private const int MinChartHeight = 100;
		private const int DefaultChartHeight = 400;
		#endregion

		public string NumberSuffix { get; set; } = string.Empty;

		#region CombinationChart specific items

		public string ChartTypeColumn { get; set; } = string.Empty;
		public string Y2AxisTitle { get; set; } = string.Empty;
		/// <summary>
		/// The Y2 limits use the same double.MinValue marker as the primary axis. WriteXml omits
		/// them while they hold it.
		/// </summary>
		public double Y2AxisMinValue { get; set; } = double.MinValue;
		public double Y2AxisMaxValue { get; set; } = double.MinValue;
		public string Y2AxisNumberPrefix { get; set; } = string.Empty;
		public string YAxisSelectorColumn { get; set; } = string.Empty;
		public string SunburstChartIdColumn { get; set; } = string.Empty;
		public string SunburstChartParentColumn { get; set; } = string.Empty;
		public Color XAxisColor { get; set; } = Color.Empty;
		public Color Y1AxisColor { get; set; } = Color.Empty;
		public Color Y2AxisColor { get; set; } = Color.Empty;
		/// <summary>
		/// Unlike the other colors this one starts non-empty, so a new definition writes a
		/// PlotBorderColor attribute unless someone sets it to Color.Empty.
		/// </summary>
		public Color PlotBorderColor { get; set; } = AlfaColorTranslator.FromHtml("#797979");
		public int PlotBorderThickness { get; set; } = 1;
		/// <summary>
		/// White is not Color.Empty, so CanvasBackgroundColor is written by default as well.
		/// </summary>
		public Color CanvasBackgroundColor { get; set; } = Color.White;
		public int CanvasBackgroundOpacity { get; set; } = 100;

		#endregion

		#region ScatterChart specific items

		public string ScatterChartXValueColumn { get; set; } = string.Empty;
		public string ScatterChartXLabelColumn { get; set; } = string.Empty;
		public string ScatterChartXShowVerticalLineColumn { get; set; } = string.Empty;
		public string ScatterChartSeriesShowRegressionLineColumn { get; set; } = string.Empty;
		/// <summary>
		/// The Name set here is what ReadXml compares against nameof(ScatterChartCategoryQuery) to
		/// pick this query out of the nested Query elements. WriteXml writes it only when its Query
		/// text has content.
		/// </summary>
		public ReportQueryDef ScatterChartCategoryQuery { get; set; } = new ReportQueryDef() { Name = "ScatterChartCategoryQuery" };
		
		#endregion

		/// <summary>
		/// Read from the nested BusinessChartColumnsDef element and written as a child after all
		/// attributes. Its AffinityElements feed EligibleColumnsCollections.Initialize.
		/// </summary>
		public BusinessChartColumnsDef ColumnsDef = new BusinessChartColumnsDef();

		public string NumberPrefix { get => numberPrefix; set => numberPrefix = value; }

		public bool ShowLegend { get => bShowLegend; set => bShowLegend = value; }

		public bool ShowTooltip { get => bShowTooltip; set => bShowTooltip = value; }

		public bool ShowPercentValues
		{
			get { return bShowPercentValues; }
			set { bShowPercentValues = value; }
		}

		public int PieRadius
		{
			get { return pieRadius; }
			set { pieRadius = value; }
		}

		/// <summary>
		/// WriteXml writes this only when it is greater than zero, so a zero or negative inner
		/// radius is not stored.
		/// </summary>
		public int PieInnerRadius { get; set; }

		public int DoughnutRadius
		{
			get { return doughnutRadius; }
			set { doughnutRadius = value; }
		}

		public int Decimals { get => decimals; set => decimals = value; }

		public string TotalUnitOfMeasure { get => totalUnitOfMeasure; set => totalUnitOfMeasure = value; }

		public string TotalPrefix { get => totalPrefix; set => totalPrefix = value; }

		public string TotalSuffix { get => totalSuffix; set => totalSuffix = value; }

		public LabelOrientation LabelOrientation
		{
			get { return labelOrientation; }
			set { labelOrientation = value; }
		}

		/// <summary>
		/// Selects which branch of Check runs, and with BarChart it triggers the
		/// Stacked-to-placement remap in ReadXml.
		/// </summary>
		public BusinessChartReportType BusinessGraphicType
		{
			get { return bgType; }
			set { bgType = value; }
		}

		/// <summary>
		/// Check rejects a query that is empty or only whitespace.
		/// </summary>
		public string Query
		{
			get { return query; }
			set { query = value; }
		}

		public string QueryInstructions
		{
			get { return queryInstructions; }
			set { queryInstructions = value; }
		}

		/// <summary>
		/// Pipe-separated list. Combination and scatter charts accept one series column;
		/// CheckUniformChart allows several only with a single X column and no Y column.
		/// </summary>
		public string SerieColumns
		{
			get { return serieCols; }
			set { serieCols = value; }
		}

		public string XColumns
		{
			get { return xCols; }
			set { xCols = value; }
		}

		public string YColumn
		{
			get { return yCol; }
			set { yCol = value; }
		}

		public string RefColumn
		{
			get { return refCol; }
			set { refCol = value; }
		}

		public string ColorColumn
		{
			get { return colorCol; }
			set { colorCol = value; }
		}

		public string ViewColumn
		{
			get { return viewCol; }
			set { viewCol = value; }
		}

		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		public string XTitle
		{
			get { return xTitle; }
			set { xTitle = value; }
		}

		public string YTitle
		{
			get { return yTitle; }
			set { yTitle = value; }
		}

		public int MaxSeriesCount
		{
			get { return maxSeriesCount; }
			set { maxSeriesCount = value; }
		}

		/// <summary>
		/// When a BarChart is read with Stacked true and placement Beside, ReadXml moves the
		/// setting into BarSeriesPlacement and clears this flag.
		/// </summary>
		public bool Stacked
		{
			get { return bStacked; }
			set { bStacked = value; }
		}

		/// <summary>
		/// Parsed without ignoring case, unlike bgType, LabelOrientation and ChartAppearance, so
		/// its stored text must match the enum name exactly.
		/// </summary>
		public AlfaBarchartGraphics.BarSeriesPlacementType BarSeriesPlacement { get; set; }
		/// <summary>
		/// Vertical and VerticalDW both read and write bVertical. Setting either one changes the
		/// other.
		/// </summary>
		public bool Vertical
		{
			get { return bVertical; }
			set { bVertical = value; }
		}
		public bool VerticalDW
		{
			get { return bVertical; }
			set { bVertical = value; }
		}

		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		public int Height
		{
			get { return height; }
			set { height = value; }
		}

		public string XFormat
		{
			get { return xFormat; }
			set { xFormat = value; }
		}

		public bool DefaultSorting
		{
			get { return bDefaultSorting; }
			set { bDefaultSorting = value; }
		}

		public bool AscSortingDW
		{
			get { return bAscSortingDW; }
			set { bAscSortingDW = value; }
		}

		public bool ValueTagVertical
		{
			get { return bValueTagVertical; }
			set { bValueTagVertical = value; }
		}

		public bool HideValueLabels
		{
			get { return bHideValueLabels; }
			set { bHideValueLabels = value; }
		}

		public bool ShowTotalDWB
		{
			get { return bShowTotalDWB; }
			set { bShowTotalDWB = value; }
		}

		public string SumColumn
		{
			get { return sumCol; }
			set { sumCol = value; }
		}

		public bool ShowConnectors
		{
			get { return bShowConnectors; }
			set { bShowConnectors = value; }
		}

		public Color ConnectorColor
		{
			get { return connectorColor; }
			set { connectorColor = value; }
		}

		public Color PositiveColor
		{
			get { return positiveColor; }
			set { positiveColor = value; }
		}

		public Color NegativeColor
		{
			get { return negativeColor; }
			set { negativeColor = value; }
		}

		public int PieBorderThickness
		{
			get { return pieBorderThickness; }
			set { pieBorderThickness = value; }
		}

		public Color PieBorderColor
		{
			get { return pieBorderColor; }
			set { pieBorderColor = value; }
		}

		public Color ValueTagColor
		{
			get { return valueTagColor; }
			set { valueTagColor = value; }
		}

		public double YAxisMinValue
		{
			get { return yAxisMinValue; }
			set { yAxisMinValue = value; }
		}

		public double YAxisMaxValue
		{
			get { return yAxisMaxValue; }
			set { yAxisMaxValue = value; }
		}

		public bool ShowSecondaryYAxis { get; set; }
		public ChartAppearances ChartAppearance { get; set; }
		public bool UseBar3DColoring { get; set; }
		public int XAxisThickness { get; set; }
		public int Y1AxisThickness { get; set; }
		public int Y2AxisThickness { get; set; }
		public string ThemeBasedBackgroundColor { get; set; }
		/// <summary>
		/// WriteXml stores the angles only when they are greater than zero. A zero or negative
		/// angle is not stored, and reading leaves the current value in place.
		/// </summary>
		public double CenterAngle { get; set; }
		public double TotalAngle { get; set; }
		/// <summary>
		/// Null means "no X-axis limit". These are internal, so code in other assemblies reaches
		/// them through the string properties below.
		/// </summary>
		internal double? ScatterChartXAxisMinValue { get; set; }
		internal double? ScatterChartXAxisMaxValue { get; set; }

		/// <summary>
		/// Provides a design time deserialization/serialization for the ScatterChartXAxisMinValue property
		/// </summary>
		public string ScatterChartXAxisMinValueDesignTime
		{
			// Formats with the current culture, whereas WriteXml uses XmlConvert. The design text
			// and the stored XML can therefore differ, for example "1,5" versus "1.5".
			get
			{
				if (ScatterChartXAxisMinValue.HasValue)
				{
					return ScatterChartXAxisMinValue.Value.ToString();
				}

				return string.Empty;
			}
			set
			{
				// Null or "" clears the value to null. Any other text, including whitespace only,
				// goes to double.Parse with the current culture, which throws FormatException when
				// the text is not a number.
				ScatterChartXAxisMinValue = string.IsNullOrEmpty(value) ? null : (double?)double.Parse(value);
			}
		}
		/// <summary>
		/// Provides a design time deserialization/serialization for the ScatterChartXAxisMaxValue property
		/// </summary>
		public string ScatterChartXAxisMaxValueDesignTime
		{
			get
			{
				if (ScatterChartXAxisMaxValue.HasValue)
				{
					return ScatterChartXAxisMaxValue.Value.ToString();
				}

				return string.Empty;
			}
			set
			{
				// Follows the same rules as the minimum setter: empty text clears the value and
				// other text is parsed with the current culture.
				ScatterChartXAxisMaxValue = string.IsNullOrEmpty(value) ? null : (double?)double.Parse(value);
			}
		}

		/// <summary>
		/// Fixed to Line; no setting here changes it.
		/// </summary>
		public ChartTypes DefaultChartType => ChartTypes.Line;

		#region Class constructors
		/// <summary>
		/// All defaults come from the field and property initializers above, so the constructor has
		/// nothing to set.
		/// </summary>
		public BusinessChartReportDef()
		{

		}

		/// <summary>
		/// Uses XmlConvert, which is culture-invariant, so the text matches what WriteXml stores.
		/// For example, 1.5 shows as "1.5" in every locale.
		/// </summary>
		public string YAxisMinValueDesign
		{
			get
			{
				if (yAxisMinValue == double.MinValue)
				{
					return "";
				}

				return XmlConvert.ToString(yAxisMinValue);
			}
			set
			{
				if (string.IsNullOrWhiteSpace(value))
				{
					yAxisMinValue = double.MinValue;
					return;
				}

				yAxisMinValue = XmlConvert.ToDouble(value);
			}
		}

		public string YAxisMaxValueDesign
		{
			get
			{
				if (yAxisMaxValue == double.MinValue)
				{
					return "";
				}

				return XmlConvert.ToString(yAxisMaxValue);
			}
			set
			{
				if (string.IsNullOrWhiteSpace(value))
				{
					yAxisMaxValue = double.MinValue;
					return;
				}

				yAxisMaxValue = XmlConvert.ToDouble(value);
			}
		}

		/// <summary>
		/// Unlike YAxisMinValueDesign, this pair uses the current culture for both ToString and
		/// Parse. The empty string stands for the double.MinValue marker.
		/// </summary>
		public string Y2AxisMinValueDesignTime
		{
			get
			{
				return Y2AxisMinValue == double.MinValue ? string.Empty : Y2AxisMinValue.ToString();
			}
			set
			{
				// Whitespace-only text counts as empty here (IsNullOrWhiteSpace), unlike the
				// scatter setters, which check IsNullOrEmpty.
				Y2AxisMinValue = string.IsNullOrWhiteSpace(value) ? double.MinValue : double.Parse(value);
			}
		}

		public string Y2AxisMaxValueDesignTime
		{
			get
			{
				return Y2AxisMaxValue == double.MinValue ? string.Empty : Y2AxisMaxValue.ToString();
			}
			set
			{
				Y2AxisMaxValue = string.IsNullOrWhiteSpace(value) ? double.MinValue : double.Parse(value);
			}
		}
        #endregion

        #region Read/Write

        /// <summary>
        /// Serializes through WriteXml into a memory stream, flushes the writer, rewinds to
        /// position 0, and reads the stream back as UTF-8 text. The finally block closes the stream
        /// even when WriteXml throws.
        /// </summary>
        public string GetDefAsString()
		{
			MemoryStream theStream = null;
			try
			{
				theStream = new MemoryStream();
				AlfaXmlWriter xmlWr = new AlfaXmlWriter(theStream, Encoding.UTF8);
				this.WriteXml(xmlWr);
				// Without Flush, buffered writer output may not have reached the stream yet, and
				// the returned text could be cut short.
				xmlWr.Flush();
				// The writer leaves the position at the end. Without rewinding, ReadToEnd would
				// return an empty string.
				theStream.Position = 0;
				StreamReader reader = new StreamReader(theStream, Encoding.UTF8);
				return reader.ReadToEnd();
			}
			finally
			{
				if (theStream != null)
				{
					theStream.Close();
				}
			}
		}

		/// <summary>
		/// Parses text that contains a BusinessChartReportDef element. Fields are not reset first,
		/// so any attribute absent from the XML keeps the value the object already holds. An empty
		/// string returns at once and changes nothing.
		/// </summary>
		public void ReadXml(string anXml)
		{
			if (anXml == "")
				return;

			MemoryStream theStream = null;
			XmlTextReader reader = null;

			try
			{
				theStream = new MemoryStream();
				// The text is written into a stream so that XmlTextReader, which is built on a
				// Stream here, can parse it. The Flush and the rewind on the next lines must come
				// before the reader is created.
				StreamWriter writer = new StreamWriter(theStream);
				writer.Write(anXml);
				writer.Flush();
				theStream.Position = 0;
				reader = new XmlTextReader(theStream);
				// With no resolver, the reader does not fetch external entities or DTDs referenced
				// by the text.
				reader.XmlResolver = null;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							// Elements with other names, such as a wrapping root, are passed over.
							// The matching element is handed to the private reader, which consumes
							// its whole subtree up to its own end tag.
							if (reader.Name == XMLTAG)
								this.ReadXml(reader);
							break;
						case XmlNodeType.EndElement:
							// The first end tag the outer loop sees ends parsing. For
							// <Root><BusinessChartReportDef .../></Root>, that tag is </Root>,
							// reached right after the definition is read.
							return;
					}
				}
			}
			finally
			{
				if (theStream != null)
				{
					theStream.Close();
				}
			}
		}

		/// <summary>
		/// Visits every attribute by index and switches on its exact, case-sensitive name. Unknown
		/// names are ignored. Values that fail to parse are mostly swallowed, leaving the previous
		/// field value; a few are logged at debug level.
		/// </summary>
		private void ReadXml(XmlTextReader reader)
		{
			int i;
			for (i = 0; (i < reader.AttributeCount); i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					// Both spellings of the attribute name are accepted, and the value itself is
					// matched ignoring case.
					case "bgType":
					case "BGType":
						if (Enum.TryParse(reader.Value, true, out BusinessChartReportType businessChartReportType))
						{
							this.bgType = businessChartReportType;
						}
						break;
					case "Query":
						this.query = reader.Value;
						break;
					case "QueryInstructions":
						this.queryInstructions = reader.Value;
						break;
					case "SerieColumns":
						this.serieCols = reader.Value;
						break;
					case "XColumns":
						this.xCols = reader.Value;
						break;
					case "YColumn":
						this.yCol = reader.Value;
						break;
					case "RefColumn":
						this.refCol = reader.Value;
						break;

					case "ColorColumn":
						this.colorCol = reader.Value;
						break;

					case "ViewColumn":
						this.viewCol = reader.Value;
						break;

					case "Title":
						this.title = reader.Value;
						break;

					case "XTitle":
						this.xTitle = reader.Value;
						break;

					case "YTitle":
						this.yTitle = reader.Value;
						break;

					// XmlConvert.ToInt32 throws on non-numeric or out-of-range text, and the empty
					// catch keeps the current value.
					case "MaxSeriesCount":
						try
						{
							this.maxSeriesCount = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						break;

					case "Stacked":
						try
						{
							this.bStacked = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					case "Vertical":
						try
						{
							this.bVertical = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					// If parsing fails, for example on an overflow from "99999999999", width keeps
					// its previous value. The minimum check then runs either way. A stored "50"
					// becomes 50, which is below 100, so width becomes 500.
					case "Width":
						try
						{
							this.width = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						if (width < MinChartWidth)
							width = DefaultChartWidth;
						break;

					case "Height":
						try
						{
							this.height = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						if (height < MinChartHeight)
							height = DefaultChartHeight;
						break;

					case "XFormat":
						this.xFormat = reader.Value;
						break;

					case "DefaultSorting":
						try
						{
							this.bDefaultSorting = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					case "AscSortingDW":
						try
						{
							this.bAscSortingDW = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					case "ValueTagVertical":
						try
						{
							this.bValueTagVertical = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					case "HideValueLabels":
						try
						{
							this.bHideValueLabels = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					case "ShowTotalDWB":
						try
						{
							this.bShowTotalDWB = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					// Matched ignoring case. An unknown name leaves labelOrientation unchanged.
					case "LabelOrientation":
						LabelOrientation labelOrientation;
						if (Enum.TryParse(reader.Value, true, out labelOrientation))
						{
							this.labelOrientation = labelOrientation;
						}
						break;

					case "SumColumn":
						this.sumCol = reader.Value;
						break;

					case "ShowConnectors":
						try
						{
							this.bShowConnectors = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					// AlfaColorTranslator.FromHtml reads the same text format that WriteXml
					// produces with ToHtml. Text it cannot read leaves the color as it was.
					case "ConnectorColor":
						try
						{
							connectorColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch { }
						break;

					case "PositiveColor":
						try
						{
							positiveColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch { }
						break;

					case "NegativeColor":
						try
						{
							negativeColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch { }
						break;

					case "PieBorderThickness":
						try
						{
							this.pieBorderThickness = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						break;

					case "PieBorderColor":
						try
						{
							pieBorderColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch { }
						break;

					case "ValueTagColor":
						try
						{
							valueTagColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch { }
						break;

					// The value is taken as written, so a stored limit equal to double.MinValue
					// would read back as "unset".
					case "YAxisMinValue":
						try
						{
							yAxisMinValue = XmlConvert.ToDouble(reader.Value);
						}
						catch { }
						break;

					case "YAxisMaxValue":
						try
						{
							yAxisMaxValue = XmlConvert.ToDouble(reader.Value);
						}
						catch { }
						break;

					case "TotalUnitOfMeasure":
						this.totalUnitOfMeasure = reader.Value;
						break;

					case "TotalPrefix":
						this.totalPrefix = reader.Value;
						break;

					case "TotalSuffix":
						this.totalSuffix = reader.Value;
						break;

					case "Decimals":
						try
						{
							this.decimals = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						break;

					case "PieRadius":
						try
						{
							this.pieRadius = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						break;

					// A failed parse here is logged at debug level instead of silently ignored,
					// and PieInnerRadius keeps its current value.
					case "PieInnerRadius":
						try
						{
							PieInnerRadius = XmlConvert.ToInt32(reader.Value);
						}
						catch (Exception exc)
						{
							LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
						}
						break;

					case "DoughnutRadius":
						try
						{
							this.doughnutRadius = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						break;

					case "ShowLegend":
						try
						{
							this.bShowLegend = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					case "ShowTooltip":
						try
						{
							this.bShowTooltip = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					case "ShowPercentValues":
						try
						{
							this.bShowPercentValues = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					case "NumberPrefix":
						this.numberPrefix = reader.Value;
						break;

					case "NumberSuffix":
						this.NumberSuffix = reader.Value;
						break;

					case "Y2AxisTitle":
						this.Y2AxisTitle = reader.Value;
						break;

					case "Y2AxisMinValue":
						try
						{
							Y2AxisMinValue = XmlConvert.ToDouble(reader.Value);
						}
						catch { }
						break;

					case "Y2AxisMaxValue":
						try
						{
							Y2AxisMaxValue = XmlConvert.ToDouble(reader.Value);
						}
						catch { }
						break;

					case "Y2AxisNumberPrefix":
						this.Y2AxisNumberPrefix = reader.Value;
						break;

					case "YAxisSelectorColumn":
						this.YAxisSelectorColumn = reader.Value;
						break;

					// Matched ignoring case. An unknown name keeps the current appearance.
					case "ChartAppearance":
						if (Enum.TryParse(reader.Value, true, out ChartAppearances chartApp))
						{
							ChartAppearance = chartApp;
						}
						break;

					case "UseBar3DColoring":
						try
						{
							UseBar3DColoring = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					case "ShowSecondaryYAxis":
						try
						{
							ShowSecondaryYAxis = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;

					case "ChartTypeColumn":
						this.ChartTypeColumn = reader.Value;
						break;

					case "XAxisColor":
						try
						{
							this.XAxisColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch { }
						break;

					case "Y1AxisColor":
						try
						{
							this.Y1AxisColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch { }
						break;

					case "Y2AxisColor":
						try
						{
							this.Y2AxisColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch { }
						break;

					case "PlotBorderColor":
						try
						{
							this.PlotBorderColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch { }
						break;

					case "CanvasBackgroundColor":
						try
						{
							this.CanvasBackgroundColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch { }
						break;

					case "Y2AxisThickness":
						try
						{
							this.Y2AxisThickness = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						break;

					case "Y1AxisThickness":
						try
						{
							this.Y1AxisThickness = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						break;

					case "XAxisThickness":
						try
						{
							this.XAxisThickness = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						break;

					case "CanvasBackgroundOpacity":
						try
						{
							this.CanvasBackgroundOpacity = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						break;

					case "PlotBorderThickness":
						try
						{
							this.PlotBorderThickness = XmlConvert.ToInt32(reader.Value);
						}
						catch { }
						break;
					// Enum.TryParse without ignoreCase, so "stacked" does not match an enum member
					// spelled "Stacked".
					case "BarSeriesPlacement":
						if (Enum.TryParse(reader.Value, out AlfaBarchartGraphics.BarSeriesPlacementType barSeriesPlacementType))
						{
							this.BarSeriesPlacement = barSeriesPlacementType;
						}
						break;

					case "SunburstChartParentColumn":
						SunburstChartParentColumn = reader.Value;
						break;

					case "SunburstChartIdColumn":
						SunburstChartIdColumn = reader.Value;
						break;

					// The angles are parsed as XML doubles. On failure the exception is logged and
					// the previous angle stays.
					case "CenterAngle":
						try
						{
							CenterAngle = XmlConvert.ToDouble(reader.Value);
						}
						catch (Exception exc)
						{
							LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
						}

						break;

					case "TotalAngle":
						try
						{
							TotalAngle = XmlConvert.ToDouble(reader.Value);
						}
						catch (Exception exc)
						{
							LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
						}

						break;

					// These cases use nameof, so each attribute name is the property name.
					// Renaming one of these properties changes the XML name and stops older stored
					// definitions from being read.
					case nameof(ScatterChartXValueColumn):
						ScatterChartXValueColumn = reader.Value;
						break;

					case nameof(ScatterChartXLabelColumn):
						ScatterChartXLabelColumn = reader.Value;
						break;

					case nameof(ScatterChartXShowVerticalLineColumn):
						ScatterChartXShowVerticalLineColumn = reader.Value;
						break;

					case nameof(ScatterChartSeriesShowRegressionLineColumn):
						ScatterChartSeriesShowRegressionLineColumn = reader.Value;
						break;

					// Unlike the other numeric attributes, a parse failure here resets the value
					// to null, so bad text clears the limit instead of keeping the old one.
					case nameof(ScatterChartXAxisMinValue):
						try
						{
							ScatterChartXAxisMinValue = XmlConvert.ToDouble(reader.Value);
						}
						catch (Exception exc)
						{
							ScatterChartXAxisMinValue = null;
							LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
						}

						break;

					case nameof(ScatterChartXAxisMaxValue):
						try
						{
							ScatterChartXAxisMaxValue = XmlConvert.ToDouble(reader.Value);
						}
						catch (Exception exc)
						{
							ScatterChartXAxisMaxValue = null;
							LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
						}

						break;
				}
			}
			// Repeats the size rule after all attributes. This also covers a width or height that
			// was already undersized when the XML carried no Width or Height attribute.
			NormalizeChartDimensions();

			// Older definitions marked stacking only with Stacked="true". If BarSeriesPlacement is
			// still Beside after reading, it becomes Stacked and the flag is cleared, so the next
			// WriteXml stores Stacked="false" with the placement. If another placement was read,
			// the flag stays true.
			if (bgType == BusinessChartReportType.BarChart && Stacked == true)
			{// Backward compatibility support for the Stacked property.
				if (BarSeriesPlacement == AlfaBarchartGraphics.BarSeriesPlacementType.Beside)
				{
					BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Stacked;
					Stacked = false;
				}
			}

			// MoveToAttribute left the reader on the last attribute. MoveToElement returns to the
			// element so that IsEmptyElement describes it. A self-closing element has no children
			// and no end tag, and reading on would consume the parent's nodes.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;

			// Reads child nodes until this element's own end tag. End tags of children have other
			// names and pass through.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case "BusinessChartColumnsDef":
								// The column definition reads its own subtree from the shared
								// reader, and this loop continues from wherever that call leaves
								// it.
								this.ColumnsDef.ReadXml(reader);
								break;

							case "Query":
								// Every nested Query element is parsed, but only the one named
								// ScatterChartCategoryQuery is kept. Others are read and dropped,
								// and a missing one leaves the default empty query.
								ReportQueryDef reportQuery = new ReportQueryDef();
								reportQuery.ReadXml(reader);
								if (reportQuery.Name == nameof(ScatterChartCategoryQuery))
								{
									ScatterChartCategoryQuery = reportQuery;
								}

								break;
						}
						break;

					case XmlNodeType.EndElement:
						if (reader.Name == XMLTAG)
							return;
						break;
				}
			}

		}

		/// <summary>
		/// Writes one element. Core attributes are always written; optional ones are written only
		/// when they differ from their unset marker (Color.Empty, double.MinValue, null, empty
		/// text, a zero radius, a non-positive angle). Children follow: ColumnsDef always, and the
		/// category query when it has text.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			// The enum name is written. ReadXml matches it ignoring case under either bgType or
			// BGType.
			xmlWriter.WriteAttributeString("bgType", bgType.ToString());
			xmlWriter.WriteAttributeString("Query", query);
			xmlWriter.WriteAttributeString("QueryInstructions", queryInstructions);
			xmlWriter.WriteAttributeString("SerieColumns", serieCols);
			xmlWriter.WriteAttributeString("XColumns", xCols);
			xmlWriter.WriteAttributeString("YColumn", yCol);
			xmlWriter.WriteAttributeString("RefColumn", refCol);
			xmlWriter.WriteAttributeString("ColorColumn", colorCol);
			xmlWriter.WriteAttributeString("ViewColumn", viewCol);
			xmlWriter.WriteAttributeString("Title", title);
			xmlWriter.WriteAttributeString("XTitle", xTitle);
			xmlWriter.WriteAttributeString("YTitle", yTitle);
			xmlWriter.WriteAttributeString("MaxSeriesCount", maxSeriesCount.ToString());
			// XmlConvert writes booleans as "true" or "false", which XmlConvert.ToBoolean in
			// ReadXml accepts.
			xmlWriter.WriteAttributeString("Stacked", XmlConvert.ToString(bStacked));
			xmlWriter.WriteAttributeString("Vertical", XmlConvert.ToString(bVertical));
			xmlWriter.WriteAttributeString("Width", XmlConvert.ToString(width));
			xmlWriter.WriteAttributeString("Height", XmlConvert.ToString(height));
			xmlWriter.WriteAttributeString("XFormat", xFormat);
			xmlWriter.WriteAttributeString("DefaultSorting", XmlConvert.ToString(bDefaultSorting));
			xmlWriter.WriteAttributeString("AscSortingDW", XmlConvert.ToString(bAscSortingDW));
			xmlWriter.WriteAttributeString("ValueTagVertical", XmlConvert.ToString(bValueTagVertical));
			xmlWriter.WriteAttributeString("HideValueLabels", XmlConvert.ToString(bHideValueLabels));
			xmlWriter.WriteAttributeString("ShowTotalDWB", XmlConvert.ToString(bShowTotalDWB));
			xmlWriter.WriteAttributeString("LabelOrientation", labelOrientation.ToString());
			xmlWriter.WriteAttributeString("BarSeriesPlacement", BarSeriesPlacement.ToString());
			xmlWriter.WriteAttributeString("SumColumn", sumCol);

			xmlWriter.WriteAttributeString("ShowConnectors", XmlConvert.ToString(bShowConnectors));
			// Colors are written with AlfaColorTranslator.ToHtml, the counterpart of the FromHtml
			// call in ReadXml.
			if (connectorColor != Color.Empty)
				xmlWriter.WriteAttributeString("ConnectorColor", AlfaColorTranslator.ToHtml(connectorColor));

			if (positiveColor != Color.Empty)
				xmlWriter.WriteAttributeString("PositiveColor", AlfaColorTranslator.ToHtml(positiveColor));

			if (negativeColor != Color.Empty)
				xmlWriter.WriteAttributeString("NegativeColor", AlfaColorTranslator.ToHtml(negativeColor));

			xmlWriter.WriteAttributeString("PieBorderThickness", XmlConvert.ToString(pieBorderThickness));
			if (pieBorderColor != Color.Empty)
				xmlWriter.WriteAttributeString("PieBorderColor", AlfaColorTranslator.ToHtml(pieBorderColor));

			if (valueTagColor != Color.Empty)
				xmlWriter.WriteAttributeString("ValueTagColor", AlfaColorTranslator.ToHtml(valueTagColor));

			// An unset limit produces no attribute. Reading that XML leaves the target's existing
			// limit, which is the double.MinValue marker on a freshly built object.
			if (yAxisMinValue != double.MinValue)
				xmlWriter.WriteAttributeString("YAxisMinValue", XmlConvert.ToString(yAxisMinValue));

			if (yAxisMaxValue != double.MinValue)
				xmlWriter.WriteAttributeString("YAxisMaxValue", XmlConvert.ToString(yAxisMaxValue));

			if (!string.IsNullOrEmpty(totalUnitOfMeasure))
				xmlWriter.WriteAttributeString("TotalUnitOfMeasure", totalUnitOfMeasure);

			if (!string.IsNullOrEmpty(totalSuffix))
				xmlWriter.WriteAttributeString("TotalSuffix", totalSuffix);

			if (!string.IsNullOrEmpty(totalPrefix))
				xmlWriter.WriteAttributeString("TotalPrefix", totalPrefix);

			xmlWriter.WriteAttributeString("Decimals", XmlConvert.ToString(decimals));

			// A negative pie radius is still written here, while PieInnerRadius below needs a
			// positive value.
			if (pieRadius != 0)
				xmlWriter.WriteAttributeString("PieRadius", XmlConvert.ToString(pieRadius));

			if (PieInnerRadius > 0)
				xmlWriter.WriteAttributeString("PieInnerRadius", XmlConvert.ToString(PieInnerRadius));

			if (doughnutRadius != 0)
				xmlWriter.WriteAttributeString("DoughnutRadius", XmlConvert.ToString(doughnutRadius));

			xmlWriter.WriteAttributeString("ShowLegend", XmlConvert.ToString(bShowLegend));

			xmlWriter.WriteAttributeString("ShowTooltip", XmlConvert.ToString(bShowTooltip));

			xmlWriter.WriteAttributeString("ShowPercentValues", XmlConvert.ToString(bShowPercentValues));

			if (!string.IsNullOrEmpty(numberPrefix))
				xmlWriter.WriteAttributeString("NumberPrefix", numberPrefix);

			if (!string.IsNullOrEmpty(NumberSuffix))
				xmlWriter.WriteAttributeString("NumberSuffix", NumberSuffix);

			if (!string.IsNullOrEmpty(this.Y2AxisTitle))
				xmlWriter.WriteAttributeString("Y2AxisTitle", Y2AxisTitle);

			if (Y2AxisMinValue != double.MinValue)
				xmlWriter.WriteAttributeString("Y2AxisMinValue", XmlConvert.ToString(Y2AxisMinValue));

			if (Y2AxisMaxValue != double.MinValue)
				xmlWriter.WriteAttributeString("Y2AxisMaxValue", XmlConvert.ToString(Y2AxisMaxValue));

			if (!string.IsNullOrEmpty(this.Y2AxisNumberPrefix))
				xmlWriter.WriteAttributeString("Y2AxisNumberPrefix", Y2AxisNumberPrefix);

			if (!string.IsNullOrEmpty(this.YAxisSelectorColumn))
				xmlWriter.WriteAttributeString("YAxisSelectorColumn", YAxisSelectorColumn);

			xmlWriter.WriteAttributeString("ChartAppearance", ChartAppearance.ToString());

			xmlWriter.WriteAttributeString("UseBar3DColoring", XmlConvert.ToString(UseBar3DColoring));

			xmlWriter.WriteAttributeString("ShowSecondaryYAxis", XmlConvert.ToString(ShowSecondaryYAxis));

			// IsEmptyOrNull and HasContent are the project's string helpers. An empty column name
			// produces no attribute.
			if (!ChartTypeColumn.IsEmptyOrNull())
			{
				xmlWriter.WriteAttributeString("ChartTypeColumn", ChartTypeColumn);
			}

			if (XAxisColor != Color.Empty)
			{
				xmlWriter.WriteAttributeString("XAxisColor", AlfaColorTranslator.ToHtml(this.XAxisColor));
			}

			if (Y1AxisColor != Color.Empty)
			{
				xmlWriter.WriteAttributeString("Y1AxisColor", AlfaColorTranslator.ToHtml(this.Y1AxisColor));
			}

			if (Y2AxisColor != Color.Empty)
			{
				xmlWriter.WriteAttributeString("Y2AxisColor", AlfaColorTranslator.ToHtml(this.Y2AxisColor));
			}

			if (PlotBorderColor != Color.Empty)
			{
				xmlWriter.WriteAttributeString("PlotBorderColor", AlfaColorTranslator.ToHtml(this.PlotBorderColor));
			}

			if (CanvasBackgroundColor != Color.Empty)
			{
				xmlWriter.WriteAttributeString("CanvasBackgroundColor", AlfaColorTranslator.ToHtml(this.CanvasBackgroundColor));
			}

			xmlWriter.WriteAttributeString("Y2AxisThickness", XmlConvert.ToString(this.Y2AxisThickness));
			xmlWriter.WriteAttributeString("Y1AxisThickness", XmlConvert.ToString(this.Y1AxisThickness));
			xmlWriter.WriteAttributeString("XAxisThickness", XmlConvert.ToString(this.XAxisThickness));
			xmlWriter.WriteAttributeString("CanvasBackgroundOpacity", XmlConvert.ToString(this.CanvasBackgroundOpacity));
			xmlWriter.WriteAttributeString("PlotBorderThickness", XmlConvert.ToString(this.PlotBorderThickness));

			if (SunburstChartIdColumn.HasContent())
				xmlWriter.WriteAttributeString("SunburstChartIdColumn", SunburstChartIdColumn);

			if (SunburstChartParentColumn.HasContent())
				xmlWriter.WriteAttributeString("SunburstChartParentColumn", SunburstChartParentColumn);

			// A zero angle is not written and therefore reads back as the current value.
			if (TotalAngle > 0)
				xmlWriter.WriteAttributeString("TotalAngle", XmlConvert.ToString(TotalAngle));

			if (CenterAngle > 0)
				xmlWriter.WriteAttributeString("CenterAngle", XmlConvert.ToString(CenterAngle));

			if (ScatterChartXLabelColumn.HasContent())
				xmlWriter.WriteAttributeString(nameof(ScatterChartXLabelColumn), ScatterChartXLabelColumn);

			if (ScatterChartXValueColumn.HasContent())
				xmlWriter.WriteAttributeString(nameof(ScatterChartXValueColumn), ScatterChartXValueColumn);

			if (ScatterChartXShowVerticalLineColumn.HasContent())
				xmlWriter.WriteAttributeString(nameof(ScatterChartXShowVerticalLineColumn), ScatterChartXShowVerticalLineColumn);

			if (ScatterChartSeriesShowRegressionLineColumn.HasContent())
				xmlWriter.WriteAttributeString(nameof(ScatterChartSeriesShowRegressionLineColumn), ScatterChartSeriesShowRegressionLineColumn);

			if (ScatterChartXAxisMinValue != null)
				xmlWriter.WriteAttributeString(nameof(ScatterChartXAxisMinValue), XmlConvert.ToString(ScatterChartXAxisMinValue.Value));

			if (ScatterChartXAxisMaxValue != null)
				xmlWriter.WriteAttributeString(nameof(ScatterChartXAxisMaxValue), XmlConvert.ToString(ScatterChartXAxisMaxValue.Value));

			// Child elements come after every attribute, because an XML writer accepts attributes
			// only before element content. Any new attribute must be written above this line.
			this.ColumnsDef.WriteXml(xmlWriter);

			// The category query is written only when its Query text has content. On reading, a
			// missing one leaves the default query named ScatterChartCategoryQuery.
			if (ScatterChartCategoryQuery.Query.HasContent())
			{
				ScatterChartCategoryQuery.WriteXml(xmlWriter);
			}

			// Closes the element opened at the top. The reader stops at this matching end tag.
			xmlWriter.WriteEndElement();
		}


		#endregion

		#region Check

		/// <summary>
		/// Throws AlfaSolutionException with a translated message at the first rule that fails:
		/// there must be a non-blank query and some X column text, and then the column rules for
		/// the current chart type are applied. The method is virtual so derived definitions can
		/// extend it.
		/// </summary>
		public virtual void Check(IAlfaContext aCntx)
		{
			// Trim makes a query of only whitespace count as missing.
			if (query.Trim() == "")
				throw new AlfaSolutionException(SolTr.Translate("Datasets have not been defined for the rows."));

			// Only an empty string is caught here. Whether "|" or a blank name is accepted is left
			// to the per-type checks.
			if (xCols == "")
				throw new AlfaSolutionException(SolTr.Translate("Undefined column for X-object."));

			switch (this.bgType)
			{
				case BusinessChartReportType.CombinationChart:
					CheckCombinationChart();
					break;
				case BusinessChartReportType.ScatterChart:
					CheckScatterChart();
					break;
				default:
					CheckUniformChart();
					break;
			}

			if (bgType == BusinessChartReportType.CombinationChart)
			{
				CheckCombinationChart();
			}
			else
			{
				CheckUniformChart();
			}
		}

		/// <summary>
		/// The Width and Height setters accept any value, so callers can use this to apply the same
		/// replacement ReadXml uses. For example, a height of 0 becomes 400.
		/// </summary>
		public void NormalizeChartDimensions()
		{
			if (width < MinChartWidth)
				width = DefaultChartWidth;
			if (height < MinChartHeight)
				height = DefaultChartHeight;
		}

		/// <summary>
		/// Checks the XML definition of a chart that is not CombinationChart.
		/// </summary>
		protected virtual void CheckUniformChart()
		{
			// Both lists are split on '|'. The rules are: several series require exactly one X and
			// no Y; several X columns require one series and no Y; one series with one X requires
			// a Y. For example, series "A|B", X "Date", Y "" passes, while series "A", X "Date", Y
			// "" throws "Undefined column for Y-object."
			AlfaStrArray colsSeries = new AlfaStrArray(this.serieCols, '|');
			AlfaStrArray colsX = new AlfaStrArray(this.xCols, '|');
			if (colsSeries.Count > 1)
			{
				//if there is more than one serie defined then only one X column is allowed and no Y value object
				if (colsX.Count > 1)
					throw new AlfaSolutionException(SolTr.Translate("If multiple series columns are selected in the " + "Series Columns(s) field, only one column can be selected in the X-Value Column(s) field."));
				if (yCol != "")
					throw new AlfaSolutionException(SolTr.Translate("If multiple series columns are selected in the " + "Series Columns(s) field, the Y-Value Column field must be undefined."));
			}
			//if there is more than one X-Column selected then only one serie column is allowed and no Y-Column
			if (colsX.Count > 1)
			{
				if (colsSeries.Count > 1)
					throw new AlfaSolutionException(SolTr.Translate("If multiple series columns are selected in the " + "Series Columns(s) field, only one column can be selected in the X-Value Column(s) field."));
				// With several X columns and one series, the values come from the X columns
				// themselves, so a Y column is rejected.
				if (yCol != "")
					throw new AlfaSolutionException(SolTr.Translate("If multiple X-Value columns are selected in the X-Value " + "Columns(s) field, the Y-Value Column field may not be defined."));
			}
			//at least X- and Y- columns must be selected
			if (colsSeries.Count == 1 && colsX.Count == 1)
			{
				// The one-series, one-X case is the only combination that requires a Y column.
				if (yCol == "")
					throw new AlfaSolutionException(SolTr.Translate("Undefined column for Y-object."));
			}
		}

		/// <summary>
		/// Checks the XML definition of a chart that is CombinationChart.
		/// </summary>
		private void CheckCombinationChart()
		{
			// A combination chart needs exactly one non-empty X column, a Y column and exactly one
			// non-empty series column. An X list made of a single empty entry counts as no X.
			AlfaStrArray colsX = new AlfaStrArray(this.xCols, '|');
			if (colsX.Count == 0 || ((colsX.Count == 1) && string.IsNullOrEmpty(colsX[0])))
			{   // X is mandatory
				throw new AlfaSolutionException(SolTr.Translate("X-column must be selected."));
			}
			else if (colsX.Count > 1)
			{
				throw new AlfaSolutionException(SolTr.Translate("Only one X-column may be selected for the combination chart."));
			}

			// Combination charts always need a Y column, even though CheckUniformChart sometimes
			// forbids one.
			if (this.YColumn.IsEmptyOrNull())
			{  // Y is mandatory
				throw new AlfaSolutionException(SolTr.Translate("Y-column must be selected for the combination chart."));
			}

			AlfaStrArray colsSeries = new AlfaStrArray(this.serieCols, '|');
			// An empty first entry counts as no series, so an empty serieCols is rejected with the
			// "must be selected" message.
			if (colsSeries.Count == 0 || string.IsNullOrEmpty(colsSeries[0]))
			{   //Serie is mandatory
				throw new AlfaSolutionException(SolTr.Translate("Series column must be selected for the combination chart."));
			}
			else if (colsSeries.Count > 1)
			{    //Only one series column is allowed since Stacked only accepts one series column 
				throw new AlfaSolutionException(SolTr.Translate("Only one series column may be selected for the combination chart."));
			}
		}

		private void CheckScatterChart()
		{
			// string.Split keeps empty entries, so "A|" counts as two series columns and is
			// rejected.
			string[] colsSeries = serieCols.Split('|');
			if (colsSeries.Length > 1)
			{
				//Only one series column is allowed 
				throw new AlfaSolutionException(SolTr.Translate("Only one series column may be selected for the combination chart."));
			}

			// The X list is split the same way. A value with a '|' such as "X|Y" gives two entries
			// and is rejected.
			string[] colsX = xCols.Split(new char[] { '|' });
			if (colsX.Length == 0)
			{   // X is mandatory
				throw new AlfaSolutionException(SolTr.Translate("X-column must be selected."));
			}
			else if (colsX.Length > 1)
			{
				throw new AlfaSolutionException(SolTr.Translate("Only one X-column may be selected for Scatter Chart."));
			}

			// IsEmptyOrNull covers both a null and an empty Y column.
			if (yCol.IsEmptyOrNull())
			{  // Y is mandatory
				throw new AlfaSolutionException(SolTr.Translate("Y-column must be selected."));
			}
		}

		/// <summary>
		/// Unlike NormalizeChartDimensions, this throws for any value below 100 instead of
		/// replacing it. The message is interpolated before translation, so the text sent to
		/// SolTr.Translate already contains the number.
		/// </summary>
		public static void ValidateWidth(int aVal)
		{
			if (aVal < MinChartWidth)
				throw new AlfaSolutionException(SolTr.Translate($"Chart width must be not less than { MinChartWidth }"));
		}

		/// <summary>
		/// Same rule for height, with the minimum of 100.
		/// </summary>
		public static void ValidateHeight(int aVal)
		{
			if (aVal < MinChartHeight)
				throw new AlfaSolutionException(SolTr.Translate($"Chart height must be not less than { MinChartHeight }"));
		}


		#endregion

        #region GetCollections

        /// <summary>
        /// Enum names of the selectable chart types, as text. This list and the enum list below
        /// hold the same thirteen types in the same order, so they must be edited together.
        /// </summary>
        public static IEnumerable<string> EnabledBusinessChartTypes => _enabledBusinessChartTypes.AsEnumerable();

		public static IEnumerable<BusinessChartReportType> EnabledBusinessChartTypesEnum => _enabledBusinessChartTypesEnum.AsEnumerable();

		/// <summary>
		/// Built once when the class is first used. Each entry is the enum's ToString name.
		/// </summary>
		private static readonly string[] _enabledBusinessChartTypes = new string[]
		{
			BusinessChartReportType.BarChart.ToString(),
			BusinessChartReportType.LineChart.ToString(),
			BusinessChartReportType.SplineChart.ToString(),
			BusinessChartReportType.PieChart.ToString(),
			BusinessChartReportType.RadarChart.ToString(),
			BusinessChartReportType.MultiLevelPieChart.ToString(),
			BusinessChartReportType.AreaChart.ToString(),
			BusinessChartReportType.SplineAreaChart.ToString(),
			BusinessChartReportType.WaterFallChart.ToString(),
			BusinessChartReportType.DoughnutChart.ToString(),
			BusinessChartReportType.CombinationChart.ToString(),
			BusinessChartReportType.SunburstDiagram.ToString(),
			BusinessChartReportType.ScatterChart.ToString()
		};

		private static readonly BusinessChartReportType[] _enabledBusinessChartTypesEnum = new BusinessChartReportType[]
		{
			BusinessChartReportType.BarChart,
			BusinessChartReportType.LineChart,
			BusinessChartReportType.SplineChart,
			BusinessChartReportType.PieChart,
			BusinessChartReportType.RadarChart,
			BusinessChartReportType.MultiLevelPieChart,
			BusinessChartReportType.AreaChart,
			BusinessChartReportType.SplineAreaChart,
			BusinessChartReportType.WaterFallChart,
			BusinessChartReportType.DoughnutChart,
			BusinessChartReportType.CombinationChart,
			BusinessChartReportType.SunburstDiagram,
			BusinessChartReportType.ScatterChart
		};

		/// <summary>
		/// Returns a new list of display-name and value pairs on every call. It is sorted by the
		/// enum name, not by the display text, so AreaChart comes before BarChart whatever the
		/// labels say. The BarChart label comes from GetDescription; the others are literals.
		/// </summary>
		public static List<NamedTObject<BusinessChartReportType>> GetBusinessChartTypes()
		{
			List<NamedTObject<BusinessChartReportType>> retList = new List<NamedTObject<BusinessChartReportType>>()
			{
				new NamedTObject<BusinessChartReportType>(BusinessChartReportType.BarChart.GetDescription(), BusinessChartReportType.BarChart),
				new NamedTObject<BusinessChartReportType>("Lin eChart", BusinessChartReportType.LineChart),
				new NamedTObject<BusinessChartReportType>("Spline Chart", BusinessChartReportType.SplineChart),
				new NamedTObject<BusinessChartReportType>("Pie Chart", BusinessChartReportType.PieChart),
				new NamedTObject<BusinessChartReportType>("Radar Chart", BusinessChartReportType.RadarChart),
				new NamedTObject<BusinessChartReportType>("Multi Level Pie Chart", BusinessChartReportType.MultiLevelPieChart),
				new NamedTObject<BusinessChartReportType>("Area Chart", BusinessChartReportType.AreaChart),
				new NamedTObject<BusinessChartReportType>("Spline Area Chart", BusinessChartReportType.SplineAreaChart),
				new NamedTObject<BusinessChartReportType>("Doughnut Chart", BusinessChartReportType.DoughnutChart),
				new NamedTObject<BusinessChartReportType>("Combination Chart", BusinessChartReportType.CombinationChart),
				new NamedTObject<BusinessChartReportType>("Sunburst Diagram", BusinessChartReportType.SunburstDiagram),
				new NamedTObject<BusinessChartReportType>("Scatter Chart", BusinessChartReportType.ScatterChart),
			};

			// String.CompareTo compares with the current culture. Because the keys are enum
			// identifiers, the order is effectively alphabetical.
			retList.Sort((obj1, obj2) => obj1.Object.ToString().CompareTo(obj2.Object.ToString()));
			return retList;
		}

		#endregion

		/// <summary>
		/// Keeps one list of eligible column names per CollectionType, indexed by the enum's
		/// integer value. Every slot is null until Initialize runs, so GetCollection returns null
		/// before then.
		/// </summary>
		public class EligibleColumnsCollections
		{
			public List<string> GetCollection(CollectionType aCollectionType)
			{
				// The enum value is used directly as an array index. Passing CollectionsCount is
				// one past the end and throws IndexOutOfRangeException.
				return this._colCollections[(int)aCollectionType];
			}

			public void Initialize(BusinessChartColumnsDef aColsDef)
			{
				// Array indexes for each role, taken from the enum values. The Sum slot is held in
				// ixAdditions and the ParentChild slot in ixSunburst.
				int
					ixSeries = (int)CollectionType.Series,
					ixX = (int)CollectionType.X,
					ixY = (int)CollectionType.Y,
					ixRef = (int)CollectionType.Ref,
					ixColor = (int)CollectionType.Color,
					ixView = (int)CollectionType.View,
					ixAdditions = (int)CollectionType.Sum,
					ixYSelection = (int)CollectionType.YSelection,
					ixSunburst = (int)CollectionType.ParentChild,
					ixChartType = (int)CollectionType.ChartType;

				// Replaces every list, so calling Initialize again starts from scratch. Series and
				// X (indexes 0 and 1, covered by i <= ixX), YSelection and ChartType start empty.
				// Ref starts with "" and the row-reference entry, and Y, Color, View, Sum and
				// ParentChild start with a single "".
				for (int i = _colCollections.Length - 1; i >= 0; i--)
				{
					this._colCollections[i] =
						(i <= ixX || i == ixYSelection || i == ixChartType)
						? new List<string>()
						: (i == ixRef)
							? new List<string>() { string.Empty, RowRefPseudoColName }
							: new List<string>() { string.Empty };
				}

				// Each column is added to every list whose affinity flag it carries, in the order
				// of AffinityElements. A column with both the XColumns and YColumn flags appears
				// in both lists, and duplicates are not removed.
				foreach (BusinessChartColumnsDef.AffinityElement element in aColsDef.AffinityElements)
				{
					BusinessChartColumnsDef.Affinity affinity = element.ColumnAffinity;
					string name = element.ColumnName;
					if (affinity.HasFlag(BusinessChartColumnsDef.Affinity.SeriesColumns))
					{
						this._colCollections[ixSeries].Add(name);
					}

					if (affinity.HasFlag(BusinessChartColumnsDef.Affinity.XColumns))
					{
						this._colCollections[ixX].Add(name);
					}

					if (affinity.HasFlag(BusinessChartColumnsDef.Affinity.YColumn))
					{
						this._colCollections[ixY].Add(name);
					}

					if (affinity.HasFlag(BusinessChartColumnsDef.Affinity.RefColumn))
					{
						this._colCollections[ixRef].Add(name);
					}

					if (affinity.HasFlag(BusinessChartColumnsDef.Affinity.ColorColumn))
					{
						this._colCollections[ixColor].Add(name);
					}

					if (affinity.HasFlag(BusinessChartColumnsDef.Affinity.ViewColumn))
					{
						this._colCollections[ixView].Add(name);
					}

					if (affinity.HasFlag(BusinessChartColumnsDef.Affinity.SumColumns))
					{
						this._colCollections[ixAdditions].Add(name);
					}

					if (affinity.HasFlag(BusinessChartColumnsDef.Affinity.YSelectionColumn))
					{
						this._colCollections[ixYSelection].Add(name);
					}

					if (affinity.HasFlag(BusinessChartColumnsDef.Affinity.ChartTypeColumn))
					{
						this._colCollections[ixChartType].Add(name);
					}

					if (affinity.HasFlag(BusinessChartColumnsDef.Affinity.ParentChildColumn))
					{
						this._colCollections[ixSunburst].Add(name);
					}
				}
			}

			/// <summary>
			/// The values index _colCollections. Series and X must stay first, since Initialize
			/// tests i &lt;= ixX, and CollectionsCount must stay last because it sizes the array.
			/// </summary>
			public enum CollectionType
			{
				Series,
				X,
				Y,
				Ref,
				Color,
				View,
				Sum,
				YSelection,
				ChartType,
				ParentChild,
				CollectionsCount
			}

			/// <summary>
			/// One slot per CollectionType before CollectionsCount. The slots stay null until
			/// Initialize fills them.
			/// </summary>
			private readonly List<string>[] _colCollections = new List<string>[(int)CollectionType.CollectionsCount];
		}
	}
}
