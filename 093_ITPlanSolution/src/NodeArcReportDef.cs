/*
 * Holds the settings of a node-and-arc diagram report: one query for nodes and one for arcs, the
 * result columns that drive per-row appearance, the fallback values used when a column gives
 * nothing, and layout, legend and highlighting options. The settings are saved as one XML element,
 * with scalar settings as attributes and the queries, arrow definitions, label collection,
 * grouping and indicator rules as child elements. ReadXml(string) finds that element and hands the
 * reader to ReadXml(XmlReader), which reads the attributes and then passes each child element to
 * ReadXmlElement. WriteXml produces the same layout, so any value written is read back by the
 * matching case. GetColumnName and GetArrowColumnName turn the logical Def* keys into the column
 * names actually configured, falling back to the key or a built name when nothing is configured.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using PrideRen;
using System.Drawing;
using ObdaLix;
using AlfaCore;
using MibeNor;
using ZendeLin;
using QuanoLix.Utilities;
using System.Drawing.Drawing2D;
using static ObdaLix.ConnectorsBusRoutingLayout;

namespace ITPlanSolution
{
	/// <summary>
	/// Serializable definition of a node-and-arc report; a new instance starts from the property
	/// initializers, and reading XML only overwrites values whose attributes or child elements are
	/// present.
	/// </summary>
	public class NodeArcReportDef : IAlfaXmlSerializable
	{
		public string XmlElementTag => XMLTAG;
		public const string XMLTAG = "NodeArcReportDef";

		public bool ShowArcLabel { get; set; } = true;
		public bool ShowLegend { get; set; } = true;
		public bool IsLandscape { get; set; } = false;
		/// <summary>
		/// Starts at the enum's default value and is always written, so it survives a round trip
		/// even when never set.
		/// </summary>
		public IndicatorFillPolicy ItemIndicatorsFillPolicy { get; set; }

		/// <summary>
		/// Declared const rather than static readonly so it can serve as a case label in
		/// ReadXmlElement.
		/// </summary>
		public const string Query_XMLTAG = "Query";

		/// <summary>
		/// The names matter for reading: ReadXmlElement puts a query named "AQ" into ArcQuery and
		/// any other query into NodeQuery, so the node query must not be renamed to "AQ".
		/// </summary>
		public ReportQueryDef NodeQuery { get; set; } = new ReportQueryDef() { Name = "NQ" };
		public ReportQueryDef ArcQuery { get; set; } = new ReportQueryDef() { Name = "AQ" };

		/// <summary>
		/// An empty column name here means nothing is configured; GetColumnName then returns the
		/// matching Def* key itself as the column name.
		/// </summary>
		public string NodeRefColumn { get; set; } = string.Empty;
		public string NodeShapeColumn { get; set; } = string.Empty;
		public string NodeBackgroundColorColumn { get; set; } = string.Empty;
		public string NodeToolTipColumn { get; set; } = string.Empty;
		public string NodeLegendTextColumn { get; set; } = string.Empty;
		public string NodeLegendGroupColumn { get; set; } = string.Empty;
		public string NodeIconNameColumn { get; set; } = string.Empty;
		public string NodeViewColumn { get; set; } = string.Empty;

		public string NodeTextColorColumn { get; set; } = string.Empty;
		public string DefaultNodeLabelAreaName { get; set; } = "Rect1";

		/// <summary>
		/// Get-only; ReadXmlElement appends each IndicatorRule child to it without clearing it
		/// first.
		/// </summary>
		public NameableObjectArray IndicatorRules { get; } = new NameableObjectArray();

		public string StartNodeRefColumn { get; set; } = string.Empty;
		public string EndNodeRefColumn { get; set; } = string.Empty;
		public string ArcLabelColumn { get; set; } = string.Empty;
		public string ArcLabelPositionColumn { get; set; } = string.Empty;
		public string ArcReferenceColumn { get; set; } = string.Empty;
		public string ArcColorColumn { get; set; } = string.Empty;
		public string ArcLabelBackColorColumn { get; set; } = string.Empty;
		public string ArcLabelTextColorColumn { get; set; } = string.Empty;
		public string ArcLabelTextSizeColumn { get; set; } = string.Empty;
		public string ArcLabelBorderColorColumn { get; set; } = string.Empty;
		public string ArcLineStyleColumn { get; set; } = string.Empty;
		public string ArcLineWidthColumn { get; set; } = string.Empty;
		public string ArcLegendTextColumn { get; set; } = string.Empty;
		public string ArcLegendGroupColumn { get; set; } = string.Empty;
		public string ArcViewColumn { get; set; } = string.Empty;
		public string ArcToolTipColumn { get; set; } = string.Empty;

		/// <summary>
		/// ReadXmlElement tells the two arrows apart only by Name: "EndArrowDef" goes to
		/// EndArrowDef and every other name to StartArrowDef.
		/// </summary>
		public ArcArrowDef StartArrowDef { get; set; } = new ArcArrowDef() { Name = "StartArrowDef" };
		public ArcArrowDef EndArrowDef { get; set; } = new ArcArrowDef() { Name = "EndArrowDef" };

		static AlfaLinkArrowStyle[] _allowedArrowStyles;
		public static IEnumerable<AlfaLinkArrowStyle> AllowedArrowStyles => _allowedArrowStyles;

		/// <summary>
		/// Every DashStyle value except Custom, sorted by name, so the list comes out as Dash,
		/// DashDot, DashDotDot, Dot, Solid; it is rebuilt each time it is enumerated.
		/// </summary>
		public static IEnumerable<DashStyle> AllowedDashStyles => Enum.GetValues(typeof(DashStyle)).Cast<DashStyle>().Where(v => v != DashStyle.Custom).OrderBy(v => Enum.GetName(typeof(DashStyle), v));

		StringImageObject defaultNodeShapeSourceDesign = new StringImageObject();
		/// <summary>
		/// The setter also copies the wrapped object into DefaultNodeShapeSource, which becomes
		/// null when that object is not a string; only the string form is written and read back,
		/// and ReadXml never rebuilds this design object.
		/// </summary>
		public StringImageObject DefaultNodeShapeSourceDesign { get => defaultNodeShapeSourceDesign; set { defaultNodeShapeSourceDesign = value; DefaultNodeShapeSource = value.Object as string; } }
		public string DefaultNodeShapeSource { get; set; } = "ApplicationItem:Application";
		public AlfaDecorationPosition DefaultArcLabelPosition { get; set; } = AlfaDecorationPosition.None;
		public Color DefaultNodeBackgroundColor { get; set; } = Color.White;
		public Color DefaultArcColor { get; set; } = Color.Black;
		public Color DefaultArcLabelBackColor { get; set; } = Color.Black;
		public Color DefaultArcLabelTextColor { get; set; } = Color.Black;
		public Color DefaultArcLabelBorderColor { get; set; } = Color.Black;
		/// <summary>
		/// Left at the enum default, DashStyle.Solid, until set or read.
		/// </summary>
		public DashStyle DefaultArcLineStyle { get; set; }
		public int DefaultArcLineWidth { get; set; } = 1;

		public string LayoutName { get; set; } = string.Empty;
		public string ItemSizeName { get; set; } = string.Empty;

		public string FormatName { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;

		public AlfaNameValueCollection NodeLabelsCollection { get; set; } = new AlfaNameValueCollection();

		/// <summary>
		/// MinNodeDistance and MinArcLength start at the same values as these two constants.
		/// </summary>
		public const int DefaultMinModeDistance = 50;
		public int MinArcLength { get; set; } = 40;
		public int MinNodeDistance { get; set; } = 50;
		public int PreferredConnectorsBusesNumber { get; set; } = 2;

		public const int DefaultMinArcLength = 40;

		public NodeArcReportNodeGroupingDef GroupingDef { get; set; } = new NodeArcReportNodeGroupingDef();

		public bool EnableConnectionsHighlighting { get; set; } = true;
		/// <summary>
		/// The colour and its opacity are stored apart; both are written as attributes and read
		/// back in separate cases.
		/// </summary>
		public Color HighlightingColorOpaque { get; set; } = AlfaColorTranslator.FromHtml("#08293F");
		public float HighlightingOpacity { get; set; } = 0.7f;

		/// <summary>
		/// Filled anew on each GetColumnName call from the current property values, so later
		/// property changes always show up in its lookups.
		/// </summary>
		private Dictionary<string, string> _colNamesMap;

		public Color SelectionColor { get; set; } = AlfaColorTranslator.FromHtml("#08293F");

		/// <summary>
		/// Logical column keys accepted by GetColumnName; each one is also the column name returned
		/// when its property is empty.
		/// </summary>
		public static readonly string DefNodeRefColumn = "NodeReferenceColumn";
		public static readonly string DefNodeShapeColumn = "NodeShapeColumn";
		public static readonly string DefNodeBackColorColumn = "NodeBackColorColumn";
		public static readonly string DefNodeToolTipColumn = "NodeToolTipColumn";
		public static readonly string DefNodeLegendTextColumn = "NodeLegendTextColumn";
		public static readonly string DefNodeLegendGroupColumn = "NodeLegendGroupColumn";
		public static readonly string DefNodeIconNameColumn = "NodeIconNameColumn";
		public static readonly string DefNodeViewColumn = "NodeViewColumn";
		public static readonly string DefNodeTextColorColumn = "NodeTextColorColumn";
		public static readonly string DefStartNodeRefColumn = "StartNodeReferenceColumn";
		public static readonly string DefEndNodeRefColumn = "EndNodeReferenceColumn";
		public static readonly string DefArcLabelColumn = "ArcLabelColumn";
		public static readonly string DefArcLabelPositionColumn = "ArcLabelPositionColumn";
		public static readonly string DefArcRefColumn = "ArcReferenceColumn";
		public static readonly string DefArcColorColumn = "ArcColorColumn";
		public static readonly string DefArcLabelBackColorColumn = "ArcLabelBackColorColumn";
		public static readonly string DefArcLabelTextColorColumn = "ArcLabelTextColorColumn";
		public static readonly string DefArcLabelTextSizeColumn = "ArcLabelTextSizeColumn";
		public static readonly string DefArcLabelBorderColorColumn = "ArcLabelBorderColorColumn";
		public static readonly string DefArcLegendTextColumn = "ArcLegendTextColumn";
		public static readonly string DefArcLegendGroupColumn = "ArcLegendGroupColumn";
		public static readonly string DefArcViewColumn = "ArcViewColumn";
		public static readonly string DefArcToolTipColumn = "ArcToolTipColumn";
		/// <summary>
		/// Suffixes that GetArrowColumnName appends to an arrow prefix, giving fallback names such
		/// as "StartArrowArrowStyleCol" or "EndArrowArrowSizeCol".
		/// </summary>
		public static readonly string DefArrowStyleColumnEnding = "ArrowStyleCol";
		public static readonly string DefArrowSizeColumnEnding = "ArrowSizeCol";
		public static readonly string DefArcLineStyleColumn = "ArcLineStyleColumn";
		public static readonly string DefArcLineWidthColumn = "ArcLineWidthColumn";
		/// <summary>
		/// GetArrowColumnName compares its arrow name with StartArrowPropPrefix; any other value
		/// picks the end arrow.
		/// </summary>
		public static readonly string StartArrowPropPrefix = "StartArrow";
		public static readonly string EndArrowPropPrefix = "EndArrow";

		public bool ConnectorsBusRouting { get; set; }

		public BusOrientation ConnectorsBusOrientation { get; set; }

		public bool EnableInNodeRendering { get; set; } = false;
		public bool IsSavedDiagramShared { get; set; } = false;

		/// <summary>
		/// Settings for the arrow at one end of an arc: the columns holding per-row style and size,
		/// and the default style and size used when no column applies.
		/// </summary>
		public class ArcArrowDef : IAlfaXmlSerializable
		{
			public string XmlElementTag => XMLTAG;
			public const string XMLTAG = "ArcArrowDef";

			public string ShapeColumn { get; set; } = string.Empty;
			public string SizeColumn { get; set; } = string.Empty;
			public AlfaLinkArrowSize DefaultArrowSize { get; set; } = AlfaLinkArrowSize.Large;
			public string Name { get; set; } = string.Empty;
			public AlfaLinkArrowStyle DefaultArrowStyle { get; set; }

			public override string ToString()
			{
				// Joins the four parts with "; " and trims spaces and semicolons at both ends
				// only; with both columns empty, "; ; style; size" becomes "style; size", but an
				// empty column in the middle, as in "A; ; style; size", is kept.
				return string.Join("; ", new[] { ShapeColumn, SizeColumn, DefaultArrowStyle.ToString(), DefaultArrowSize.ToString() }).Trim(' ', ';');
			}

			/// <summary>
			/// Reads the attributes of the current element only and never moves past it; unknown
			/// attributes are ignored, and a style or size that does not parse leaves the current
			/// value in place.
			/// </summary>
			public void ReadXml(XmlReader xmlReader)
			{
				for (int i = 0; i < xmlReader.AttributeCount; ++i)
				{
					xmlReader.MoveToAttribute(i);

					// Enum.TryParse is case-sensitive here and also accepts numeric strings.
					switch (xmlReader.Name)//metata - attrs
					{
						case "Name":
							Name = xmlReader.Value;
							break;
						case "ShapeColumn":
							ShapeColumn = xmlReader.Value;
							break;
						case "SizeColumn":
							SizeColumn = xmlReader.Value;
							break;
						case "DefaultArrowStyle":
							AlfaLinkArrowStyle parsedStyle;
							if (Enum.TryParse(xmlReader.Value, out parsedStyle))
								DefaultArrowStyle = parsedStyle;
							break;
						case "DefaultArrowSize":
							AlfaLinkArrowSize parsedSize;
							if (Enum.TryParse(xmlReader.Value, out parsedSize))
								DefaultArrowSize = parsedSize;
							break;
						default:
							break;
					}
				}
			}

			/// <summary>
			/// Name and the two columns are written only when they are non-empty, while style and
			/// size are always written, so reading always finds them.
			/// </summary>
			public void WriteXml(AlfaXmlWriter xmlWriter)
			{
				xmlWriter.WriteStartElement(XMLTAG);
				if (!string.IsNullOrEmpty(Name))
					xmlWriter.WriteAttributeString("Name", Name);
				if (!ShapeColumn.IsEmptyOrNull())
					xmlWriter.WriteAttributeString("ShapeColumn", ShapeColumn);
				if (!SizeColumn.IsEmptyOrNull())
					xmlWriter.WriteAttributeString("SizeColumn", SizeColumn);
				xmlWriter.WriteAttributeString("DefaultArrowStyle", DefaultArrowStyle.ToString());
				xmlWriter.WriteAttributeString("DefaultArrowSize", DefaultArrowSize.ToString());
				xmlWriter.WriteEndElement();
			}
		}

		public NodeArcReportDef()
		{
		}

		public NodeArcReportDef(IAlfaContext cntx)
		{
		}

		/// <summary>
		/// Returns the configured column name for a logical key. Example: with ArcColorColumn set
		/// to "Colour", GetColumnName(DefArcColorColumn) gives "Colour"; with it empty it gives
		/// "ArcColorColumn"; a key not in the map, such as an arrow column key, gives an empty
		/// string.
		/// </summary>
		public string GetColumnName(string aColumnType)
		{
			{
				// A dictionary initializer throws ArgumentException on a repeated key, so every
				// new entry needs a key of its own.
				_colNamesMap = new Dictionary<string, string>()
				{
					{ DefNodeRefColumn, NodeRefColumn },
					{ DefNodeShapeColumn, NodeShapeColumn },
					{ DefStartNodeRefColumn, StartNodeRefColumn },
					{ DefEndNodeRefColumn, EndNodeRefColumn },
					{ DefArcLabelColumn, ArcLabelColumn },
					{ DefArcLabelPositionColumn, ArcLabelPositionColumn },
					{ DefNodeBackColorColumn, NodeBackgroundColorColumn },
					{ DefArcRefColumn, ArcReferenceColumn },
					{ DefArcColorColumn, ArcColorColumn },
					{ DefArcLabelBackColorColumn, ArcLabelBackColorColumn },
					{ DefArcLabelTextColorColumn, ArcLabelTextColorColumn },
					{ DefArcLabelTextSizeColumn, ArcLabelTextSizeColumn },
					{ DefArcLabelBorderColorColumn, ArcLabelBorderColorColumn },
					{ DefArcLineStyleColumn, ArcLineStyleColumn },
					{ DefArcLineWidthColumn, ArcLineWidthColumn },
					{ DefNodeToolTipColumn, NodeToolTipColumn },
					{ DefNodeLegendTextColumn, NodeLegendTextColumn },
					{ DefNodeLegendGroupColumn, NodeLegendGroupColumn },
					{ DefArcLegendTextColumn, ArcLegendTextColumn },
					{ DefArcLegendGroupColumn, ArcLegendGroupColumn },
					{ DefNodeIconNameColumn, NodeIconNameColumn },
					{ DefNodeViewColumn, NodeViewColumn },
					{ DefNodeTextColorColumn, NodeTextColorColumn },
					{ DefArcViewColumn, ArcViewColumn },
					{ DefArcToolTipColumn, ArcToolTipColumn },
				};
			}
			string value;
			// A null key makes TryGetValue throw ArgumentNullException instead of returning empty.
			if (!_colNamesMap.TryGetValue(aColumnType, out value))
				return string.Empty;
			if (!value.IsEmptyOrNull())
				return value;
			return aColumnType;
		}

		/// <summary>
		/// Any column type other than DefArrowStyleColumnEnding is treated as a size column. The
		/// fallback name is built from the given arrow name, so
		/// GetArrowColumnName(DefArrowSizeColumnEnding, "EndArrow") gives "EndArrowArrowSizeCol"
		/// when EndArrowDef.SizeColumn is empty.
		/// </summary>
		public string GetArrowColumnName(string aColumnType, string anArrowName)
		{
			var arrow = StartArrowPropPrefix.Equals(anArrowName) ? StartArrowDef : EndArrowDef;
			if (aColumnType == DefArrowStyleColumnEnding)
			{
				if (!arrow.ShapeColumn.IsEmptyOrNull())
					return arrow.ShapeColumn;
				return $"{anArrowName}{DefArrowStyleColumnEnding}";
			}
			else
			{
				if (!arrow.SizeColumn.IsEmptyOrNull())
					return arrow.SizeColumn;
				return $"{anArrowName}{DefArrowSizeColumnEnding}";
			}
		}

		public void ReadXml(string aDef)
		{
			// An empty string leaves every setting unchanged; a null string would reach
			// StringReader, which throws ArgumentNullException.
			if (aDef == string.Empty)
				return;
			using (StringReader sr = new StringReader(aDef))
			using (XmlTextReader xmlReader = new XmlTextReader(sr))
			{
				// With no resolver, external DTDs or entities named in the text are not fetched
				// while parsing.
				xmlReader.XmlResolver = null;
				// Stops at the first end tag it sees, so the definition element must come before
				// any closing tag in the text; a non-empty definition consumes its own end tag
				// inside the nested ReadXml.
				while (xmlReader.Read())
				{
					switch (xmlReader.NodeType)
					{
						case XmlNodeType.Element:
							if (xmlReader.Name == XMLTAG)
								ReadXml(xmlReader);
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
		}

		/// <summary>
		/// The reader must be positioned on the definition's start element. Attributes are read
		/// first and the child elements after them; any setting whose attribute is missing keeps
		/// its current value.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; ++i)
			{
				reader.MoveToAttribute(i);

				switch (reader.Name)//metata - attrs
				{
					case "ShowArcLabel":
						try
						{
							// XmlConvert.ToBoolean accepts only "true", "false", "1" or "0" around
							// optional whitespace; anything else throws, and the empty catch keeps
							// the previous value.
							ShowArcLabel = XmlConvert.ToBoolean(reader.Value);
						}
						catch
						{
						}
						break;

					case "ShowLegend":
						try
						{
							ShowLegend = XmlConvert.ToBoolean(reader.Value);
						}
						catch
						{ }
						break;
					case "NodeRefColumn":
						NodeRefColumn = reader.Value;
						break;
					case "NodeShapeColumn":
						NodeShapeColumn = reader.Value;
						break;
					case "NodeToolTipColumn":
						NodeToolTipColumn = reader.Value;
						break;
					case "StartNodeRefColumn":
						StartNodeRefColumn = reader.Value;
						break;
					case "EndNodeRefColumn":
						EndNodeRefColumn = reader.Value;
						break;
					case "ArcLabelColumn":
						ArcLabelColumn = reader.Value;
						break;
					case "ArcLabelPositionColumn":
						ArcLabelPositionColumn = reader.Value;
						break;
					case "DefaultNodeShapeSource":
						DefaultNodeShapeSource = reader.Value;
						break;
					case "DefaultNodeLabelAreaName":
						DefaultNodeLabelAreaName = reader.Value;
						break;
					case "LayoutName":
						LayoutName = reader.Value;
						break;
					case "ItemSizeName":
						ItemSizeName = reader.Value;
						break;
					case "FormatName":
						FormatName = reader.Value;
						break;
					case "IsLandscape":
						try
						{
							IsLandscape = XmlConvert.ToBoolean(reader.Value);
						}
						catch
						{ }
						break;
					case "DefaultArcLabelPosition":
						AlfaDecorationPosition labelPos;
						if (Enum.TryParse(reader.Value, out labelPos))
							DefaultArcLabelPosition = labelPos;
						break;
					case "NodeBackgroundColorColumn":
						NodeBackgroundColorColumn = reader.Value;
						break;
					case "NodeLegendTextColumn":
						NodeLegendTextColumn = reader.Value;
						break;
					case "NodeLegendGroupColumn":
						NodeLegendGroupColumn = reader.Value;
						break;
					case "ArcReferenceColumn":
						ArcReferenceColumn = reader.Value;
						break;
					case "ArcColorColumn":
						ArcColorColumn = reader.Value;
						break;
					case "ArcLabelBackColorColumn":
						ArcLabelBackColorColumn = reader.Value;
						break;
					case "ArcLabelTextColorColumn":
						ArcLabelTextColorColumn = reader.Value;
						break;
					case "ArcLabelTextSizeColumn":
						ArcLabelTextSizeColumn = reader.Value;
						break;
					case "ArcLabelBorderColorColumn":
						ArcLabelBorderColorColumn = reader.Value;
						break;
					case "ArcLineStyleColumn":
						ArcLineStyleColumn = reader.Value;
						break;
					case "ArcLineWidthColumn":
						ArcLineWidthColumn = reader.Value;
						break;
					case "ArcLegendTextColumn":
						ArcLegendTextColumn = reader.Value;
						break;
					case "ArcLegendGroupColumn":
						ArcLegendGroupColumn = reader.Value;
						break;
					case "ArcViewColumn":
						ArcViewColumn = reader.Value;
						break;
					case "ArcToolTipColumn":
						ArcToolTipColumn = reader.Value;
						break;
					case "NodeIconNameColumn":
						NodeIconNameColumn = reader.Value;
						break;
					case "NodeViewColumn":
						NodeViewColumn = reader.Value;
						break;
					case "NodeTextColorColumn":
						NodeTextColorColumn = reader.Value;
						break;
					case "DefaultNodeBackgroundColor":
						try
						{
							// A colour that AlfaColorTranslator.FromHtml cannot convert is ignored
							// here, so the previous colour stays in place.
							DefaultNodeBackgroundColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch
						{ }
						break;
					case "DefaultArcColor":
						try
						{
							DefaultArcColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch
						{ }
						break;
					case "DefaultArcLabelBackColor":
						try
						{
							DefaultArcLabelBackColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch
						{ }
						break;
					case "DefaultArcLabelTextColor":
						try
						{
							DefaultArcLabelTextColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch
						{ }
						break;
					case "DefaultArcLabelBorderColor":
						try
						{
							DefaultArcLabelBorderColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch
						{ }
						break;
					case "DefaultArcLineStyle":
						try
						{
							// Enum.Parse is case-sensitive; an unknown name throws and the current
							// line style stays.
							DefaultArcLineStyle = (DashStyle)Enum.Parse(typeof(DashStyle), reader.Value);
						}
						catch
						{ }
						break;
					case "DefaultArcLineWidth":
						try
						{
							// Int32.Parse uses the current culture; text that is not a number or
							// that overflows an int leaves the previous width in place.
							DefaultArcLineWidth = Int32.Parse(reader.Value);
						}
						catch
						{ }
						break;
					case "Name":
						Name = reader.Value;
						break;
					case "ItemIndicatorsFillPolicy":
						IndicatorFillPolicy fillPolicy;
						if (Enum.TryParse(reader.Value, out fillPolicy))
							ItemIndicatorsFillPolicy = fillPolicy;
						break;
					case "EnableConnectionsHighlighting":
						try
						{
							// In this case and the ones after it, an unparsable value is logged at
							// debug level instead of being ignored silently, and the property
							// keeps its previous value.
							var val = XmlConvert.ToBoolean(reader.Value);
							EnableConnectionsHighlighting = val;
						}
						catch (Exception exception)
						{
							LogHelper.WriteDebug(LogSubjects.Debug, exception.Message, exception);
						}
						break;
					case "HighlightingColorOpaque":
						HighlightingColorOpaque = AlfaColorTranslator.FromHtml(reader.Value);
						break;
					case "HighlightingOpacity":
						try
						{
							// XmlConvert reads the number in invariant format and stores it as
							// parsed, so "0.25" becomes 0.25.
							var val = XmlConvert.ToSingle(reader.Value);
							HighlightingOpacity = val;
						}
						catch (Exception exception)
						{
							LogHelper.WriteDebug(LogSubjects.Debug, exception.Message, exception);
						}
						break;
					case "SelectionColor":
						SelectionColor = AlfaColorTranslator.FromHtml(reader.Value);
						break;
					case "MinNodeDistance":
						try
						{
							var val = XmlConvert.ToInt32(reader.Value);
							MinNodeDistance = val;
						}
						catch (Exception exception)
						{
							LogHelper.WriteDebug(LogSubjects.Debug, exception.Message, exception);
						}
						break;
					case "ConnectorsBusRouting":
						try
						{
							var val = XmlConvert.ToBoolean(reader.Value);
							ConnectorsBusRouting = val;
							break;
						}
						catch (Exception exception)
						{
							LogHelper.WriteDebug(LogSubjects.Debug, exception.Message, exception);
						}
						break;
					case "ConnectorsBusOrientation":
						BusOrientation busOrientation;
						if (Enum.TryParse(reader.Value, out busOrientation))
							ConnectorsBusOrientation = busOrientation;
						break;
					case "PreferredConnectorsBusesNumber":
						try
						{
							var val = XmlConvert.ToInt32(reader.Value);
							PreferredConnectorsBusesNumber = val;
						}
						catch (Exception exception)
						{
							LogHelper.WriteDebug(LogSubjects.Debug, exception.Message, exception);
						}
						break;
					case "EnableInNodeRendering":
						try
						{
							var val = XmlConvert.ToBoolean(reader.Value);
							EnableInNodeRendering = val;
						}
						catch(Exception exception)
						{
							LogHelper.WriteDebug(LogSubjects.Debug, exception.Message, exception);
                        }
						break;
					case "IsSavedDiagramShared":
						try
						{
							var val = XmlConvert.ToBoolean(reader.Value);
							IsSavedDiagramShared = val;
						}
						catch (Exception exception)
						{
							LogHelper.WriteDebug(LogSubjects.Debug, exception.Message, exception);
						}
						break;
				}
			}

			// Moves the reader back from the last attribute to the element itself; without this
			// step IsEmptyElement and the following Read would act on an attribute node.
			reader.MoveToElement();
			
			// A self-closing element has neither children nor an end tag, so reading on would run
			// into the content that follows it.
			if (reader.IsEmptyElement)
				return;

			// Returns at the first end tag at this level, so each child reader must leave the
			// reader no earlier than its child's own end tag.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						ReadXmlElement(reader);
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		private void ReadXmlElement(XmlReader reader)
		{
			// Elements with any other name are passed over without consuming anything.
			switch (reader.Name)
			{
				case Query_XMLTAG:
					{
						// A query without a Name, or with any name other than "AQ", replaces
						// NodeQuery.
						ReportQueryDef query = new ReportQueryDef();
						query.ReadXml(reader);
						if (query.Name == "AQ")
							ArcQuery = query;
						else
							NodeQuery = query;
					}
					break;

				case "ArcArrowDef":
					{
						var arrow = new ArcArrowDef();
						arrow.ReadXml(reader);
						if (arrow.Name == "EndArrowDef")
							EndArrowDef = arrow;
						else
							StartArrowDef = arrow;
					}
					break;
				case "NodeLabelsCollection":
					{
						// Labels read earlier are dropped. Disposing the subtree reader leaves the
						// outer reader on this element's end tag, so the loop in ReadXml goes on
						// with the next sibling.
						NodeLabelsCollection.Clear();
						using (XmlReader xr = reader.ReadSubtree())
						{
							NodeLabelsCollection.ReadXml(xr);
						}
					}
					break;

				case "IndicatorRule":
					{
						// Rules are appended in document order, the same order in which WriteXml
						// emits them.
						ReportIndicatorRule indicatorRule = new ReportIndicatorRule();
						indicatorRule.ReadXml(reader);
						IndicatorRules.Add(indicatorRule);
					}
					break;
				case "NodeArcReportNodeGroupingDef":
					{
						// The grouping definition is replaced as a whole, not merged with the
						// current one.
						var groupingDef = new NodeArcReportNodeGroupingDef();
						groupingDef.ReadXml(reader);
						GroupingDef = groupingDef;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Every attribute is written before the first child element, because an XML writer accepts
		/// attributes only right after the start tag. The children follow in a fixed order: labels,
		/// node query, arc query, start arrow, end arrow, grouping, indicator rules.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);

			// XmlConvert writes "true" or "false", which XmlConvert.ToBoolean reads back.
			writer.WriteAttributeString("ShowArcLabel", XmlConvert.ToString(ShowArcLabel));
			writer.WriteAttributeString("ShowLegend", XmlConvert.ToString(ShowLegend));
			writer.WriteAttributeString("IsLandscape", XmlConvert.ToString(IsLandscape));

			writer.WriteAttributeString("DefaultArcLabelPosition", DefaultArcLabelPosition.ToString());
			writer.WriteAttributeString("DefaultNodeBackgroundColor", AlfaColorTranslator.ToHtml(DefaultNodeBackgroundColor));
			writer.WriteAttributeString("DefaultArcColor", AlfaColorTranslator.ToHtml(DefaultArcColor));
			writer.WriteAttributeString("DefaultArcLabelBackColor", AlfaColorTranslator.ToHtml(DefaultArcLabelBackColor));
			writer.WriteAttributeString("DefaultArcLabelTextColor", AlfaColorTranslator.ToHtml(DefaultArcLabelTextColor));
			writer.WriteAttributeString("DefaultArcLabelBorderColor", AlfaColorTranslator.ToHtml(DefaultArcLabelBorderColor));
			writer.WriteAttributeString("DefaultArcLineStyle", DefaultArcLineStyle.ToString());
			// The "0" format writes the width as a plain integer for Int32.Parse to read back.
			writer.WriteAttributeString("DefaultArcLineWidth", DefaultArcLineWidth.ToString("0"));
			writer.WriteAttributeString("ConnectorsBusRouting", XmlConvert.ToString(ConnectorsBusRouting));
			writer.WriteAttributeString("ConnectorsBusOrientation", ConnectorsBusOrientation.ToString());
			writer.WriteAttributeString("PreferredConnectorsBusesNumber", XmlConvert.ToString(PreferredConnectorsBusesNumber));

			// Written only when true; a missing attribute leaves the property at its initial value
			// of false.
			if (EnableInNodeRendering)
				writer.WriteAttributeString("EnableInNodeRendering", XmlConvert.ToString(EnableInNodeRendering));

			if (IsSavedDiagramShared)
				writer.WriteAttributeString("IsSavedDiagramShared", XmlConvert.ToString(IsSavedDiagramShared));

            // Empty column names are left out; on reading, a missing attribute leaves the property
            // at its initial empty string, which gives back the same value.
            if (!NodeRefColumn.IsEmptyOrNull())
				writer.WriteAttributeString("NodeRefColumn", NodeRefColumn);
            if (!NodeShapeColumn.IsEmptyOrNull())
                writer.WriteAttributeString("NodeShapeColumn", NodeShapeColumn);
            if (!NodeToolTipColumn.IsEmptyOrNull())
                writer.WriteAttributeString("NodeToolTipColumn", NodeToolTipColumn);
			if (!NodeLegendTextColumn.IsEmptyOrNull())
				writer.WriteAttributeString("NodeLegendTextColumn", NodeLegendTextColumn);
			if (!NodeLegendGroupColumn.IsEmptyOrNull())
				writer.WriteAttributeString("NodeLegendGroupColumn", NodeLegendGroupColumn);
			if (!StartNodeRefColumn.IsEmptyOrNull())
                writer.WriteAttributeString("StartNodeRefColumn", StartNodeRefColumn);
            if (!EndNodeRefColumn.IsEmptyOrNull())
                writer.WriteAttributeString("EndNodeRefColumn", EndNodeRefColumn);
            if (!ArcLabelColumn.IsEmptyOrNull())
                writer.WriteAttributeString("ArcLabelColumn", ArcLabelColumn);
            if (!ArcLabelPositionColumn.IsEmptyOrNull())
                writer.WriteAttributeString("ArcLabelPositionColumn", ArcLabelPositionColumn);
            // When this is empty or null the attribute is left out, and reading that XML back
            // keeps the initializer value "ApplicationItem:Application" instead of an empty one;
            // DefaultNodeLabelAreaName behaves the same way with "Rect1".
            if (!DefaultNodeShapeSource.IsEmptyOrNull())
                writer.WriteAttributeString("DefaultNodeShapeSource", DefaultNodeShapeSource);
			if (!DefaultNodeLabelAreaName.IsEmptyOrNull())
				writer.WriteAttributeString("DefaultNodeLabelAreaName", DefaultNodeLabelAreaName);
            if (!NodeBackgroundColorColumn.IsEmptyOrNull())
                writer.WriteAttributeString("NodeBackgroundColorColumn", NodeBackgroundColorColumn);
            if (!ArcReferenceColumn.IsEmptyOrNull())
                writer.WriteAttributeString("ArcReferenceColumn", ArcReferenceColumn);
            if (!ArcColorColumn.IsEmptyOrNull())
                writer.WriteAttributeString("ArcColorColumn", ArcColorColumn);
			if (!ArcLabelBackColorColumn.IsEmptyOrNull())
				writer.WriteAttributeString("ArcLabelBackColorColumn", ArcLabelBackColorColumn);
			if (!ArcLabelTextColorColumn.IsEmptyOrNull())
				writer.WriteAttributeString("ArcLabelTextColorColumn", ArcLabelTextColorColumn);
			if (!ArcLabelTextSizeColumn.IsEmptyOrNull())
				writer.WriteAttributeString("ArcLabelTextSizeColumn", ArcLabelTextSizeColumn);
			if (!ArcLabelBorderColorColumn.IsEmptyOrNull())
				writer.WriteAttributeString("ArcLabelBorderColorColumn", ArcLabelBorderColorColumn);
			if (!ArcLineStyleColumn.IsEmptyOrNull())
				writer.WriteAttributeString("ArcLineStyleColumn", ArcLineStyleColumn);
			if (!ArcLineWidthColumn.IsEmptyOrNull())
				writer.WriteAttributeString("ArcLineWidthColumn", ArcLineWidthColumn);
			if (!ArcLegendTextColumn.IsEmptyOrNull())
				writer.WriteAttributeString("ArcLegendTextColumn", ArcLegendTextColumn);
			if (!ArcLegendGroupColumn.IsEmptyOrNull())
				writer.WriteAttributeString("ArcLegendGroupColumn", ArcLegendGroupColumn);
            if (!ArcViewColumn.IsEmptyOrNull())
                writer.WriteAttributeString("ArcViewColumn", ArcViewColumn);
            if (!ArcToolTipColumn.IsEmptyOrNull())
                writer.WriteAttributeString("ArcToolTipColumn", ArcToolTipColumn);
            if (!NodeIconNameColumn.IsEmptyOrNull())
                writer.WriteAttributeString("NodeIconNameColumn", NodeIconNameColumn);
            if (!NodeViewColumn.IsEmptyOrNull())
                writer.WriteAttributeString("NodeViewColumn", NodeViewColumn);
            if (NodeTextColorColumn.HasContent())
                writer.WriteAttributeString("NodeTextColorColumn", NodeTextColorColumn);
            if (!LayoutName.IsEmptyOrNull())
                writer.WriteAttributeString("LayoutName", LayoutName);
            if (!ItemSizeName.IsEmptyOrNull())
                writer.WriteAttributeString("ItemSizeName", ItemSizeName);
            if (!FormatName.IsEmptyOrNull())
                writer.WriteAttributeString("FormatName", FormatName);
            if (!Name.IsEmptyOrNull())
                writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ItemIndicatorsFillPolicy", ItemIndicatorsFillPolicy.ToString());
            writer.WriteAttributeString("EnableConnectionsHighlighting", XmlConvert.ToString(EnableConnectionsHighlighting));
            // Written only for a colour other than Color.Empty; when the attribute is missing,
            // reading keeps the current colour.
            if (HighlightingColorOpaque != Color.Empty)
                writer.WriteAttributeString("HighlightingColorOpaque", AlfaColorTranslator.ToHtml(HighlightingColorOpaque));
            // Written in invariant format so XmlConvert.ToSingle can read it back in any culture.
            writer.WriteAttributeString("HighlightingOpacity", XmlConvert.ToString(HighlightingOpacity));
            if (SelectionColor != Color.Empty)
                writer.WriteAttributeString("SelectionColor", AlfaColorTranslator.ToHtml(SelectionColor));
            writer.WriteAttributeString("MinNodeDistance", XmlConvert.ToString(MinNodeDistance));

            // The wrapper element is written here and the collection writes only what goes inside
            // it; reading matches this by handing ReadSubtree of the wrapper to the collection.
            writer.WriteStartElement("NodeLabelsCollection");
			NodeLabelsCollection.WriteXml(writer);
			writer.WriteEndElement();

			// Both queries carry their Name in the output, which is how ReadXmlElement routes them
			// back to the right property.
			NodeQuery.WriteXml(writer);
            ArcQuery.WriteXml(writer);
            StartArrowDef.WriteXml(writer);
            EndArrowDef.WriteXml(writer);
			GroupingDef.WriteXml(writer);

			// Cast throws InvalidCastException if IndicatorRules holds anything other than a
			// ReportIndicatorRule.
			foreach (var indicatorRule in IndicatorRules.Cast<ReportIndicatorRule>())
			{
				indicatorRule.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
    }

}
