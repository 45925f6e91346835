using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;
using System.Net;
using AlfaCore.UIThemes;
using MibeNor.Model.Response.AlfaControlModels.Chart;

namespace PrideRen
{
	/// <summary>
	/// Pie, doughnut and multi-level pie chart. Emits the same item list as Visifire XAML,
	/// FusionCharts JSON and a DevExpress chart model. Throughout, an item Data of double.MinValue
	/// marks "no value": it is left out of totals and carries no value field.
	/// </summary>
	public class AlfaPiechartGraphics : AlfaFusionChartsBusinessGraphicBase
	{
		private AlfaPiechartItemArray piechartData = new AlfaPiechartItemArray();
		private bool showPersents;
		private string units = "";
		private int pieBorderThickness = 1;
		private Color pieBorderColor = Color.Empty;
		int pieRadius;
		int doughnutRadius;

		/// <summary>
		/// ThemeBasedBackgroundColor
		/// </summary>
		public String ThemeBasedBackgroundColor { get; set; }

		/// <summary>
		/// Constructor of AlfaPiechartGraphics class
		/// </summary>
		public AlfaPiechartGraphics()
		{
			LegendItemType = LegendItemType.Circle;
			// The 3D view follows the 3D effect flag in both constructors, so the two constructors
			// must stay in step.
			if (bHas3DEffect)
			{
				bView3D = true;
			}
		}

		/// <summary>
		/// Constructor of AlfaPiechartGraphics class. Initliazes internal item array with given capacity
		/// </summary>
		/// <param name="aSize">Capacity for internal AlfaPiechartGraphics array</param>
		public AlfaPiechartGraphics(int aSize)
		{
			LegendItemType = LegendItemType.Circle;
			if (bHas3DEffect)
			{
				bView3D = true;
			}
			piechartData = new AlfaPiechartItemArray(aSize);
		}

		/// <summary>
		/// Identifies the sub type of a chart
		/// </summary>
		public enum ChartSubType : byte
		{
			/// <summary>
			/// Identifies the standard piechart
			/// </summary>
			Standard = 1,
			/// <summary>
			/// Identifies the multi layered pie chart type
			/// </summary>
			MultiLevel = 2,
			/// <summary>
			/// Identifies the doughnut chart type
			/// </summary>
			Doughnut = 3
		}

		private ChartSubType subType = ChartSubType.Standard;
		private string totalUnitOfMeasure = "";
		private string totalPrefix = "";
		private string totalSuffix = "";

		/// <summary>
		/// Gets or sets the pie radius
		/// </summary>
		public int PieRadius
		{
			get { return pieRadius; }
			set { pieRadius = value; }
		}

		/// <summary>
		/// Gets or sets the pie inner radius
		/// </summary>
		public int PieInnerRadius { get; set; }

		/// <summary>
		/// Gets or sets the doughnut radius
		/// </summary>
		public int DoughnutRadius
		{
			get { return doughnutRadius; }
			set { doughnutRadius = value; }
		}
		
		/// <summary>
		/// Gets or sets the chart sub type
		/// </summary>
		public ChartSubType SubType
		{
			get { return subType; }
			set { subType = value; }
		}
		
		/// <summary>
		/// Gets or sets an optional unit of measure shown with the text value of the selection
		/// </summary>
		public string TotalUnitOfMeasure
		{
			get { return totalUnitOfMeasure; }
			set { totalUnitOfMeasure = value; }
		}

		/// <summary>
		/// Gets or sets an optional prefix shown with the text value of the selection
		/// </summary>
		public string TotalPrefix
		{
			get { return totalPrefix; }
			set { totalPrefix = value; }
		}

		/// <summary>
		/// Gets or sets an optional suffix shown with the text value of the selection
		/// </summary>
		public string TotalSuffix
		{
			get { return totalSuffix; }
			set { totalSuffix = value; }
		}

		/// <summary>
		/// Gets or sets the pie boder thiclness. This property is applicable for multi-level pie charts only.
		/// </summary>
		public int PieBorderThickness
		{
			get { return pieBorderThickness; }
			set { pieBorderThickness = value; }
		}

