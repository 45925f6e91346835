/*
 * Turns a list of combination-chart series, whose items line up by index with the XAxis category
 * labels, into chart definitions for two renderers: a PlainChartModel for the DevExpress path and
 * a FusionCharts JSON object. PreRender fills in a color for each series that has none, using the
 * color map keyed by reference, and both builders later read those series colors. Both builders
 * set _createNavigationLinks from EnableNavigation and from whether the view has a button named
 * "Navigate". The FusionCharts path also resets bContainsNavigatable, and the nested
 * JSONDataFactory sets it again while it writes the data items.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using MibeNor.Model.Response.AlfaControlModels.Chart;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace PrideRen
{
    /// <summary>
    /// Holds the data and display settings of a combination chart, optionally with a second Y axis,
    /// and reads inherited fields such as presObject, header, writeValues, fusionMargin, bgColor
    /// and View3D.
    /// </summary>
    public class AlfaCombinationchartBusinessGraphic : AlfaFusionChartsBusinessGraphicBase
    {
        /// <summary>
        /// Positive;negative;zero custom numeric format with up to two decimals: negative values
        /// are shown without a minus sign and zero is shown as 0.
        /// </summary>
        private const string ValueTagFormat = "######0.##;######0.##;0";
        // - swhitch on/off second y axis on roll values
        public bool ShowSecondaryYAxis { get; set; }
        /// <summary>
        /// Selects the stacked chart names in GetFusionChartName.
        /// </summary>
        public bool Stacked { get; set; }
        public enum ChartAppearances
        {
            As2D,
            As3D
        }
        /// <summary>
        /// Only a thin mapping onto the inherited View3D flag: As3D sets it true and any other
        /// value sets it false.
        /// </summary>
        public ChartAppearances ChartAppearance { get { return View3D ? ChartAppearances.As3D : ChartAppearances.As2D; } set { View3D = (value == ChartAppearances.As3D); } }

        /// <summary>
        /// Reads Has3DEffect but writes bHas3DEffect; in the FusionCharts output bHas3DEffect turns
        /// on useRoundEdges.
        /// </summary>
        public bool Bar3DColoring
        {
            get { return Has3DEffect; }
            set { bHas3DEffect = value; }
        }

        // Values
        public IList<string> XAxis { get; set; } = Array.Empty<string>();
        /// <summary>
        /// Both builders read XAxis[itemIndex] for each item, so a serie's items are expected to
        /// match XAxis by position.
        /// </summary>
        public IList<AlfaCombinationchartSerie> Series { get; set; } = Array.Empty<AlfaCombinationchartSerie>();
        public AlfaSvgChartBusinessGraphics.DoubleYAxesAndPlotAppearanceDescr DoubleYAxesAndPlotAppearance { get; set; } = new();

        /// <summary>
        /// double.MinValue means "not set": the FusionCharts builder writes syAxisMinValue and
        /// syAxisMaxValue only when a value differs from it.
        /// </summary>
        public double SecondaryYAxisMinValue { get; set; } = double.MinValue;
        public double SecondaryYAxisMaxValue { get; set; } = double.MinValue;

        public string XAxisTitle { get; set; } = string.Empty;
        public string PrimaryYAxisTitle { get; set; } = string.Empty;
        public string SecondaryYAxisTitle { get; set; } = string.Empty;
        
        /// <summary>
        /// Written as sNumberPrefix, and only when the secondary Y axis is shown and the prefix has
        /// content.
        /// </summary>
        public string SecondaryAxisNumberPrefix { get; set; } = string.Empty;

        /// <summary>
        /// Runs in three steps: it collects the distinct non-empty references of all series and
        /// items, loads the color map with them, and then gives each uncolored series a color from
        /// that map.
        /// </summary>
        public override void PreRender()
        {
            RefHashArray lRefs = new();
            // Series references come first, then item references, in series order; Distinct drops
            // repeats, so a reference shared by several items is added once.
            foreach (AlfaReference r in Series.Select(s => s.Reference).Concat(Series.SelectMany(s => s.Items.Select(it => it.Reference))).Where(
                         (AlfaReference r) => !r.IsEmpty).Distinct())
                lRefs.Adjoin(r);

            ObjectColorMap lObjectColors = GetColorMap();
            lObjectColors.LoadColors(lRefs.RefArray); // loads colors, in order to have one color per reference
            for (int i = 0; i < Series.Count; i++)
            {
                AlfaCombinationchartSerie lSerie = Series[i];
                // A series that already has an explicit color keeps it and is not propagated
                // again.
                if (lSerie.Color == Color.Empty)
                {
                    // The fallback color key is the series position: for example, the third
                    // series, with no reference anywhere, asks for color id "2".
                    string lObjectColorId = i.ToString();
                    // Takes the first non-empty item reference and falls back to the serie's own
                    // reference, which may itself be empty.
                    AlfaReference lRef = lSerie.Items.Select(item => item.Reference).FirstOrDefault((AlfaReference r) => !r.IsEmpty, lSerie.Reference);
                    if (!lRef.IsEmpty) lObjectColorId = lRef.ToRefString();
                    lSerie.Color = lObjectColors.GetObjectColor(lObjectColorId, lRef);
                    lSerie.PropagateColor();
                }
            }
        }
        
        /// <summary>
        /// Reports that CreateDevExpressChartModel is available for this graphic.
        /// </summary>
        protected override bool IsDevExpressChartImplemented => true;
        private string FormatXValue(object anObj)
        {
            return FormatXValueForJSON(anObj);
        }

        /// <summary>
        /// Strings pass through unchanged, ints and doubles use the current culture, dates use the
        /// short date pattern, and anything else uses ToString. A null argument falls through to
        /// anObj.ToString().
        /// </summary>
        private string FormatXValueForJSON(object anObj)
        {
            if (anObj is string s) return s;
            if (anObj is int i) return i.ToString(CultureInfo.CurrentCulture);
            if (anObj is double d)
            {
                // Math.Round without a mode rounds midpoints to even, so 0.125 becomes 0.12.
                d = Math.Round(d, 2);
                return d.ToString(CultureInfo.CurrentCulture);
            }
            if (anObj is DateTime date) return date.ToShortDateString();
            return anObj.ToString();
        }

        /// <summary>
        /// Builds the fonts, one PlainChartSeriesModel per serie, a flat JSON data source, and one
        /// value axis per distinct ParentYAxis, then assembles them into a PlainChartModel.
        /// bShowTitleAndLegend controls whether the title is built and whether the legend is
        /// visible.
        /// </summary>
        public override PlainChartModel CreateDevExpressChartModel(int aWidth, int aHeight, bool bShowTitleAndLegend)
        {
            // When presObject or its scheme is missing, every font below gets a null color.
            AlfaGuiScheme lGuiScheme = presObject?.ModelSource.GuiScheme;
            // A CSS variable reference, so the font family is resolved by the page's stylesheet
            // where the chart is drawn.
            string lFontFamily = "var(--torlafen-font-family)";
            // Only the Family of this font is reused, for the legend.
            var defaultFont = new ChartFontModel
            {
                Size = 12,
                Family = string.IsNullOrEmpty(lFontFamily) ? null : lFontFamily,
                Color = lGuiScheme != null ? AlfaColorTranslator.ToHtmlHex(lGuiScheme.AppFontColor) : null
            };
            // Smaller font for the rotated category labels on the argument axis.
            var fontConfigLabel = new ChartFontModel
            {
                Size = 8,
                Family = string.IsNullOrEmpty(lFontFamily) ? null : lFontFamily,
                Color = lGuiScheme != null ? AlfaColorTranslator.ToHtmlHex(lGuiScheme.AppFontColor) : null
            };
            // Bold 10-size font shared by the axis labels, the tooltip, the series value labels
            // and the axis titles.
            var fontConfig = new ChartFontModel
            {
                Size = 10,
                Family = string.IsNullOrEmpty(lFontFamily) ? null : lFontFamily,
                Color = lGuiScheme != null ? AlfaColorTranslator.ToHtmlHex(lGuiScheme.AppFontColor) : null,
                Weight = 900
            };
            var titleFont = new ChartFontModel
            {
                Family = string.IsNullOrEmpty(lFontFamily) ? null : lFontFamily,
                Size = 13,
                Weight = 900,
                Color = lGuiScheme != null ? AlfaColorTranslator.ToHtmlHex(lGuiScheme.AppFontColor) : null
            };
            // Both conditions are required; && short-circuits, so FindButtonByName is not called
            // when navigation is disabled.
            _createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;
            var dataItemsArray = new JArray();
            var series = new List<PlainChartSeriesModel>();
            // Maps each ParentYAxis name to the name of the first serie on that axis, and later
            // series on the same axis leave it unchanged. For example, A (Primary), B (Secondary),
            // C (Primary) gives {Primary: A, Secondary: B}, and these names become the value axis
            // names.
            var secondaryAxisNames = new Dictionary<string, string>();
            for (var index = 0; index < Series.Count; index++)
            {
                var s = Series[index];
                if (!secondaryAxisNames.ContainsKey(s.ParentYAxis.ToString()))
                {
                    secondaryAxisNames.Add(s.ParentYAxis.ToString(), s.Name);
                }

                PlainChartSeriesModel lChartKvp = new PlainChartSeriesModel();
                // ValueField is the serie name, so each data row stores its value under that name;
                // two series with the same name would share one field.
                lChartKvp.ValueField = s.Name.ToString();
                lChartKvp.Name = s.Name.ToString();
                lChartKvp.Color = AlfaColorTranslator.ToHtmlHex(s.Color);
                lChartKvp.Point = new PointAttributesModel() { Visible = true, Size = 2 };
                lChartKvp.Label = new PlainChartSeriesLabelsModel() { Visible = true };
                // The chart type is sent as the enum member's name.
                lChartKvp.Type = s.ChartType.ToString();
                lChartKvp.ArgumentField = "label";
                series.Add(lChartKvp);
                // Each item becomes its own data row holding one serie value plus its label, so
                // the data source has one row per (serie, item) pair rather than one per category.
                for (int index1 = 0; index1 < s.Items.Count; index1++)
                {
                    JObject dataItem = new JObject();
                    // Items whose value is null, exactly zero or double.MinValue produce no row at
                    // all.
                    if (s.Items[index1].Value != 0 && s.Items[index1].Value != double.MinValue && s.Items[index1].Value.HasValue)
                    {
                        // The value from CustomerFacedNumberRoundingMethod is passed through
                        // Math.Floor, so only whole numbers reach the data source: a rounded 12.68
                        // becomes 12 and -3.2 becomes -4.
                        var lDblValue = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod(s.Items[index1].Value.Value, 2);
                        dataItem.Add(s.Name, Math.Floor(lDblValue));
                        dataItem.Add("label", XAxis[index1]);
                        if (_createNavigationLinks)
                        {
                            CreateLinkItem(s.Items[index1]);
                        }

                        // Items without a link reference get an explicit null linkRef.
                        dataItem.Add("linkRef", AlfaReference.IsNullOrEmpty(s.Items[index1].LinkRef) ? null : s.Items[index1].LinkRef.ToString());
                        dataItemsArray.Add(dataItem);
                    }
                }
            }
            // Shared by all axes: labels cross the category divisions, and ticks and grid lines
            // are hidden.
            var CommonAxisSettings = new ChartCommonAxisSettingsModel
            {
                DiscreteAxisDivisionMode = @"crossLabels",
                Label = new ChartCommonSettingsLabelModel
                {
                    Font = fontConfig,
                },
                Tick = new TickModel
                {
                    Visible = false
                },
                Grid = new GridSettingsModel
                {
                    Visible = false
                }
            };
            var tooltip = new ChartTooltipModel
            {
                Font = fontConfig,
                Enabled = bShowTooltip
            };
            // The same fusionMargin is used on all four sides.
            var margin = new ChartMarginModel
            {
                Top = fusionMargin,
                Bottom = fusionMargin,
                Left = fusionMargin,
                Right = fusionMargin
            };
            // Stays null unless the title is requested.
            TitleModel title = null;
            if (bShowTitleAndLegend)
            {
                title = new TitleModel
                {
                    Text = header,
                    Font = titleFont,
                };
            }
            // Only the family is set, so the legend's size and color are left to the renderer.
            var legendFont = new ChartFontModel
            {
                Family = defaultFont.Family
            };
            // The legend is always centered at the bottom; only its visibility follows
            // bShowTitleAndLegend.
            var legend = new PlainChartLegendModel()
            {
                HorizontalAlignment = bShowTitleAndLegend ? "center" : "center",
                VerticalAlignment = bShowTitleAndLegend ? "bottom" : "bottom",
                Visible = bShowTitleAndLegend,
                Font = legendFont,
            };
            // Stays null unless the callback passed to SetRenderSpecificProperties runs with true
            // before the model is assembled below.
            ChartAnimationModel animation = null;
            SetRenderSpecificProperties((bool bEnabled) =>
            {
                if(bEnabled)
                {
                    animation = new ChartAnimationModel
                    {
                        Enabled = true
                    };
                }
            });
            // Value labels follow writeValues and are drawn without a background.
            var commonSeriesSettings = new PlainChartCommonSeriesSettingsModel
            {
                ArgumentField = "label",
                Label = new PlainChartSeriesLabelsModel
                {
                    Visible = writeValues,
                    Font = fontConfig,
                    BackgroundColor = "none"
                }
            };
            // Categories come from XAxis in order on a discrete string axis with labels rotated by
            // -70 degrees; the axis itself is configured as not visible with zero width.
            var argumentAxis = new ArgumentAxisModel
            {
                Label = new AxisLabelsModel
                {
                    DisplayMode = "rotate",
                    Font = fontConfigLabel,
                    RotationAngle = -70,
                    WordWrap = "breakWord"
                },
                ArgumentType = "string",
                Categories = XAxis.ToArray(),
                Visible = false,
                Width = 0,
                Title = new TitleModel
                {
                    Font = fontConfig,
                    Text = XAxisTitle,
                },
                Type = "discrete",
            };
            // Both stay empty unless the inherited prefix or suffix has content, which is then
            // sanitized for JSON.
            string lNumberPrefix = string.Empty;
            string lNumberSuffix = string.Empty;
            if (NumberPrefix.HasContent())
            {
                lNumberPrefix = SanitizeStringForJson(NumberPrefix);
            }
            if (NumberSuffix.HasContent())
            {
                lNumberSuffix = SanitizeStringForJson(NumberSuffix);
            }

            // One value axis per entry collected above: the Primary key gets a left axis with the
            // Y1 color and thickness, and any other key gets a right axis with the Y2 settings.
            List<ValueAxisModel> valueAxisArray = new List<ValueAxisModel>();
            foreach (var keyValuePair in secondaryAxisNames)
            {
                var valueAxis = new ValueAxisModel();
                valueAxis.Name = keyValuePair.Value;
                valueAxis.Label = new LabelModel();
                // Compared by enum name because the dictionary keys were built with ToString.
                if (keyValuePair.Key == AlfaCombinationchartSerie.YAxisType.Primary.ToString())
                {
                    valueAxis.Title = new TitleModel
                    {
                        Font = fontConfig,
                        Text = PrimaryYAxisTitle
                    };
                    // The HTML color is formed by prepending '#' to the color string returned by
                    // ColorToFusionCharts.
                    valueAxis.Color = "#" + AlfaSvgChartBusinessGraphics.ColorToFusionCharts(DoubleYAxesAndPlotAppearance.Y1AxisColor);
                    valueAxis.Width = DoubleYAxesAndPlotAppearance.Y1AxisThickness;
                    valueAxis.Position = "left";
                }
                else
                {
                    valueAxis.Title = new TitleModel
                    {
                        Font = fontConfig,
                        Text = SecondaryYAxisTitle
                    };
                    valueAxis.Position = "right";
                    valueAxis.Color = "#" + AlfaSvgChartBusinessGraphics.ColorToFusionCharts(DoubleYAxesAndPlotAppearance.Y2AxisColor);
                    valueAxis.Width = DoubleYAxesAndPlotAppearance.Y2AxisThickness;
                }

                valueAxisArray.Add(valueAxis);
            }

            // An empty axis model is set as ValueAxis next to ValueAxisArray, which holds the
            // configured axes.
            var valueAxis1 = new ValueAxisModel();
            // Export is disabled; its file name falls back to the view caption when header is
            // empty.
            var ch = new PlainChartModel
            {
                CommonAxisSettings = CommonAxisSettings,
                ArgumentAxis = argumentAxis,
                ValueAxis = valueAxis1,
                ValueAxisArray = valueAxisArray.ToArray(),
                Tooltip = tooltip,
                Margin = margin,

                Animation = animation,

                DataSource = dataItemsArray,
                Legend = legend,
                Series = series.ToArray(),
                CommonSeriesSettings = commonSeriesSettings,
                ResolveLabelOverlapping = "hide",
                NumberPrefixValue = lNumberPrefix,
                NumberSuffixValue = lNumberSuffix,
                Type = "Combination",
                Title = title,
                Export = new MibeNor.Model.Response.AlfaControlModels.Chart.Exp
                {
                    Enabled = false,
                    FileName = string.IsNullOrEmpty(header) ? presObject?.View?.Caption : header
                }
            };
            return ch;
        }

        /// <summary>
        /// Builds the FusionCharts root with a "chart" settings object, one dataset per serie and
        /// one category list. A zero width yields a minimal chart object with only border settings.
        /// bCockpit hides the legend and omits the caption.
        /// </summary>
        protected override JObject CreateFusionChartJSON(int aWidth, int aHeight, bool bCockpit)
        {
            // Reset here because the dataset generation below sets it again through
            // JSONDataFactory when any item can be navigated.
            bContainsNavigatable = false;
            _createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;
            JObject chart;
            if (aWidth != 0)
            {
                // A blank bgColor falls back to white.
                string lBackgroundColor = string.IsNullOrWhiteSpace(bgColor) ? "FFFFFF": AlfaSvgChartBusinessGraphics.ColorStringToFusionCharts(bgColor);
                // Invariant culture keeps the decimal point as '.', so a margin of 5.5 is written
                // as "5.5".
                string lMargin = fusionMargin.ToString(CultureInfo.InvariantCulture);
                chart = new JObject
                {
                    { "width", aWidth.ToString(CultureInfo.InvariantCulture) },
                    { "height", aHeight.ToString(CultureInfo.InvariantCulture) },
                    { "xAxisName", XAxisTitle },
                    { "bgcolor", lBackgroundColor},
                    { "bgAlpha", "100" },
                    { "chartLeftMargin", lMargin},
                    { "chartRightMargin", lMargin},
                    { "chartTopMargin", lMargin},
                    { "chartBottomMargin", lMargin},
                    { "showBorder", "0" },
                    { "borderColor", "#888888" },
                    { "borderThickness", "1" },
                    { "borderAlpha", "100" },
                    { "canvasBorderColor", "#C8C8C8" },
                    { "canvasBorderThickness", "0" },
                    { "canvasBorderAlpha", "100" },
                    { "plotGradientColor", "" },
                    { "plotSpacePercent", "10" },
                    
                    { "divLineThickness", "0" },
                    { "divLineColor", "#888888" },
                    { "divLineAlpha", "100" },
                    { "showDivLineValues", "1" },

                    { "showAlternateHGridColor", "1" },
                    { "alternateHGridColor", "#F0F0F0" },
                    { "alternateHGridAlpha", "100" },
                    
                    { "showToolTip", BoolToIntStr(bShowTooltip) }
                    
                    
                };
                // The inherited settings are applied first, so any key they set that is assigned
                // again below takes the later value.
                SetRenderSpecificProperties(chart);
                if (ShowSecondaryYAxis) DoubleYAxesAndPlotAppearance.SetJsonFusionProperties(chart);
                // With two axes the titles go to pYAxisName and sYAxisName; a single axis uses
                // yAxisName.
                if (ShowSecondaryYAxis)
                {
                    chart["pYAxisName"] = PrimaryYAxisTitle;
                    chart["sYAxisName"] = SecondaryYAxisTitle;
                }
                else chart["yAxisName"] = PrimaryYAxisTitle;
                if (bHas3DEffect) chart["useRoundEdges"] = "1";
                // valueFontColor is written only when the style color differs from the default
                // value font color.
                if (writeValues)
                {
                    chart[@"showValues"] = "1";
                    if (style.ValueTagsTextAttributes.Color != AlfaSvgChartBusinessGraphics.DefaultValueFontColor)
                        chart[@"valueFontColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(style.ValueTagsTextAttributes.Color);
                }
                else chart["showValues"] = "0";
                // A negative Decimals leaves the key unset; the "0" format writes a whole number
                // such as "2".
                if (Decimals >= 0)
                    chart["decimals"] = Decimals.ToString("0");
                // With a secondary axis the primary limits take the "p" prefix, becoming
                // pyAxisMinValue and pyAxisMaxValue; otherwise they are yAxisMinValue and
                // yAxisMaxValue.
                string lCPrefix = ShowSecondaryYAxis ? "p" : string.Empty;
                // double.MinValue marks an unset limit, so the key is omitted.
                if (yAxisMinValue != double.MinValue)
                    chart[lCPrefix + "yAxisMinValue"] = Convert.ToString(yAxisMinValue, CultureInfo.InvariantCulture);
                if (yAxisMaxValue != double.MinValue)
                    chart[lCPrefix + "yAxisMaxValue"] = Convert.ToString(yAxisMaxValue, CultureInfo.InvariantCulture);
                if (NumberPrefix.HasContent())
                    chart["numberPrefix"] = SanitizeStringForJson(NumberPrefix);
                if (NumberSuffix.HasContent())
                    chart["numberSuffix"] = SanitizeStringForJson(NumberSuffix);
                if (ShowSecondaryYAxis)
                {
                    if (SecondaryYAxisMinValue != double.MinValue)
                        chart[$"syAxisMinValue"] = Convert.ToString(SecondaryYAxisMinValue, CultureInfo.InvariantCulture);
                    if (SecondaryYAxisMaxValue != double.MinValue)
                        chart[$"syAxisMaxValue"] = Convert.ToString(SecondaryYAxisMaxValue, CultureInfo.InvariantCulture);
                    if (SecondaryAxisNumberPrefix.HasContent())
                        chart["sNumberPrefix"] = SanitizeStringForJson(SecondaryAxisNumberPrefix);
                }
                SetLabelOrientationJSONProperties(chart);
            }
            else chart = new JObject
            {
                { "showBorder", "0" }, 
                { "canvasBorderThickness", "0" }, 
                { "canvasBorderAlpha", "0" }
            };
            // Set for both branches, including the zero-width one.
            chart[@"type"] = GetFusionChartName();
            // In cockpit mode the legend is hidden and no caption is written.
            if (bCockpit) chart[@"showLegend"] = "0";
            else
            {
                chart[@"showLegend"] = BoolToIntStr(ShowLegend);
                chart[@"caption"] = SanitizeStringForJson(header);
            }
            // The datasets follow Series order, and the categories hold one sanitized label per
            // XAxis entry, which lines up with the data items by position.
            var jRoot = new JObject
            {
                { "chart", chart },
                {"dataset", new JArray(Series.Select((s => JSONDataFactory.CreateFusionSeries(s, this))))},
                { "categories", new JArray(new JObject
                {
                    { "category", new JArray(XAxis.Select(x => new JObject { {"label", SanitizeStringForJson(x)} })) }
                })}
            };
            return jRoot;
        }
        /// <summary>
        /// Pairs one serie with its graphic so that each data item can reach the graphic's
        /// navigation flags, its XAxis and its series count; instances are created only through
        /// CreateFusionSeries.
        /// </summary>
        private class JSONDataFactory
        {
            private readonly AlfaCombinationchartSerie _series;
            private readonly AlfaCombinationchartBusinessGraphic _graphic;

            private JSONDataFactory(AlfaCombinationchartSerie aSeries, AlfaCombinationchartBusinessGraphic aGraphic)
            {
                _series = aSeries;
                _graphic = aGraphic;
            }

            internal static JObject CreateFusionSeries(AlfaCombinationchartSerie aSeries, AlfaCombinationchartBusinessGraphic aGraphic)
            {
                var lFactory = new JSONDataFactory(aSeries, aGraphic);
                return lFactory.CreateFusionSeriesInternal();
            }

            /// <summary>
            /// Always writes seriesName, color and data; renderAs is added only for a non-empty
            /// type name.
            /// </summary>
            private JObject CreateFusionSeriesInternal()
            {
                JObject lKvPairs = new JObject
                {
                    { "seriesName", SanitizeStringForJson(_series.Name)},
                    { "color", AlfaSvgChartBusinessGraphics.ColorToFusionCharts(_series.Color) },
                    { "data", new JArray(_series.Items.Select((s, i) => CreateDataItem(s, i))) }
                };
                string lSeriesChartName = _series.GetFusionSeriesChartTypeName();
                if (!lSeriesChartName.IsEmptyOrNull()) lKvPairs["renderAs"] = lSeriesChartName;
                
                // Any ParentYAxis other than the enum's zero value places the serie on the
                // secondary axis.
                if (_series.ParentYAxis != default(AlfaCombinationchartSerie.YAxisType)) lKvPairs["parentyaxis"] = "S"; 

                return lKvPairs;
            }

            /// <summary>
            /// An item with a null Value yields an empty object, which keeps the data array aligned
            /// by position with the categories.
            /// </summary>
            private JObject CreateDataItem(AlfaCombinationchartItem anItem, int anItemIndex)
            {
                var lKvPairs = new JObject();
                if (anItem.Value.HasValue)
                {
                    var lDblValue = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod(anItem.Value.Value, 2);

                    // The "G" format with the invariant culture gives culture-independent text,
                    // for example 1234.5 becomes "1234.5".
                    lKvPairs["value"] = lDblValue.ToString("G", CultureInfo.InvariantCulture);
                    // A per-item color is written only when one is set; otherwise the series color
                    // applies.
                    if (anItem.Color!= Color.Empty) lKvPairs["color"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(anItem.Color);
                    if (_graphic._createNavigationLinks)
                    {
                        // The item reference and view each fall back to the serie's, and the item
                        // counts as navigable if either one is present.
                        var lRef = anItem.Reference;
                        if (lRef.IsEmpty) lRef = _series.Reference;
                        var lView = anItem.View;
                        if (lView.IsEmptyOrNull()) lView = _series.View;
                        if (!lRef.IsEmpty || !lView.IsEmptyOrNull())
                        {
                            _graphic.bContainsNavigatable = true;
                            // The link text is the serie name when there are several series, and
                            // otherwise the category label at this item's index.
                            string lTooltip = _graphic.Series.Count> 1 ? _series.Name : _graphic.XAxis[anItemIndex];
                            var lLinkItem = new AlfaBarchartItem(lDblValue, lRef)
                            {
                                Text = SanitizeStringForJson(lTooltip),
                                View = lView
                            };
                        }
                    }
                }

                return lKvPairs;
            }
        }

        /// <summary>
        /// For example, Stacked with 2D and a secondary axis gives "stackedcolumn2dlinedy". Without
        /// Stacked, a secondary axis gives "mscolumn3dlinedy" or "mscombidy2d", and a single axis
        /// gives "mscombi3d" or "mscombi2d".
        /// </summary>
        protected override string GetFusionChartName()
        {
            string lNameProperty = string.Empty;
            if (Stacked)
            {
                lNameProperty = View3D ? "stackedcolumn3dline" : "stackedcolumn2dline";
                if (ShowSecondaryYAxis) lNameProperty += "dy";
            }
            else if (ShowSecondaryYAxis) lNameProperty = View3D ? "mscolumn3dlinedy" : "mscombidy2d";
            else lNameProperty = View3D ? "mscombi3d" : "mscombi2d";
            return lNameProperty;
        }

        /// <summary>
        /// Searches only item references, not serie references, for the first one equal to
        /// Selection, and returns its ref string or an empty string.
        /// </summary>
        protected override string GetSelectedItemId()
        {
            var lRef = Series.SelectMany(s => s.Items).Select(item => item.Reference).FirstOrDefault(r => r.Equals(Selection),
                AlfaReference.Empty);
            return !lRef.IsEmpty ? lRef.ToRefString() : string.Empty;
        }

        /// <summary>
        /// One legend item per serie in Series order, using the colors PreRender assigned when none
        /// was set.
        /// </summary>
        public override AlfaPOLegendItemArray GetLegendItems()
        {
            AlfaPOLegendItemArray lItems = new AlfaPOLegendItemArray();
            lItems.AddRange(Series.Select(s => new AlfaPOLegendItem(s.Name, s.Color)));
            return lItems;
        }

        /// <summary>
        /// Counts series only, so a chart with series but no items is not empty.
        /// </summary>
        public override bool IsEmpty => Series.Count == 0;

        /// <summary>
        /// True when every serie reference and every item reference is empty; with no series at
        /// all, both All calls return true.
        /// </summary>
        public override bool IsRefEmpty => Series.All((AlfaCombinationchartSerie s) => s.Reference.IsEmpty)
                                             && (Series.SelectMany(s => s.Items).All(it => it.Reference.IsEmpty));
    }

}
