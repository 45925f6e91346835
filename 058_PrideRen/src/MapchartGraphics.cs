/*
 * Turns a map chart's data points, markers and connectors, together with its MapChartDef settings,
 * into the FusionCharts JSON returned by CreateFusionChartJSON. That JSON holds a chart attribute
 * object, a data array, a markers object with shapes, items and connectors, and an optional
 * colorrange. Each entity type has its own converter, which adds optional keys only when values
 * are set and adds link properties when the entity has a reference or a view. MapChartMarkerShape
 * holds shape settings with an XML read/write pair, and marker items get their radius by looking
 * up their shape's Id in MapChartDef.MarkerShapes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Globalization;
using QuanoLix;
using AlfaCore;
using QuanoLix.Utilities;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PrideRen
{
	public class MapChartGraphics: AlfaFusionChartsBusinessGraphicBase
	{
		/// <summary>
		/// Points whose Value is still double.MinValue are left out of the data array; the others
		/// are written under their Id.
		/// </summary>
		private ChartPointArray points = new ChartPointArray();
		private MapChartDef def = new MapChartDef();
		private List<MapChartMarker> markers = new List<MapChartMarker>();
		private List<MapChartConnection> connections = new List<MapChartConnection>();

		public MapChartGraphics()
		{
		}

		public ChartPointArray Points
		{
			get
			{
				return points;
			}
		}

		public MapChartDef ChartDef
		{
			get
			{
				return def;
			}
			set
			{
				def = value;
			}
		}

		public List<MapChartMarker> Markers
		{
			get
			{
				return markers;
			}
		}

		public List<MapChartConnection> Connections
		{
			get
			{
				return connections;
			}
		}

		/// <summary>
		/// Connections are not counted, so a chart that holds only connections reports itself
		/// empty.
		/// </summary>
		public override bool IsEmpty
		{
			get
			{
				return points.Count == 0 && markers.Count == 0;
			}
		}

		public override bool IsRefEmpty
		{
			get
			{
				bool bEmpty = IsEmpty;

				return true;
			}
		}

		public override void PreRender()
		{
		}

		protected override void SetCustomBusinessContent()
		{
		}

		/// <summary>
		/// Only points trigger the script, so a chart with markers but no points is not empty yet
		/// renders no script.
		/// </summary>
		protected override bool JsCodeMustBeRendered()
		{
			return points.Count > 0;
		}

		/// <summary>
		/// An empty MapName selects the world map; a MapName of "europe" gives "maps/europe".
		/// </summary>
		protected override string GetFusionChartName()
		{
			if (def.MapName != "")
			{
				return "maps/" + def.MapName;
			}
			return "maps/world";
		}

		private TextAttributes GetChartCaptionAttr()
		{
			return new TextAttributes("Arial", 14, FontStyle.Regular, Color.FromArgb(85,85,85));
		}

		/// <summary>
		/// The converters run while the JArrays are built here, so changes made later to points,
		/// markers or def do not reach the returned object.
		/// </summary>
		protected override JObject CreateFusionChartJSON(int aWidth, int aHeight, bool bCockpit)
		{
			JObject jsonObject = new JObject
	{
		{ "caption", SanitizeStringForJson(def.Title) },
		{"captionPosition", "top-center"},
		{ "showToolTip", BoolToIntStr(def.ShowTooltips) },
		{ "showLabels", "0" },
		{"legendPosition", "bottom"},
		{"legendBorderColor", "CCCCCC"},
		{"showCanvasBorder", "1"},
		{"canvasBorderColor", "CCCCCC"},
		{"canvasBorderThickness", "1"},
		{"borderColor", "AAAAAA"},
		{"nullEntityColor", "EEEEEE"},
		{"nullEntityAlpha", "70"},
		{"numberSuffix", SanitizeStringForJson(def.NumberSuffix) },
		{"connectorColor", "#0000FF"},
		{"showMarkerLabels", BoolToIntStr(def.ShowLabels) },
		{"showMarkerToolTip", BoolToIntStr(def.ShowTooltips) }
	};

			// Hover highlighting is on unless the color is Empty or Transparent; the MapChartDef
			// default is (255,128,0), so hover stays on until it is cleared.
			if (def.ElementHoverColor != Color.Empty
				&& def.ElementHoverColor != Color.Transparent)
			{
				jsonObject["useHoverColor"] = "1";
				jsonObject["hoverColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(def.ElementHoverColor);
			}
			else
			{
				jsonObject["useHoverColor"] = "0";
			}

			// Receives the chart attribute object after the fixed and hover keys are set, but
			// before includeValueInLabels is added.
			SetRenderSpecificProperties(jsonObject);

			// Written only when true; a false flag leaves the key absent instead of writing "0".
			if (def.IncludeValueInLabels) jsonObject["includeValueInLabels"] = "1";

			// Set main object first.
			JObject json = new JObject
				{
					{ "chart", jsonObject },
					{ "data", new JArray(points.Cast<ChartPoint>().Where(p => p.Value != double.MinValue).Select(ConvertChartPointToJson)) },
					{
						"markers", new JObject
						{
							{ "shapes", new JArray(def.MarkerShapes.Cast<MapChartMarkerShape>().Select(ConvertMarkerShapeToJson)) },
							{ "items", new JArray(markers.Cast<MapChartMarker>().Select(ConvertChartMarkerToJson)) },
							{ "connectors", new JArray(connections.Cast<MapChartConnection>().Select(ConvertChartConnectionToJson)) }
						}
					}
				};

			//Color Range
			if (def.ColorRange.Colors.Count > 0)
			{
				// Built only when at least one color exists, and gradient, minvalue and code are
				// each added only when set; for example, a Gradient range with MinValue 0 and an
				// empty StartColor gets gradient "1" and minvalue "0" but no code.
				var colorRange = def.ColorRange;

				JObject rangeCols = new JObject
				{
					{ "startlabel", SanitizeStringForJson(colorRange.StartLabel) },
					{ "endlabel", SanitizeStringForJson(colorRange.EndLabel) },
					{ "color", new JArray(colorRange.Colors.Cast<ChartColorRangeItem>().Select(ConvertColorRangeItemToJson)) }

				};

				if (colorRange.Type == ChartColorRangeType.Gradient)
				{
					rangeCols["gradient"] = "1";
				}

				if (colorRange.MinValue != double.MinValue)
				{
					rangeCols["minvalue"] = colorRange.MinValue.ToString(CultureInfo.InvariantCulture);
				}

				if (colorRange.StartColor.IsEmpty == false)
				{
					rangeCols["code"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(colorRange.StartColor);
				}

				json["colorrange"] = rangeCols;
			}

			return json;
		}

		/// <summary>
		/// From, to, color and thickness are always written; tooltext is added only when the
		/// tooltip has content, and link properties only when the connection has a reference or a
		/// view.
		/// </summary>
		private JObject ConvertChartConnectionToJson(MapChartConnection aCon) {
			JObject obj = new JObject
				{
				   { "from", SanitizeStringForJson(aCon.From) },
				   { "to", SanitizeStringForJson(aCon.To) },
				   { "color", AlfaSvgChartBusinessGraphics.ColorToFusionCharts(aCon.Color) },
				   { "thickness", aCon.Thickness.ToString(CultureInfo.InvariantCulture) }
				};

			if (aCon.ToolTip.HasContent()) {
				obj["tooltext"] = SanitizeStringForJson(aCon.ToolTip);
			}

			if (!aCon.Reference.IsEmpty || !(aCon.View.IsEmptyOrNull())) {
				AddFusionChartLinkJsonProperty(obj, aCon);
			}

			return obj;
		}

		private Object ConvertChartMarkerToJson(MapChartMarker aMarker) {
			JObject obj = new JObject
					{
						{ "id", SanitizeStringForJson(aMarker.Id) },
						{ "shapeid", SanitizeStringForJson(aMarker.Shape) },
						{ "x", aMarker.X.ToString(CultureInfo.InvariantCulture) },
						{ "y", aMarker.Y.ToString(CultureInfo.InvariantCulture) },
						{ "labelpos", SanitizeStringForJson(aMarker.LabelPos) }
					};

			// With labels on, an empty label is simply omitted; with labels off, label is set to
			// an empty string so the marker's own label text is not sent.
			if (def.ShowLabels)
			{
				if (aMarker.Label.HasContent())
				{
					obj["label"] = SanitizeStringForJson(aMarker.Label);
				}
			}
			else
			{
				obj["label"] = String.Empty;
			}

			if (aMarker.ToolTip.HasContent()) {
				obj["tooltext"] = SanitizeStringForJson(aMarker.ToolTip);
			}

			// Radius comes from the first shape in def.MarkerShapes whose Id equals the marker's
			// Shape; with no match, the key is left out.
			MapChartMarkerShape shape = def.MarkerShapes.FindById(aMarker.Shape);

			if (shape != null) {
				obj["radius"] = shape.Radius.ToString(CultureInfo.InvariantCulture);
			}

			if (!aMarker.Reference.IsEmpty || !(aMarker.View.IsEmptyOrNull())) {
				AddFusionChartLinkJsonProperty(obj, aMarker);
			}

			return obj;
		}

		private JObject ConvertMarkerShapeToJson(MapChartMarkerShape aShape) {

			JObject obj = new JObject
				{
					{ "id", SanitizeStringForJson(aShape.Id) },
					{ "type", SanitizeStringForJson(aShape.Type) },
					{ "fillColor", AlfaSvgChartBusinessGraphics.ColorToFusionCharts(aShape.BackColor) },
					{ "borderColor", AlfaSvgChartBusinessGraphics.ColorToFusionCharts(aShape.BorderColor) },
					{ "radius", aShape.Radius.ToString(CultureInfo.InvariantCulture) },
					{ "sides", aShape.SidesCount.ToString(CultureInfo.InvariantCulture) }
				};

			// A url is added only for type "image", matched in any case (for example "Image"),
			// with a non-empty icon; the icon name is URL-encoded before the gallery path is
			// built.
			if ("image".Equals(aShape.Type, StringComparison.InvariantCultureIgnoreCase))
			{
				if (aShape.Icon.HasContent())
				{
					obj["url"] = GetIconUrl(AlfaCore.AlfaRunTimeEnv.RuntimePlatformService.AntiXSSUrlEncode(aShape.Icon), aShape.IconType);
				}
			}

			return obj;
		}

		/// <summary>
		/// Called only for points with a set Value; showLabel is written as "1" when labels are on
		/// and is otherwise omitted, and color is added only when it is not Color.Empty.
		/// </summary>
		private JObject ConvertChartPointToJson(ChartPoint anItem)
		{

			JObject entry = new JObject
				{
					{ "id", SanitizeStringForJson(anItem.Id) },
					{ "value", anItem.Value.ToString(CultureInfo.InvariantCulture) }
				};

			if (anItem.Label.HasContent())
			{
				entry["displayValue"] = SanitizeStringForJson(anItem.Label);
			}

			if (anItem.ToolTip.HasContent())
			{
				entry["tooltext"] = SanitizeStringForJson(anItem.ToolTip);
			}

			if (def.ShowLabels)
			{
				entry["showLabel"] = "1";
			}

			if (!anItem.Color.IsEmpty)
			{
				entry["color"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(anItem.Color);
			}

			// Add navigation link.
			AddItemNavigationLink(entry, anItem);

			return entry;
		}

		/// <summary>
		/// Wraps the point in an AlfaBarchartItem that carries its value, reference, sanitized
		/// label and view, and runs CreateLinkItem on it before copying its link properties into
		/// the JSON; a point with neither a reference nor a view gets no link.
		/// </summary>
		private void AddItemNavigationLink(JObject aJsonObject, ChartPoint anItem)
		{
			if (!anItem.Reference.IsEmpty || !(anItem.View.IsEmptyOrNull()))
			{
				AlfaBarchartItem obj = new AlfaBarchartItem(anItem.Value, anItem.Reference);

				obj.Text = SanitizeStringForJson(anItem.Label);
				obj.View = anItem.View;

				CreateLinkItem(obj);
				AddFusionChartLinkJsonProperty(aJsonObject, obj);
			}
		}

		/// <summary>
		/// Every key is optional: a MinValue or MaxValue equal to double.MinValue, an empty color
		/// or a blank caption is skipped, so an item with nothing set becomes {}.
		/// </summary>
		private JObject ConvertColorRangeItemToJson(ChartColorRangeItem anItem)
		{
			JObject entry = new JObject();

			if (anItem.MinValue != double.MinValue)
			{
				entry["minvalue"] = anItem.MinValue.ToString(CultureInfo.InvariantCulture);
			}

			if (anItem.MaxValue != double.MinValue)
			{
				entry["maxvalue"] = anItem.MaxValue.ToString(CultureInfo.InvariantCulture);
			}

			if (anItem.Color != Color.Empty)
			{
				entry["code"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(anItem.Color);
			}

			if (anItem.Caption.HasContent())
			{
				entry["displayValue"] = SanitizeStringForJson(anItem.Caption);
			}

			return entry;
		}

		private string GetIconUrl(string anIconName, AlfaIconType anIconType)
		{
			return AlfaRunTimeEnv.GetGalleryIconFullPath(anIconName, anIconType);
		}
	}

	/// <summary>
	/// A marker shape defaults to a red "Circle" with a black border, radius 5 and 4 sides; markers
	/// refer to it through its Id.
	/// </summary>
	public class MapChartMarkerShape
	{
		public const String XMLTAG = "MarkerShape";

		private AlfaIconType iconType;
		private string id = "";
		private string type = "Circle";
		private int radius = 5;
		private int sidesCount = 4;
		private Color backColor = Color.Red;
		private Color borderColor = Color.Black;
		private string legendText = "";
		private string icon = "";

		public MapChartMarkerShape()
		{
		}

		/// <summary>
		/// Copies all nine fields, so the copy can be changed without affecting the source.
		/// </summary>
		public MapChartMarkerShape(MapChartMarkerShape aShape)
		{
			id = aShape.id;
			type = aShape.type;
			radius = aShape.radius;
			sidesCount = aShape.sidesCount;
			backColor = aShape.backColor;
			borderColor = aShape.borderColor;
			legendText = aShape.legendText;
			icon = aShape.icon;
			iconType = aShape.iconType;
		}

		#region ============ Properties ============

		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public int Radius
		{
			get
			{
				return radius;
			}
			set
			{
				radius = value;
			}
		}

		public int SidesCount
		{
			get
			{
				return sidesCount;
			}
			set
			{
				sidesCount = value;
			}
		}

		public Color BackColor
		{
			get
			{
				return backColor;
			}
			set
			{
				backColor = value;
			}
		}

		public Color BorderColor
		{
			get
			{
				return borderColor;
			}
			set
			{
				borderColor = value;
			}
		}

		public string LegendText
		{
			get
			{
				return legendText;
			}
			set
			{
				legendText = value;
			}
		}

		public string Icon
		{
			get
			{
				return icon;
			}
			set
			{
				icon = value;
			}
		}

		public AlfaIconType IconType
		{
			get
			{
				return iconType;
			}
			set
			{
				iconType = value;
			}
		}

		#region ======== Branch Designer Properties ========

		/// <summary>
		/// Parses the enum name case-sensitively; an unknown name is logged and iconType keeps its
		/// previous value.
		/// </summary>
		public string IconTypeDesign
		{
			get
			{
				return iconType.ToString();
			}
			set
			{
				try
				{
					iconType = (AlfaIconType)Enum.Parse(typeof(AlfaIconType), value);
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
				}
			}
		}

		/// <summary>
		/// For the Branch Diagram Designer.
		/// </summary>
		public string SmallIconDesign
		{
			// The small, large and free icon properties all share the icon field, so setting one
			// of them changes what the other two and Icon return.
			get
			{
				return icon;
			}
			set
			{
				icon = value;
			}
		}

		/// <summary>
		/// For the Branch Diagram Designer.
		/// </summary>
		public string LargeIconDesign
		{
			get
			{
				return icon;
			}
			set
			{
				icon = value;
			}
		}

		/// <summary>
		/// For the Branch Diagram Designer.
		/// </summary>
		public string FreeIconDesign
		{
			get
			{
				return icon;
			}
			set
			{
				icon = value;
			}
		}

		#endregion ======== Branch Designer Properties ========
		#endregion ============ Properties ============

		/// <summary>
		/// Expects the reader on a MarkerShape start element; attributes are matched by exact name,
		/// unknown ones are ignored, and a Radius, Sides, color or IconType value that fails to
		/// parse is logged while the field keeps its previous value.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			int i;

			for (i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				if (reader.Name == "Id")
				{
					id = reader.Value;
				}
				if (reader.Name == "Type")
				{
					type = reader.Value;
				}
				if (reader.Name == "Radius")
				{
					try
					{
						radius = XmlConvert.ToInt32(reader.Value);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
					}
				}
				if (reader.Name == "Sides")
				{
					try
					{
						sidesCount = XmlConvert.ToInt32(reader.Value);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
					}
				}
				if (reader.Name == "BackColor")
				{
					try
					{
						// FromHtml accepts forms such as "#FF0000" as well as named colors.
						backColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
					}
				}
				if (reader.Name == "BorderColor")
				{
					try
					{
						borderColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
					}
				}
				if (reader.Name == "LegendText")
				{
					legendText = reader.Value;
				}
				if (reader.Name == "Icon")
				{
					icon = reader.Value;
				}
				if (reader.Name == "IconType")
				{
					try
					{
						iconType = (AlfaIconType)Enum.Parse(typeof(AlfaIconType), reader.Value);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
					}
				}
			}

			// Moves back to the element so that IsEmptyElement describes the tag itself; for
			// <MarkerShape/> there is nothing further to consume.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return;
			}

			// Skips any child content and stops on the closing MarkerShape tag.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Uses the same attribute names that ReadXml matches, including "Sides" for sidesCount.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("Id", id);
			writer.WriteAttributeString("Type", type);
			writer.WriteAttributeString("Radius", XmlConvert.ToString(radius));
			writer.WriteAttributeString("Sides", XmlConvert.ToString(sidesCount));
			writer.WriteAttributeString("BackColor", AlfaColorTranslator.ToHtml(backColor));
			writer.WriteAttributeString("BorderColor", AlfaColorTranslator.ToHtml(borderColor));
			writer.WriteAttributeString("LegendText", legendText);
			writer.WriteAttributeString("Icon", icon);
			writer.WriteAttributeString("IconType", iconType.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// An empty type or id is shown as "???"; for example, type "Circle" with no id gives
		/// "Circle : ???".
		/// </summary>
		public override String ToString()
		{
			return (type != "" ? type : "???") + " : " + (id != "" ? id : "???");
		}
	}

	/// <summary>
	/// A typed view over an ArrayList; reading an element that is not a MapChartMarkerShape throws
	/// InvalidCastException.
	/// </summary>
	public class MapChartMarkerShapeArray : ArrayList
	{
		public MapChartMarkerShapeArray()
		{
		}

		public MapChartMarkerShapeArray(int aSize)
		: base(aSize)
		{
		}

		public new MapChartMarkerShape this[int index]
		{
			get
			{
				return (MapChartMarkerShape)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// Appends copies made with the copy constructor without clearing existing entries, so the
		/// two arrays share no shape objects afterwards.
		/// </summary>
		public void CopyFrom(MapChartMarkerShapeArray anArray)
		{
			for (int i = 0; i < anArray.Count; i++)
			{
				MapChartMarkerShape pShape = new MapChartMarkerShape(anArray[i]);
				this.Add(pShape);
			}
		}

		/// <summary>
		/// A linear scan with case-sensitive string equality that returns the first match, or null
		/// when no shape has the given Id.
		/// </summary>
		public MapChartMarkerShape FindById(string anId)
		{
			for (int i = 0; i < this.Count; i++)
			{
				MapChartMarkerShape s = this[i];
				if (s.Id == anId)
				{
					return s;
				}
			}
			return null;
		}

		public override String ToString()
		{
			return "(Collection)";
		}
	}

	/// <summary>
	/// X and Y are written with the invariant culture, so 12.5 stays "12.5" in any locale; labelPos
	/// defaults to "bottom".
	/// </summary>
	public class MapChartMarker: ChartEntityBase
	{
		private double x;
		private double y;
		
		private string shape = "";
		private string labelPos = "bottom";

		public MapChartMarker()
		{
		}

		/// <summary>
		/// The base constructor copies the shared entity fields, and this one adds the shape id,
		/// the coordinates and the label position.
		/// </summary>
		public MapChartMarker(MapChartMarker aMarker)
		:base(aMarker)
		{
			shape = aMarker.shape;
			x = aMarker.x;
			y = aMarker.y;
			labelPos = aMarker.labelPos;
		}

		public string Shape
		{
			get
			{
				return shape;
			}
			set
			{
				shape = value;
			}
		}

		public double X
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}

		public double Y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}

		public string LabelPos
		{
			get
			{
				return labelPos;
			}
			set
			{
				labelPos = value;
			}
		}
	}

	/// <summary>
	/// A connector whose From and To values are written unchanged as from and to; thickness
	/// defaults to 1 and is written as an integer string.
	/// </summary>
	public class MapChartConnection: ChartEntityBase
	{
		private string from = "";
		private string to = "";
		private int thickness = 1;

		public MapChartConnection()
		{
		}

		public MapChartConnection (MapChartConnection aCon)
		: base(aCon)
		{
			from = aCon.from;
			to = aCon.to;
			thickness = aCon.thickness;
		}

		public string From
		{
			get
			{
				return from;
			}
			set
			{
				from = value;
			}
		}

		public string To
		{
			get
			{
				return to;
			}
			set
			{
				to = value;
			}
		}

		public int Thickness
		{
			get
			{
				return thickness;
			}
			set
			{
				thickness = value;
			}
		}
	}

	/// <summary>
	/// Holds the settings that CreateFusionChartJSON and GetFusionChartName read: title, map name,
	/// suffix, label and tooltip flags, value-in-labels flag, hover color, color range and marker
	/// shapes.
	/// </summary>
	public class MapChartDef
	{
		protected int width;
		protected int height;
		protected bool bIncludeValueInLabels;
		protected ChartColorRange colorRange = new ChartColorRange();
		protected string title = "";
		protected string mapName = "";
		protected string numberSuffix = "";

		// Default to true, to be backwards compatible.
		protected bool bShowLabels = true;
		protected bool bShowTooltips = true;
		protected MapChartMarkerShapeArray markerShapes = new MapChartMarkerShapeArray();

		/// <summary>
		/// The initial ElementHoverColor; setting Color.Empty or Color.Transparent turns hover off
		/// in the JSON.
		/// </summary>
		private static Color DefaultElementHoverColor = Color.FromArgb(255, 128, 0);

		public Color ElementHoverColor { get; set; } = DefaultElementHoverColor;


		public MapChartDef()
		{
		}

		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		public int Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		public string MapName
		{
			get
			{
				return mapName;
			}
			set
			{
				mapName = value;
			}
		}

		public string NumberSuffix
		{
			get
			{
				return numberSuffix;
			}
			set
			{
				numberSuffix = value;
			}
		}

		public bool ShowLabels
		{
			get
			{
				return bShowLabels;
			}
			set
			{
				bShowLabels = value;
			}
		}

		public bool ShowTooltips
		{
			get
			{
				return bShowTooltips;
			}
			set
			{
				bShowTooltips = value;
			}
		}

		public bool IncludeValueInLabels
		{
			get
			{
				return bIncludeValueInLabels;
			}
			set
			{
				bIncludeValueInLabels = value;
			}
		}

		/// <summary>
		/// A null value would make CreateFusionChartJSON throw, because it reads ColorRange.Colors.
		/// </summary>
		public ChartColorRange ColorRange
		{
			get
			{
				return colorRange;
			}
			set
			{
				colorRange = value;
			}
		}

		/// <summary>
		/// Both the shapes array and each marker's radius lookup read this list; a marker whose
		/// Shape matches no entry here gets no radius.
		/// </summary>
		public MapChartMarkerShapeArray MarkerShapes
		{
			get
			{
				return markerShapes;
			}
			set
			{
				markerShapes = value;
			}
		}
	}
}