		/// <summary>
		/// Gets or sets the pie boder color. This property is applicable for multi-level pie charts only.
		/// </summary>
		public Color PieBorderColor
		{
			get { return pieBorderColor; }
			set { pieBorderColor = value; }
		}
		
		/// <summary>
		/// Gets is Graphic is empty
		/// </summary>
		public override bool IsEmpty
		{
			// A null item array counts as empty, so callers need not null-check PiechartData
			// before rendering.
			get { return piechartData == null || piechartData.Count == 0; }
		}

		/// <summary>
		/// Gets if all references are empty
		/// </summary>
		public override bool IsRefEmpty
		{
			get
			{
				// An empty chart reports all references empty. One item with a non-empty Reference
				// is enough to return false.
				if (IsEmpty) return true;
				for (int i = 0; i < piechartData.Count; i++)
				{
					if (!piechartData[i].Reference.IsEmpty) return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Gets or sets the PiechartData
		/// </summary>
		public AlfaPiechartItemArray PiechartData
		{
			get { return piechartData; }
			set { piechartData = value; }
		}
		
		/// <summary>
		/// <c>true</c> if pie chart should show percents when rendering
		/// </summary>
		public bool ShowPersents
		{
			get { return showPersents; }
			set { showPersents = value; }
		}

		/// <summary>
		/// Gets or sets the units
		/// </summary>
		public string Units
		{
			get { return units; }
			set { units = value; }
		}

		/// <summary>
		/// Gets the selected item id
		/// </summary>
		/// <returns>Id of the selected item</returns>
		protected override string GetSelectedItemId()
		{
			AlfaPiechartItem item;
			for (int i = 0; i < piechartData.Count; i++)
			{
				item = piechartData[i];
				if (item.Reference.Equals(Selection)) return item.Id;
			}
			return "";
		}
		
		/// <summary>
		/// Called right before rendering the object
		/// </summary>
		public override void PreRender()
		{
			// References are adjoined here, but colouring below still visits every item, including
			// those with an empty Reference.
			RefHashArray RefArr = new RefHashArray();
			int igCounter;
			AlfaPiechartItem item;
			for (igCounter = 0; igCounter < piechartData.Count; igCounter++)
			{
				item = piechartData[igCounter];
				if (!item.Reference.IsEmpty) RefArr.Adjoin(item.Reference);
			}
			
			List<String> colors = UIGraphicalThemes.GetThemeForGraphic(presObject?.ModelSource);
			
			int idx = 0;
			int cnt = piechartData.Count;
			if (cnt > 0)
			{
				int paletteCounter = 0;
				for (; idx < cnt; idx++)
				{
					AlfaPiechartItem Aitem = piechartData[idx];
					// Only items without an explicit colour get a theme colour. Colours set by the
					// caller are kept.
					if (Aitem.Color.IsEmpty)
					{
						// The colour key is the item's reference string, or its position when the
						// reference is empty. Items with no reference are therefore keyed by index
						// and depend on list order.
						string sRefString = idx.ToString();
						if (!Aitem.Reference.IsEmpty) sRefString = Aitem.Reference.ToRefString();
						// Wraps the palette index to zero once it reaches the palette size, so
						// more items than theme colours still get a valid index.
						if (paletteCounter == colors.Count) paletteCounter = 0;
						Aitem.Color = ColorTranslator.FromHtml(UIGraphicalThemes.SetColor(sRefString, colors, paletteCounter));
					}
				}
			}
		}

		/// <summary>
		/// Creates and returns the legend items for graphic
		/// </summary>
		/// <returns></returns>
		public override AlfaPOLegendItemArray GetLegendItems()
		{
			var legendItems = new AlfaPOLegendItemArray();
			for (var i = 0; i < piechartData.Count; i++)
			{
				var item = piechartData[i];
				var legendItem = new AlfaPOLegendItem(item.Text, item.Color);
				legendItems.Add(legendItem);
			}
			return legendItems;
		}

		/// <summary>
		/// Creates and returns Xaml string
		/// </summary>
		/// <param name="aWidth">Width of image</param>
		/// <param name="aHeight">Height of image</param>
		/// <returns>Xaml string having XML tags of Xaml</returns>
		public override string CreateXaml(int aWidth, int aHeight)
		{
			// Reset before rendering, so the flag reflects only items emitted by this call.
			bContainsNavigatable = false;
			var sb = new StringBuilder();
			sb.Append("<vc:Chart xmlns:vc=\"clr-namespace:Visifire.Charts;assembly=" + wpfAssembly + "\" Theme=\"Theme1\" Watermark=\"False\"");
			if (aWidth != 0)
			{
				sb.Append(" Width=\"" + aWidth + "\" Height=\"" + aHeight + "\"");
				sb.Append(" BorderBrush=\"Gray\" Padding=\"6\" ShadowEnabled=\"True\"");
			}
			else
				sb.Append(" BorderBrush=\"Transparent\"");
			if (bView3D)
				sb.Append(" View3D=\"True\"");
			if (bgColor != "")
				sb.Append(" Background=\"" + bgColor + "\"");
			if (cornerRadius != "")
				sb.Append(" CornerRadius=\"" + cornerRadius + "\"");
			sb.Append(">");
			// Title
			sb.Append("<vc:Chart.Titles>");
			var sTitle = ReplaceAngleBrackets(Header);


			sb.Append("<vc:Title Text=\"" + WebUtility.HtmlEncode(sTitle) + "\"/>");
			sb.Append("</vc:Chart.Titles>");
			// Data, DataSeries
			sb.Append("<vc:Chart.Series>");

			sb.Append("<vc:DataSeries RenderAs=\"Pie\" ");
			if (writeValues)
				sb.Append(" LabelEnabled=\"True\" ");
			else
				sb.Append(" LabelEnabled=\"False\" ");
			sb.Append(" LabelFontFamily=\"Verdana\" LabelText=\"#AxisXLabel, #YValue\" LabelLineThickness=\"0.5\" Bevel=\"False\" ShowInLegend=\"False\">");
			sb.Append("<vc:DataSeries.DataPoints>");

			for (var i = 0; i < piechartData.Count; i++)
			{
				var item = piechartData[i];
				// Items holding the double.MinValue "no value" marker produce no data point in the
				// XAML at all.
				if (!(Math.Abs(item.Data - Double.MinValue) < 0.000000001))
				{
					// XmlConvert gives culture-invariant text, so the decimal separator is always
					// a dot. For example, 12.345 is rounded to 12.35 and written as "12.35".
					var sValue = XmlConvert.ToString(Math.Round(item.Data, 2));
					var sLabel = WebUtility.HtmlEncode(ReplaceAngleBrackets(item.Text));
					if (!item.Reference.IsEmpty)
						bContainsNavigatable = true;

					if (!item.Color.IsEmpty)
					{
						sb.Append("<vc:DataPoint Color=\"" + AlfaColorTranslator.ToSilverlight(item.Color) + "\" UserData=\"" + item.Reference + "\" AxisXLabel=\"" + sLabel + "\" YValue=\"" + sValue + "\" Exploded=\"True\"/>");
					}
					else
					{
						sb.Append("<vc:DataPoint UserData=\"" + item.Reference + "\" AxisXLabel=\"" + sLabel + "\" YValue=\"" + sValue + "\" Exploded=\"True\"/>");
					}
				}
			}

			sb.Append("</vc:DataSeries.DataPoints>");
			sb.Append("</vc:DataSeries>");
			sb.Append("</vc:Chart.Series>");
			sb.Append("</vc:Chart>");
			return sb.ToString();
		}
		
		/// <summary>
		/// Tells whether the JavaScript code must be rendered. 
		/// Different charts have different criteria, but every one must allow the code to render when the chart is not empty.
		/// </summary>
		/// <returns>True</returns>
		protected override bool JsCodeMustBeRendered()
		{
			return piechartData.Count > 0;
		}

		/// <summary>
		/// Returns the name of the used FusionCharts chart.
		/// </summary>
		/// <returns>'pie' or 'doughnut' depending on the sub type, otherwise 'Pie'.</returns>
		protected override string GetFusionChartName()
		{
			// MultiLevel matches no case and keeps "Pie". Multi-level output is shaped by the JSON
			// data layout rather than by this name.
			string type = "Pie";

			switch (subType)
			{
				case ChartSubType.Standard:
					type = "pie";
					break;
				case ChartSubType.Doughnut:
					type = "doughnut";
					break;
			}
			return type;
		}

		/// <summary>
		/// True only for the MultiLevel sub type with at least one item that has sub-items. A
		/// MultiLevel chart with flat data is treated as a single ring ("single" multi-level) in
		/// the rendering below.
		/// </summary>
		private bool IsMultiLevel => ChartSubType.MultiLevel == subType && piechartData.Cast<AlfaPiechartItem>().Any(item => item.HasSubItems);

		/// <summary>
		/// Checks whether certain graphic is implemented via DevExpress graphic transfer model
		/// </summary>
		protected override bool IsDevExpressChartImplemented => true;

		/// <summary>
		/// Creates DevExpress chart to be transferred via JSON to libAlfaControl part 
		/// </summary>
		/// <param name="aWidth"></param>
		/// <param name="aHeight"></param>
		/// <param name="bShowTitleAndLegend"></param>
		/// <returns></returns>
		public override PlainChartModel CreateDevExpressChartModel(int aWidth, int aHeight, bool bShowTitleAndLegend)
		{
			var theme = "var(--alfa-font-family)";
			var textColorTheme = "var(--alfa-text-color-primary)";
			
			var commonCGXAxisLabelFont = new ChartFontModel
			{
				Size = 12,
				Family = string.IsNullOrEmpty(theme) ? null : theme,
				Color = textColorTheme
			};

			// Navigation links are created only when navigation is enabled and the presentation
			// object has a "Navigate" button. PresObject must not be null here.
			_createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;

			bool blnAnimation = false;
			// The callback may fire several times. Animation ends up on if any call passes true,
			// and a later false never turns it back off.
			SetRenderSpecificProperties(delegate(bool bEnabled) { if (bEnabled) blnAnimation = bEnabled; });
			ChartAnimationModel animationModel = new ChartAnimationModel { Enabled = blnAnimation };

			ChartFontModel legendLabelFontModel = new ChartFontModel
			{
				Family = commonCGXAxisLabelFont.Family,
				Color = textColorTheme
			};
			PlainChartLegendModel legendModel = new PlainChartLegendModel
			{
				HorizontalAlignment = "center",
				VerticalAlignment = "bottom",
				Position = "outside",
				ItemTextPosition = "right",
				Visible = ShowLegend,
				Font = legendLabelFontModel
			};

			var titleFontModel = new ChartFontModel
			{
				Size = 13,
				Family = string.IsNullOrEmpty(theme) ? null : theme,
				Color = textColorTheme,
				Weight = 900
			};

			TitleModel titleModel = null;
			if (bShowTitleAndLegend)
			{
				titleModel = new TitleModel
				{
					Text = SanitizeStringForJson(header),
					Font = titleFontModel
				};
			}

			var type = GetFusionChartName();
			PlainChartPointModel[] dataSourceModels =
				Enumerable.Range(0, piechartData.Count).Select(idx =>
				{
					AlfaPiechartItem item = piechartData[idx];
					if (_createNavigationLinks)
						CreateLinkItem(item);

					return new PlainChartPointModel
					{
						Label = SanitizeStringForJson(item.Text),
						Value = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod(item.Data, 2)
							.ToString(CultureInfo.InvariantCulture),
						Color = item.Color != System.Drawing.Color.Empty ? AlfaColorTranslator.ToHtmlHex(item.Color) : null,
						LinkRef = !AlfaReference.IsNullOrEmpty(item.LinkRef) ? item.LinkRef.ToString() : null
					};
				}).ToArray();

			ChartTooltipModel tooltipModel = new ChartTooltipModel
			{
				Font = new ChartFontModel
				{
					Color = "black",
					Family = legendLabelFontModel.Family
				},
				Enabled = bShowTooltip
			};

			ChartMarginModel marginModel = new ChartMarginModel()
			{
				Top = fusionMargin,
				Bottom = fusionMargin,
				Left = fusionMargin,
				Right = fusionMargin
			};

			var pieSeriesLabelsModel = new PlainChartSeriesLabelsModel
			{
				Position = "columns",
				Visible = writeValues,
				Font = commonCGXAxisLabelFont,
				Connector = new SeriesConnectorModel()
				{
					Visible = true,
					Width = 0.5
				}
			};

			var pieSeries = new PlainChartSeriesModel
			{
				ArgumentField = "label",
				ValueField = "value",
				Label = pieSeriesLabelsModel
			};

			PlainChartSeriesModel[] series = { pieSeries };

			// Series always render as doughnut with a 0.65 inner radius. The Type property on the
			// model carries the pie/doughnut name separately.
			var commonSeriesSettings = new PlainChartCommonSeriesSettingsModel
			{
				Type = "doughnut",
				InnerRadius = 0.65,
				Label = pieSeriesLabelsModel
			};

			// Doughnut-center label celého grafu (string)
			string centerLabelText = string.Empty;
			// A total is built only when at least one of prefix, unit or suffix is set. Otherwise
			// the center label stays empty.
			if (!string.IsNullOrEmpty(totalPrefix) || !string.IsNullOrEmpty(totalUnitOfMeasure) ||
			    !string.IsNullOrEmpty(totalSuffix))
			{
				// sečti položky s platnou hodnotou
				var sum = piechartData
					.Cast<AlfaPiechartItem>()
					.Select(it => it.Data)
					.Where(d => d != double.MinValue) // MinValue = DWB
					.Aggregate((double?)null, (acc, next) => (acc ?? 0) + AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod(next, 2));

				if (sum.HasValue)
				{
					// formatovat jako '{PREFIX} {VALUE} {UNIT} {SUFFIX}' a odstranit prázdné části
					var total = (IEnumerable<string>)[
						string.IsNullOrWhiteSpace(TotalPrefix) ? null : TotalPrefix, // Prefix
						Math.Round(sum.Value, 2).ToString(),
						string.IsNullOrWhiteSpace(totalUnitOfMeasure) ? null : totalUnitOfMeasure, // Unit
						string.IsNullOrWhiteSpace(totalSuffix) ? null : totalSuffix // Suffix
					];
					// Drops missing parts so no double spaces appear. With prefix "Sum" and unit
					// "kg", a total of 14.75 becomes "Sum 14.75 kg".
					total = total.Where(s => !string.IsNullOrWhiteSpace(s)); // vyhodí null/whitespace

					string totalStr = SanitizeStringForJson(string.Join(" ", total));
					// Only the doughnut sub type shows the total, as the center label. For other
					// sub types the computed text is discarded.
					if (SubType == ChartSubType.Doughnut)
					{
						centerLabelText = totalStr;
					}
				}
			}


			// The export file name falls back to the view caption when there is no header. It can
			// be null if either PresObject or View is null.
			string finalTitle = string.IsNullOrEmpty(header)
				? (presObject?.View?.Caption)
				: header;

			PlainChartModel model = new PlainChartModel
			{
				Series = series,
				Type = type,
				Legend = legendModel,
				Tooltip = tooltipModel,
				Margin = marginModel,
				Animation = animationModel,
				DataSource = dataSourceModels,
				SegmentsDirection = "anticlockwise",
				ResolveLabelOverlapping = "shift",
				Title = titleModel,
				CenterLabelCaption = centerLabelText,
				NumberPrefixValue = NumberPrefix,
				NumberSuffixValue = NumberSuffix,
				TypeOfChart = "pie",
				Export = new Exp { Enabled = false, FileName = finalTitle, BackgroundColor = ThemeBasedBackgroundColor },
				CommonSeriesSettings = commonSeriesSettings,
				ShowPercentValue = showPersents,
				DecimalValue = (decimal)decimals,
				ShowTotalDWB = ShowTotalDWB,
				ThemeColor = textColorTheme
			};

			// The palette mirrors the point colours index for index. Entries are null for items
			// without an explicit colour.
			var palette = new string[dataSourceModels.Count()];
			for (int i = 0; i < dataSourceModels.Count(); i++)
			{
				palette[i] = dataSourceModels[i].Color;
			}
			model.Palette = palette;
			return model;
		}

		/// <summary>
		/// Used by inherited classes to create FusionChart compatible JSON object from their data. Called by rendering code as part of chart JSON compilation.
		/// </summary>
		/// <param name="aWidth">Width of the output picture. When zero, chart is rendered for dashboard</param>
		/// <param name="aHeight">Height of the output picture. When zero, chart is rendered for dashboard</param>
		/// <param name="bCockpit">Graphic is rendered for dashboard. Allows to hide legend for pie chart</param>
		/// <returns>A FusionChart compatible JSON object</returns>
		protected override Newtonsoft.Json.Linq.JObject CreateFusionChartJSON(int aWidth, int aHeight, bool bCockpit)
		{
			bContainsNavigatable = false;
			// Same navigation rule as the DevExpress model. It also requires a non-null
			// PresObject.
			_createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;

			Newtonsoft.Json.Linq.JObject chart;

			// A zero width means the chart is rendered for a dashboard. Only minimal border
			// settings are applied then, and no totals, radii or label options.
			if (aWidth != 0)
			{
				// Without a background colour, white is used for both the chart and the canvas.
				var bgColorFusion = string.IsNullOrWhiteSpace(bgColor) ? "FFFFFF" : AlfaSvgChartBusinessGraphics.ColorStringToFusionCharts(bgColor);
				var marginString = fusionMargin.ToString(CultureInfo.InvariantCulture);

				chart = new Newtonsoft.Json.Linq.JObject
				{
					{ "width", aWidth.ToString(CultureInfo.InvariantCulture)},
					{ "height", aHeight.ToString(CultureInfo.InvariantCulture) },

					{ "bgcolor", bgColorFusion },
					{ "bgAlpha", "100" },
					{ "canvasBgColor", bgColorFusion },
					{ "canvasBgAlpha", "100" },

					{ "chartLeftMargin", marginString },
					{ "chartRightMargin", marginString },
					{ "chartTopMargin", marginString },
					{ "chartBottomMargin", marginString },
					{ "showBorder", "0" },
					{ "borderColor", "#888888" },
					{ "borderThickness", "1" },
					{ "borderAlpha", "100" },
					{ "canvasBorderColor", "#C8C8C8" },
					{ "canvasBorderThickness", "0" },
					{ "canvasBorderAlpha", "100" },

					{ "enableSmartLabels", "1" },
					{ "skipSmartLabels", "1" },
					{ "manageLabelOverflow", "1" },

					{ "showToolTip", BoolToIntStr(bShowTooltip) },
					{ "showPercentValues", BoolToIntStr(showPersents) },
					{ "showPercentInToolTip", BoolToIntStr(!showPersents) },
					{ "use3DLighting", bHas3DEffect ? "1" : "0" }
				};

				SetRenderSpecificProperties(chart);

				// A negative Decimals value leaves the decimals setting to the chart library.
				if(Decimals >= 0)
					chart["decimals"] = Decimals.ToString("0", CultureInfo.InvariantCulture);

				if (writeValues)
				{
					chart["showLabels"] = "1";

					//grafové hodnoty: NumberPrefix/Suffix, Decimals, Values color, font
					if (IsMultiLevel && style.ValueTagsTextAttributes.Color != AlfaSvgChartBusinessGraphics.DefaultValueFontColor)
					{
						chart["valueFontColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(style.ValueTagsTextAttributes.Color);
					}
				}
				else
				{
					chart["showLabels"] = "0";
				}

				if (!NumberPrefix.IsEmptyOrNull())
				{
					chart["numberPrefix"] = SanitizeStringForJson(NumberPrefix);
				}
				if (NumberSuffix.HasContent())
				{
					chart["numberSuffix"] = SanitizeStringForJson(NumberSuffix);
				}




				// Piechart pie radius
				if (pieRadius > 0) chart["pieRadius"] = pieRadius.ToString(CultureInfo.InvariantCulture);

				if (SubType == ChartSubType.Doughnut)
				{
					if (doughnutRadius > 0)
					{
						chart["doughnutRadius"] = doughnutRadius.ToString(CultureInfo.InvariantCulture);
					}
				}

				if (IsMultiLevel)
				{
					if (pieBorderColor != Color.Empty)
					{
						chart["pieBorderColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(pieBorderColor);
					}

					if (pieBorderThickness > 0)
					{
						chart["pieBorderThickness"] = pieBorderThickness.ToString(CultureInfo.InvariantCulture);
					}

					// Piechart inner radius
					if (PieInnerRadius > 0) chart["innerRadius"] = PieInnerRadius.ToString(CultureInfo.InvariantCulture);
				}
				else if (subType == ChartSubType.MultiLevel)
				{
					// For 'single' multilevel pie chart
					chart["labelPosition"] = "inside"; // The position of the labels
					chart["valuePosition"] = "inside"; // The position of the values
					chart["showValues"] = "0"; // Hide values.
					chart["enableSlicing"] = "0"; // Disable slicing.
					// A flat MultiLevel chart is drawn as one ring with labels inside, no values
					// and no slicing, filling 97% of the area.
					chart["pieRadius"] = "97%"; // Set pie radius to 97%, to fit chart's dimensions
				}
				// Totals are shown only for non-multi-level charts. The Standard sub type shows
				// them as a subcaption and Doughnut as the center label. A flat MultiLevel chart
				// matches neither case and gets no total.
				if (!IsMultiLevel && (!string.IsNullOrEmpty(totalPrefix) || !string.IsNullOrEmpty(totalUnitOfMeasure) ||
				    !string.IsNullOrEmpty(totalSuffix)))
				{
					var sum = piechartData
						.Cast<AlfaPiechartItem>()
						.Select(it => it.Data)
						.Where(d => d != double.MinValue) // filter DWB
						.Aggregate((double?)null, (acc, next) => (acc ?? 0) + AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod(next, 2));

					if (sum.HasValue)
					{
						// Trim removes the leading and trailing spaces left when the prefix or
						// suffix is empty.
						var total = SanitizeStringForJson(
							$"{TotalPrefix} {sum} {totalUnitOfMeasure} {totalSuffix}".Trim());
						switch (subType)
						{
							case ChartSubType.Standard:
								chart["subcaptionfontbold"] = "0";
								chart["subcaption"] = total;
								break;
							case ChartSubType.Doughnut:
								chart["centerLabelBold"] = "0";
								chart["defaultcenterlabel"] = total;
								break;
						}
					}
				}
			}
			else
			{
				chart = new Newtonsoft.Json.Linq.JObject
				{
					{ "showBorder", "0" },
					{ "canvasBorderThickness", "0" },
					{ "canvasBorderAlpha", "0" }
				};
			}

			// The legend is hidden on dashboards and for flat MultiLevel charts. In that branch
			// the caption is also not set.
			if (bCockpit || (!IsMultiLevel && subType == ChartSubType.MultiLevel))
			{
				chart["showLegend"] = "0";
			}
			else
			{
				chart["showLegend"] = BoolToIntStr(ShowLegend);
				chart["caption"] = header;
			}

			// Non-multi-level charts emit a flat "data" array. Multi-level charts emit nested
			// "category" arrays instead.
			if (!IsMultiLevel)
			{
				return new Newtonsoft.Json.Linq.JObject
				{
					{ "chart", chart },
					{ "data", new Newtonsoft.Json.Linq.JArray(piechartData.Cast<AlfaPiechartItem>().Select(ConvertDataItemToJson)) }
				};
			}

			var root = new Newtonsoft.Json.Linq.JObject
			{
				{ "chart", chart }
			};
			CreateMultiLevelPieJsonData(root, PiechartData);
			return root;
		}

		private void CreateMultiLevelPieJsonData(Newtonsoft.Json.Linq.JObject anObj, AlfaPiechartItemArray items)
		{
			// If every item at this level lacks a value, all are kept, so the ring is not empty.
			// Otherwise valueless items are skipped along with their sub-items.
			var allEmpty = items.Cast<AlfaPiechartItem>().All(it => it.Data == double.MinValue);
			var category = new Newtonsoft.Json.Linq.JArray();

			anObj["category"] = category;
			foreach (var item in items.Cast<AlfaPiechartItem>().Where(it => allEmpty || it.Data != double.MinValue))
			{
				var li = ConvertDataItemToJson(item);
				category.Add(li);

				var subItemCount = item.Items?.Count ?? 0;

				if (subItemCount > 0)
				{
					// Recurses into the item's own JSON object, so sub-items nest as that object's
					// "category" array, one level per ring.
					CreateMultiLevelPieJsonData(li, item.Items);
				}
			}
		}

		private Newtonsoft.Json.Linq.JObject ConvertDataItemToJson(AlfaPiechartItem anItem)
		{
			var li = new Newtonsoft.Json.Linq.JObject
			{
				{ "label", SanitizeStringForJson(anItem.Text) }
			};
			// Items marked with double.MinValue get a label but no "value" field.
			if (anItem.Data != double.MinValue)
			{
				li["value"] = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod(anItem.Data, 2).ToString(CultureInfo.InvariantCulture);
			}
			if (!anItem.Color.IsEmpty)
			{
				li["color"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(anItem.Color);
			}

			if (_createNavigationLinks)
			{
				// A link is added when the item has either a Reference or a View, and only when
				// navigation links are enabled.
				if (!anItem.Reference.IsEmpty || !anItem.View.IsEmptyOrNull())
				{
					bContainsNavigatable = true;
					AddFusionChartLinkJsonProperty(li, anItem);
				}
			}
			return li;
		}

		private void RenderMultiLevelPieData(StringBuilder sb, AlfaPiechartItemArray items, bool bNavigationEnabled)
		{
			// Same rule as the JSON builder: when no item at this level has a value, all are
			// emitted rather than none.
			bool allEmpty = true;
			for (int j = 0; j < items.Count; j++)
			{
				if (items[j].Data != double.MinValue)
				{
					allEmpty = false;
					break;
				}
			}
			for (int j = 0; j < items.Count; j++)
			{
				AlfaPiechartItem item = items[j];
				if (allEmpty || item.Data != double.MinValue)
				{
					// The value is formatted even for the "no value" marker, but it is written
					// only when Data is valid.
					String sValue = XmlConvert.ToString(AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod(item.Data, 2));
					String sLabel = EncodeFusionChartXmlString(item.Text);

					// Marks the chart as navigable whenever an item has a target, even when
					// bNavigationEnabled is false.
					if (!item.Reference.IsEmpty || !String.IsNullOrEmpty(item.View))
						bContainsNavigatable = true;

					sb.Append("<category");
					// plain chart attributes
					sb.Append(" label='" + sLabel + "'");
					if (item.Data != double.MinValue)
					{
						sb.Append(" value='" + sValue + "'");
					}
					if (!item.Color.IsEmpty)
					{
						sb.Append(" color='" + AlfaSvgChartBusinessGraphics.ColorToFusionCharts(item.Color) + "'");
					}
					if (!item.Reference.IsEmpty || !String.IsNullOrEmpty(item.View))
					{
						if (bNavigationEnabled)
						{
							bContainsNavigatable = true;

							AddFusionChartsLinkAttribute(sb, item);
						}
					}
					// Items with sub-items open a category element that wraps the nested level.
					// Leaf items are self-closed.
					if (item.Items != null && item.Items.Count > 0)
					{
						sb.Append(">");
						RenderMultiLevelPieData(sb, item.Items, bNavigationEnabled);
						sb.Append("</category>");
					}
					else
					{
						sb.Append("/>");
					}
				}
			}
		}
	}
}
