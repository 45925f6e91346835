/*
 * Abstract base for chart graphics that are rendered on the client from JSON options, in two key
 * formats. It holds layout state (size, margins, zoom, resolution) and value formatting (decimals,
 * prefix, suffix, Y-axis limits), along with legend and tooltip switches. Helpers build a legend
 * group from GetLegendItems and give navigable items fresh link references recorded in linkHash.
 * Others wrap text by measured width and convert colors and units. The nested appearance
 * descriptors write axis, plot-border and canvas settings into a caller's JObject. Setting Width
 * or Height clears the default-size flag.
 */
using System;
using System.Globalization;
using System.Text;
using System.Drawing;
using System.Threading;

using QuanoLix;
using AlfaCore;
using MibeNor;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrideRen
{
	public abstract class AlfaSvgChartBusinessGraphics : AlfaSvgBusinessGraphic, IWebExportAware
	{
		/// <summary>
		/// Each axis, border or background setting counts as configured only when its color is
		/// non-empty and its thickness or opacity is above zero.
		/// </summary>
		public class AxesAndPlotAppearanceDescr
		{
			public Color XAxisColor { get; set; } = Color.Empty;
			public Color Y1AxisColor { get; set; } = Color.Empty;
			public int Y1AxisThickness { get; set; }
			public int XAxisThickness { get; set; }
			public Color PlotBorderColor { get; set; } = Color.Empty;
			public int PlotBorderThickness { get; set; } = 1;
			public Color CanvasBackgroundColor { get; set; } = Color.White;
			public int CanvasBackgroundOpacity { get; set; }

			/// <summary>
			/// Opacity is a percentage turned into an alpha fraction, e.g. 40 gives
			/// "rgba(r,g,b,0.4)". Float formatting uses the invariant culture, so the decimal
			/// separator is always a dot.
			/// </summary>
			private static string ColorAndOpacityToHtml(Color aColor, int anOpacityPct)
			{
				// Opacity 40 gives an alpha of 0.4 in the resulting string.
				return "rgba(" + aColor.R + "," + aColor.G + "," + aColor.B + "," + (anOpacityPct / 100f).ToString(CultureInfo.InvariantCulture) + ")";
			}

			/// <summary>
			/// Merges settings into aChartOpts, reusing any existing child objects. An existing
			/// value under these keys must be a JSON object.
			/// </summary>
			public virtual void SetJSONDevExpressProperties(JObject aChartOpts)
			{
				// Returns the existing child object, or inserts a new empty one, so the caller can
				// always write into it.
				JObject getOrSetProp(string aPropName)
				{
					if (aChartOpts.ContainsKey(aPropName))
						return aChartOpts[aPropName] as JObject;
					var res = new JObject();
					aChartOpts[aPropName] = res;
					return res;
				}

				void setAxisAppearance(string anAxisPropName, Color anAxisColor, int anAxisThickness)
				{
					var axisProp = getOrSetProp(anAxisPropName);
					if (anAxisColor != Color.Empty && anAxisThickness > 0)
					{
						axisProp["visible"] = true;
						axisProp["color"] = AlfaColorTranslator.ToHtmlHex(anAxisColor);
						axisProp["width"] = anAxisThickness;
					}
					else
					{
						axisProp["visible"] = false;
					}
				}

				// The same rgba background is written here for the container and again below for
				// the panes.
				if (CanvasBackgroundColor != Color.Empty && CanvasBackgroundOpacity > 0)
					aChartOpts["containerBackgroundColor"] = ColorAndOpacityToHtml(CanvasBackgroundColor, CanvasBackgroundOpacity);

				JObject panesDescriptor;
				if (aChartOpts.ContainsKey("commonPaneSettings") == false)
				{
					panesDescriptor = new JObject();
					aChartOpts["commonPaneSettings"] = panesDescriptor;
				}
				else
				{
					panesDescriptor = aChartOpts["commonPaneSettings"] as JObject;
				}

				// The border object is replaced rather than merged, so any border settings already
				// in the options are lost.
				var borderProp = new JObject();
				panesDescriptor["border"] = borderProp;
				if(PlotBorderColor != Color.Empty && PlotBorderThickness > 0)
				{
					borderProp["color"] = AlfaColorTranslator.ToHtmlHex(PlotBorderColor);
					borderProp["width"] = PlotBorderThickness;
					borderProp["visible"] = true;
				}
				else
				{
					borderProp["visible"] = false;
				}

				if (CanvasBackgroundColor != Color.Empty && CanvasBackgroundOpacity > 0)
				{
					panesDescriptor["backgroundColor"] = ColorAndOpacityToHtml(CanvasBackgroundColor, CanvasBackgroundOpacity);
				}

				// Unconfigured axes are hidden explicitly rather than left at the library default.
				setAxisAppearance("argumentAxis", XAxisColor, XAxisThickness);
				setAxisAppearance("valueAxis", Y1AxisColor, Y1AxisThickness);
			}

			/// <summary>
			/// Writes every value as a string, using "1" for on. Axis lines and the canvas
			/// background are written only when configured, and otherwise their keys stay absent.
			/// </summary>
			public virtual void SetJsonFusionProperties(JObject aJObject)
			{
				if (XAxisColor != Color.Empty && XAxisThickness > 0)
				{
					aJObject["showXAxisLine"] = "1";
					aJObject["xAxisLineColor"] = ColorToFusionCharts(XAxisColor);
					aJObject["xAxisLineThickness"] = XAxisThickness.ToString(CultureInfo.InvariantCulture);
				}
				if (Y1AxisColor != Color.Empty && Y1AxisThickness > 0)
				{
					aJObject["showYAxisLine"] = "1";
					aJObject["yAxisLineColor"] = ColorToFusionCharts(Y1AxisColor);
					aJObject["yAxisLineThickness"] = Y1AxisThickness.ToString(CultureInfo.InvariantCulture);
				}
				if(CanvasBackgroundColor != Color.Empty && CanvasBackgroundOpacity > 0)
				{
					// The percentage is passed through unchanged, so 40 becomes "40" here but 0.4
					// in the other format.
					aJObject["canvasBgAlpha"] = CanvasBackgroundOpacity.ToString(CultureInfo.InvariantCulture);
					aJObject["canvasBGColor"] = ColorToFusionCharts(CanvasBackgroundColor);
				}
				if (PlotBorderColor != Color.Empty && PlotBorderThickness > 0)
				{
					aJObject["showPlotBorder"] = "1";
					aJObject["plotBorderColor"] = ColorToFusionCharts(PlotBorderColor);
					aJObject["plotBorderThickness"] = PlotBorderThickness.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					// Unlike the axes, the plot border is switched off explicitly when it is not
					// configured.
					aJObject["showPlotBorder"] = "0";
				}
			}
		}

		public class DoubleYAxesAndPlotAppearanceDescr : AxesAndPlotAppearanceDescr
		{
			public Color Y2AxisColor { get; set; } = Color.Empty;
			public int Y2AxisThickness { get; set; }

			/// <summary>
			/// Runs the base first, so the primary axis ends up under both the generic y-axis keys
			/// and the primary-axis keys. The secondary axis is added only when configured.
			/// </summary>
			public override void SetJsonFusionProperties(JObject aJObject)
			{
				base.SetJsonFusionProperties(aJObject);
				if (Y2AxisColor != Color.Empty && Y2AxisThickness > 0)
				{
					aJObject["showsYAxisLine"] = "1";
					aJObject["sYAxisLineColor"] = ColorToFusionCharts(Y2AxisColor);
					aJObject["sYAxisLineThickness"] = Y2AxisThickness.ToString(CultureInfo.InvariantCulture);
				}
				if (Y1AxisColor != Color.Empty && Y1AxisThickness > 0)
				{
					aJObject["showpYAxisLine"] = "1";
					aJObject["pYAxisLineColor"] = ColorToFusionCharts(Y1AxisColor);
					aJObject["pYAxisLineThickness"] = Y1AxisThickness.ToString(CultureInfo.InvariantCulture);
				}
			}
		}

		/// <summary>
		/// Static, so it is read once during type initialisation from whichever scheme is current
		/// then.
		/// </summary>
		static public Color DefaultValueFontColor = AlfaGuiScheme.CurrentScheme.AppFontColor;
		

		public const int DefaultWidth = 500;
		public const int DefaultHeight = 400;

		protected int extraLeftSize;
		protected int extraTopSize;
		protected int extraRightSize;
		protected int extraBottomSize;

		protected bool bContainsNavigatable;

		/// <summary>
		/// Depends on presObject being set; it forms a name such as "bn_gr_" followed by the
		/// object's id.
		/// </summary>
		public string ClientObjectVariableName { get => "bn_gr_" + presObject.Id; }


		protected string header = "";
		protected string footer = "";

		protected double zoomFactor = 1;

		protected int width = DefaultWidth;
		protected int height = DefaultHeight;

		protected int leftMargin = 60;
		protected int topMargin = 10;
		protected int rightMargin = 10;
		protected int bottomMargin = 60;

		protected bool bDefaultSize = true;
		protected bool bEnableNavigation = true;

		protected int resolution = 96;

		protected QuanoLix.InternetBrowser browser;
		protected bool bHas3DEffect;

		protected bool writeValues = true;
		protected bool _createNavigationLinks;

		protected string navigationFun = "NavigateFCRef";

		protected int fusionMargin = 10;

		protected double yAxisMinValue = double.MinValue;
		protected double yAxisMaxValue = double.MinValue;
		public string NumberSuffix { get; set; } = string.Empty;
		protected int decimals = 2;
		protected bool bShowLegend = true;
		protected bool bShowTooltip = true;
		protected string numberPrefix = "";
		protected bool showTotalDWB = true;

		public AlfaSvgChartBusinessGraphics()
		{
		}

		/// <summary>
		/// Yields "1" or "0", the on/off form used by the string-valued JSON options.
		/// </summary>
		protected string BoolToIntStr(bool aVal)
		{
			if (!aVal) return "0";
			return "1";
		}

		/// <summary>
		/// Returns null when there are no legend items. Otherwise it builds an untitled group and
		/// shows LegendTitle only if one is set. More than four items switch to two columns, so
		/// five items use two columns. Null entries are skipped. Each item becomes a rectangle with
		/// its text and background color, and its other properties are then copied by
		/// SetLegendItemProperties.
		/// </summary>
		public virtual AlfaPOLegendGroup CreateDefaultLegend(AlfaPOLegend aLegend)
		{
			AlfaPOLegendItemArray legendItems = GetLegendItems();

			if (legendItems.Count == 0)
				return null;
			AlfaPOLegendGroup grp = aLegend.CreateGroup("");
			if (!string.IsNullOrEmpty(LegendTitle))
			{
				grp.Text = LegendTitle;
				grp.ShowTitle = true;

			}
			if (legendItems.Count > 4)
				grp.ColumnCount = 2;
			for (int i = 0; i < legendItems.Count; i++)
			{
				AlfaPOLegendItem sli = legendItems[i];
				if (sli != null)
				{
					AlfaPOLegendItem aItem = grp.CreateRectangle(sli.Text, sli.BackgroundColor);
					SetLegendItemProperties(aItem, sli);
				}
			}
			return grp;
		}

		/// <summary>
		/// Copies only the shape. Overrides can copy more.
		/// </summary>
		protected virtual void SetLegendItemProperties(AlfaPOLegendItem aPOItem, AlfaPOLegendItem anItem)
		{
			aPOItem.Shape = anItem.Shape;
		}

		public bool ShowLegend
		{
			get => (bShowLegend); 
			set => bShowLegend = value; }

		public bool ShowTotalDWB
		{
			get => (showTotalDWB); 
			set => showTotalDWB = value; 
		}
		public bool ShowTooltip
		{
			get => (bShowTooltip); 
			set => bShowTooltip = value; }

		/// <summary>
		/// Prefix for values (DWB).
		/// </summary>
		public string NumberPrefix
		{
			get => (numberPrefix); 
			set => numberPrefix = value;
		}


		/// <summary>
		/// Value for decimal number.
		/// </summary>
		public int Decimals
		{
			get => (decimals); 
			set => decimals = value;
		}


		/// <summary>
		/// Lower limit of Y-Axis.
		/// </summary>
		public double YAxisMinValue
		{
			get => (yAxisMinValue); 
			set => yAxisMinValue = value;
		}

		/// <summary>
		/// Higher limit of Y-Axis.
		/// </summary>
		public double YAxisMaxValue
		{
			get => (yAxisMaxValue); 
			set => yAxisMaxValue = value;
		}


		public bool Has3DEffect
		{
			get => (bHas3DEffect);
		}

		[JsonIgnore]
		public InternetBrowser Browser { get => (browser); set => browser = value; }

		public int LeftMargin { 
			get => (leftMargin); 
			set => leftMargin = value; }

		public int TopMargin { get => (topMargin); set => topMargin = value; }

		public int RightMargin { get => (rightMargin); set => rightMargin = value; }

		public int BottomMargin { get => (bottomMargin); set => bottomMargin = value; }

		/// <summary>
		/// Write-only; sets all four margins to the same value.
		/// </summary>
		public int Margins
		{
			set
			{
				leftMargin = value;
				topMargin = value;
				rightMargin = value;
				bottomMargin = value;
			}
		}

		public double ZoomFactor
		{
			get => (zoomFactor); 
			set => zoomFactor = 1;
		}

		/// <summary>
		/// Any explicit width or height clears bDefaultSize. DefaultSize can be set back to true
		/// afterwards.
		/// </summary>
		public int Width
		{
			get => (width); 
			set {width = value; bDefaultSize = false; }
		}

		public int Height
		{
			get => (height); 
			set { height = value; bDefaultSize = false; }
		}

		public bool DefaultSize
		{
			get => (bDefaultSize); 
			set => bDefaultSize = value; }

		public bool EnableNavigation
		{
			get => bEnableNavigation;
			set => bEnableNavigation = value;
		}

		public int Resolution
		{
			get => (resolution); 
			set => resolution = value; }

		public virtual bool IsEmpty
		{
			get => true;
		}

		public virtual bool IsRefEmpty
		{
			get => true;
		}


		public string FusionChartJsNavFuncName
		{
			get => (navigationFun); 
			set => navigationFun = value;
		}

		public bool WriteValues
		{
			get => (writeValues); 
			set => writeValues = value;
		}

		public bool CanGenerageSvgExportInternally
		{
			get;
			protected set;
		}

		/// <summary>
		/// Strips CR and LF and doubles backslashes before HTML-encoding, so "a\b" becomes "a\\b"
		/// and "&amp;" becomes "&amp;amp;".
		/// </summary>
		public string EncodeFusionChartXmlString(string aString)
		{
			return WebUtility.HtmlEncode(aString.Replace("\r", "").Replace("\n", "").Replace("\\", "\\\\"));
		}

		/// <summary>
		/// Gives six hex digits with no '#' and ignores alpha. For example,
		/// Color.FromArgb(255,128,0) gives "FF8000".
		/// </summary>
		public static string ColorToFusionCharts(Color aColor)
		{
			return aColor.R.ToString("X2") + aColor.G.ToString("X2") + aColor.B.ToString("X2");
		}

		/// <summary>
		/// Strings starting with '#' are parsed as HTML colors, and anything else is looked up by
		/// name. Null or whitespace gives "".
		/// </summary>
		public static string ColorStringToFusionCharts(string aColorString)
		{
			Color c = Color.Empty;
			if (!string.IsNullOrWhiteSpace(aColorString))
			{
				if (aColorString[0] == '#')
					c = ColorTranslator.FromHtml(aColorString);
				else
					c = Color.FromName(aColorString);
			}
			if (c != Color.Empty)
				return ColorToFusionCharts(c);
			return "";
		}

		/// <summary>
		/// Generates the next available unique navigation reference.
		/// </summary>
		protected AlfaReference MakeNextRef()
		{
			// Interlocked.Increment makes concurrent callers receive distinct link numbers.
			return new AlfaReference(8969, Interlocked.Increment(ref linkId), 0);
		}

		/// <summary>
		/// Only items that presObject can navigate to get a new LinkRef and are registered in
		/// linkHash under it. Other items keep whatever LinkRef they had.
		/// </summary>
		public void CreateLinkItem(AlfaSvgBusinessGraphicItem anItem)
		{
			if (presObject.CanNavigateToElement(anItem.Reference, anItem.View))
			{
				anItem.LinkRef = MakeNextRef();
				linkHash[anItem.LinkRef] = anItem;
			}
		}

		// Splits the string into lines, separated by newlines, that fit the given width.
		public String SplitStringByWidth(String aString, TextAttributes anAttr, int aWidth)
		{
			StringBuilder str = new StringBuilder();
			// Measures against the screen's graphics context. Because PageUnit is points, aWidth
			// is taken as points.
			Graphics g = Graphics.FromHwnd(IntPtr.Zero);
			g.PageUnit = GraphicsUnit.Point;
			SizeF layoutSize = Size.Empty;
			StringFormat stringFmt = StringFormat.GenericTypographic;

			Font fnt = new Font(anAttr.Name,
				(float)(anAttr.Size * this.ZoomFactor),
				anAttr.Style);

			try
			{
				// The layout box is one line high (line height + 1), so each MeasureString call
				// reports how many characters fit on a single line.
				SizeF sizeF = new SizeF(aWidth, fnt.GetHeight(g) + 1);

				while (true)
				{
					int characterFitted = 0, linesFilled = 0; ;
					g.MeasureString(aString, fnt, sizeF, stringFmt,
						out characterFitted, out linesFilled);

					// Stops when nothing fits, for example on an empty string or a first character
					// wider than aWidth. In that case the unplaced rest of the text is dropped
					// from the result.
					if (characterFitted == 0)
						break;

					if (characterFitted == aString.Length)
					{
						str.Append(aString);
						break;
					}
					// Emits the fitted chunk and a newline, then measures the remainder on the
					// next pass.
					str.Append(aString, 0, characterFitted);
					str.Append("\n");
					aString = aString.Substring(characterFitted);
				}
			}
			finally
			{
				fnt.Dispose();
				stringFmt.Dispose();
				g.Dispose();
			}
			return str.ToString();
		}

		/// <summary>
		/// Replaces each series whose values all equal aMissingValue with an empty array, in place.
		/// Series with any real value are left untouched.
		/// </summary>
		protected void RemoveEmptyVectors(double[][] data, double aMissingValue)
		{
			for (int i = 0; i < data.Length; i++)
			{
				double[] vector = data[i];
				bool bEmpty = true;
				for (int j = 0; j < vector.Length; j++)
				{
					if (vector[j] != aMissingValue)
					{
						bEmpty = false;
						break;
					}
				}
				if (bEmpty)
				{
					data[i] = new double[0];
				}
			}
		}

		protected virtual bool JsCodeMustBeRendered()
		{
			return false;
		}

		public virtual string CreateXaml(int aWidth, int aHeight)
		{
			return "";
		}

		public string Header
		{
			get => header;
			set => header = value;
		}
		public string Footer
		{
			get => footer;
			set => footer = value;
		}

		/// <summary>
		/// Without FitToRenderingSize it uses GetPreferredSizeForWebExport. Otherwise it uses the
		/// size recorded at render time, or RenderSettings.Size if none was recorded.
		/// </summary>
		Func<Size> IWebExportAware.PreferredSize => () => !RenderSettings.FitToRenderingSize ? GetPreferredSizeForWebExport() : (ActualRenderedSize ?? RenderSettings.Size);

		public Size? ActualRenderedSize { get; set; }

		/// <summary>
		/// Adds 14 pixels of height, so the default 500x400 chart reports 500x414.
		/// </summary>
		protected virtual Size GetPreferredSizeForWebExport() => new Size(Width, Height + 14);

		protected virtual double GetLeftMargin() => leftMargin;
		/// <summary>
		/// A non-empty header reserves 20 extra units, so the default top margin of 10 becomes 30.
		/// </summary>
		protected virtual double GetTopMargin()
		{
			if (header == "")
				return topMargin;
			else
				return topMargin + 20;
		}

		protected virtual double GetRightMargin() => rightMargin;
		protected virtual double GetBottomMargin() => bottomMargin;

		/// <summary>
		/// Always assumes 96 dpi, whatever the resolution field holds, and rounds up: 100 px gives
		/// 75 pt and 10 px gives 8 pt (7.5 rounded up).
		/// </summary>
		protected int PixelsToPoints(int aPixels)
		{
			return (int)Math.Ceiling(aPixels * 72d / 96d);
		}

		/// <summary>
		/// Also rounds up: 10 pt gives 14 px (13.33 rounded up).
		/// </summary>
		protected int PointsToPixels(int aPoints)
		{
			return (int)Math.Ceiling(aPoints * 96d / 72d);
		}
	}

}
