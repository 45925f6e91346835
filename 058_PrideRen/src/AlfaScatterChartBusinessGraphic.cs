/*
 * Holds the X/Y points of one or more series plus optional X axis labels, and turns them into the
 * JSON object that a FusionCharts "scatter" chart reads. PreRender fills in missing series
 * colours, which GetLegendItems and CreateDataSeries then read. CreateFusionChartJSON builds the
 * "chart" attribute object, one "dataset" entry per series through CreateDataSeries, and a
 * "categories" block when there are category items. CreateDataSeries drops empty points and hands
 * the rest to CreateDataItem. CreateFusionChartJSON resets the shared flags _createNavigationLinks
 * and bContainsNavigatable on each call; CreateDataItem reads the first flag and sets the second.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Newtonsoft.Json.Linq;
using AlfaCore.UIThemes;
using QuanoLix.Utilities;

namespace PrideRen;

/// <summary>
/// Scatter business chart (FusionCharts "scatter"): the points (X, Y) of one or more series, each
/// series optionally with its regression line, and labels on the X axis at given X values
/// (category items, optionally with a vertical line). Filled by the business chart report handler.
/// </summary>
public class AlfaScatterChartBusinessGraphic : AlfaFusionChartsBusinessGraphicBase
{
    /// <summary>
    /// One point; a point without X or Y (double.MinValue) is empty and is not plotted.
    /// </summary>
    public class AlfaScatterChartBusinessGraphicItem : AlfaSvgBusinessGraphicItem
    {
        /// <summary>
        /// A new point has an empty reference and both coordinates at double.MinValue, so it counts
        /// as empty until X and Y are set.
        /// </summary>
        public AlfaScatterChartBusinessGraphicItem() : base(AlfaReference.Empty)
        {
        }

        public double X { get; set; } = double.MinValue;
        public double Y { get; set; } = double.MinValue;

        /// <summary>
        /// If either coordinate is unset, the point is empty; for example, X = 3 with Y unset is
        /// left out of the dataset by CreateDataSeries.
        /// </summary>
        public bool IsEmpty => X == double.MinValue || Y == double.MinValue;
    }

    /// <summary>
    /// The points of one series; a series without a colour gets one of the graphic theme in PreRender.
    /// </summary>
    public class AlfaScatterChardDataSeries
    {
        public string SeriesName { get; set; } = string.Empty;
        /// <summary>
        /// Color.Empty means no colour has been chosen yet: PreRender replaces it, and
        /// CreateDataSeries writes colour keys only when it has been replaced.
        /// </summary>
        public Color SeriesColor { get; set; } = Color.Empty;
        public bool ShowRegressionLine { get; set; }
        /// <summary>
        /// The list is get-only, so callers fill it in place rather than replacing it.
        /// </summary>
        public IList<AlfaScatterChartBusinessGraphicItem> Items { get; } = new List<AlfaScatterChartBusinessGraphicItem>();
    }

    /// <summary>
    /// A label on the X axis at the value X.
    /// </summary>
    public class AlfaScatterChartCategoryItem
    {
        public double X { get; set; } = double.MinValue;
        public string Text { get; set; } = string.Empty;
        public bool ShowVerticalLine { get; set; }
    }

    public string XAxisName { get; set; } = string.Empty;
    public string YAxisName { get; set; } = string.Empty;
    /// <summary>
    /// Null leaves the X axis limit to the chart.
    /// </summary>
    public double? XAxisMinValue { get; set; }
    /// <summary>
    /// Written as xAxisMaxValue in invariant culture only when it has a value.
    /// </summary>
    public double? XAxisMaxValue { get; set; }

    /// <summary>
    /// Writes its own properties into the chart object after the fixed attributes, so it can
    /// overwrite them.
    /// </summary>
    public AlfaSvgChartBusinessGraphics.AxesAndPlotAppearanceDescr AxesAndPlotAppearance { get; set; } = new();

    public IList<AlfaScatterChardDataSeries> Series { get; } = new List<AlfaScatterChardDataSeries>();
    public IList<AlfaScatterChartCategoryItem> CategoryItems { get; } = new List<AlfaScatterChartCategoryItem>();

    public AlfaScatterChartBusinessGraphic()
    {
        // Legend entries are drawn as rectangles.
        LegendItemType = LegendItemType.Rectangle;
    }

    /// <summary>
    /// Counts all points, empty ones too, so a series holding only empty points still makes the
    /// graphic non-empty even though nothing is plotted.
    /// </summary>
    public override bool IsEmpty => !Series.Any(s => s.Items.Count > 0);

    /// <summary>
    /// Also true when there are no series, because All over an empty sequence is true.
    /// </summary>
    public override bool IsRefEmpty => Series.All(s => s.Items.All(i => i.Reference.IsEmpty));

    /// <summary>
    /// Gives each series without a colour the next colour of the graphic theme, starting again at
    /// the first when the theme has no more.
    /// </summary>
    public override void PreRender()
    {
        List<string> colors = UIGraphicalThemes.GetThemeForGraphic(presObject?.ModelSource);
        for (int serieIndex = 0, choosenColor = 0; serieIndex < Series.Count; serieIndex++)
        {
            AlfaScatterChardDataSeries serie = Series[serieIndex];
            if (serie.SeriesColor != Color.Empty)
                continue;
            // The key is the series name, or its index when the name is empty; for example, the
            // third unnamed series uses "2".
            string key = serie.SeriesName.HasContent() ? serie.SeriesName : serieIndex.ToString(CultureInfo.InvariantCulture);
            // choosenColor counts only series that need a colour; with three theme colours, the
            // fourth such series wraps back to index 0.
            if (choosenColor == colors.Count)
                choosenColor = 0;
            // The string that SetColor returns is parsed as an HTML colour.
            serie.SeriesColor = ColorTranslator.FromHtml(UIGraphicalThemes.SetColor(key, colors, choosenColor));
            choosenColor++;
        }
    }

    /// <summary>
    /// One entry per series.
    /// </summary>
    public override AlfaPOLegendItemArray GetLegendItems()
    {
        // One legend entry per series, in Series order, including series that have no points.
        AlfaPOLegendItemArray items = new AlfaPOLegendItemArray();
        foreach (AlfaScatterChardDataSeries serie in Series)
        {
            items.Add(new AlfaPOLegendItem(serie.SeriesName, serie.SeriesColor));
        }
        return items;
    }

    protected override string GetFusionChartName() => "scatter";

    protected override JObject CreateFusionChartJSON(int aWidth, int aHeight, bool bCockpit)
    {
        // Reset on each call so that the flag reflects only this rendering; CreateDataItem sets it
        // when it writes a link.
        bContainsNavigatable = false;
        // Links are created only when navigation is enabled and the presentation object has a
        // button named "Navigate".
        _createNavigationLinks = EnableNavigation && presObject != null && presObject.FindButtonByName("Navigate") != null;
        JObject chart;
        // A width of 0 gives a minimal chart object with borders turned off and no size, axis
        // names, limits or value settings.
        if (aWidth != 0)
        {
            // A blank background colour falls back to white.
            string bgHexValue = String.IsNullOrWhiteSpace(bgColor) ? "FFFFFF" : AlfaSvgChartBusinessGraphics.ColorStringToFusionCharts(bgColor);
            string marginStr = fusionMargin.ToString(CultureInfo.InvariantCulture);
            chart = new JObject
            {
                {"width", aWidth.ToString(CultureInfo.InvariantCulture)},
                {"height", aHeight.ToString(CultureInfo.InvariantCulture)},
                {"xAxisName", SanitizeStringForJson(XAxisName)},
                {"yAxisName", SanitizeStringForJson(YAxisName)},
                {"bgcolor", bgHexValue},
                {"bgAlpha", "100"},
                {"chartLeftMargin", marginStr},
                {"chartRightMargin", marginStr},
                {"chartTopMargin", marginStr},
                {"chartBottomMargin", marginStr},
                {"showBorder", "0" },
                {"canvasBorderColor", "#C8C8C8"},
                {"canvasBorderThickness", "0"},
                {"divLineThickness", "0"},
                {"divLineColor", "#888888"},
                {"divLineAlpha", "100"},
                {"showAlternateHGridColor", "1"},
                {"alternateHGridColor", "#F0F0F0"},
                {"alternateHGridAlpha", "100"},
                {"showToolTip", BoolToIntStr(bShowTooltip) }
            };

            // These run after the initializer, so any keys they set replace the defaults above.
            AxesAndPlotAppearance.SetJsonFusionProperties(chart);
            SetRenderSpecificProperties(chart);

            chart["showValues"] = BoolToIntStr(writeValues);
            // valueFontColor is written only when values are shown and their colour differs from
            // the default.
            if (writeValues && style.ValueTagsTextAttributes.Color != AlfaSvgChartBusinessGraphics.DefaultValueFontColor)
                chart["valueFontColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(style.ValueTagsTextAttributes.Color);

            // A negative Decimals leaves the number of decimals to the chart.
            if (Decimals >= 0)
                chart["decimals"] = Decimals.ToString("0");
            // The Y limits use double.MinValue to mean unset, unlike the nullable X limits.
            if (yAxisMinValue != Double.MinValue)
                chart["yAxisMinValue"] = System.Convert.ToString(yAxisMinValue, CultureInfo.InvariantCulture);
            if (yAxisMaxValue != Double.MinValue)
                chart["yAxisMaxValue"] = System.Convert.ToString(yAxisMaxValue, CultureInfo.InvariantCulture);
            if (XAxisMinValue.HasValue)
                chart["xAxisMinValue"] = System.Convert.ToString(XAxisMinValue.Value, CultureInfo.InvariantCulture);
            if (XAxisMaxValue.HasValue)
                chart["xAxisMaxValue"] = System.Convert.ToString(XAxisMaxValue.Value, CultureInfo.InvariantCulture);
            if (NumberPrefix.HasContent())
                chart["numberPrefix"] = SanitizeStringForJson(NumberPrefix);
            if (NumberSuffix.HasContent())
                chart["numberSuffix"] = SanitizeStringForJson(NumberSuffix);

            SetLabelOrientationJSONProperties(chart);
        }
        else
        {
            chart = new JObject
            {
                {"showBorder", "0"},
                {"canvasBorderThickness", "0"},
                {"canvasBorderAlpha", "0"}
            };
        }

        // In a cockpit the legend is hidden and no caption is written.
        if (bCockpit)
        {
            chart["showLegend"] = "0";
        }
        else
        {
            chart["showLegend"] = BoolToIntStr(ShowLegend);
            chart["caption"] = header;
        }

        // The JArray enumerates Series here, so CreateDataItem has already run and set
        // bContainsNavigatable before the result is returned.
        var result = new JObject
        {
            { "chart", chart },
            { "dataset", new JArray(Series.Select(CreateDataSeries)) }
        };

        // The X axis labels: without category items the chart labels its axis from the values.
        if (CategoryItems.Count > 0)
        {
            // Each label carries its X position, its text and a vertical-line flag.
            var categories = new JArray(CategoryItems.Select(c => new JObject
            {
                { "x", System.Convert.ToString(c.X, CultureInfo.InvariantCulture) },
                { "label", SanitizeStringForJson(c.Text) },
                { "showverticalline", BoolToIntStr(c.ShowVerticalLine) }
            }));
            // FusionCharts expects the labels nested as a one-element array that holds a
            // "category" list.
            result["categories"] = new JArray(new JObject { { "category", categories } });
        }

        return result;
    }

    private JObject CreateDataSeries(AlfaScatterChardDataSeries aSerie)
    {
        // A series whose points are all empty still produces a dataset entry, with an empty data
        // array.
        var dataset = new JObject
        {
            { "seriesname", SanitizeStringForJson(aSerie.SeriesName) },
            { "showregressionline", BoolToIntStr(aSerie.ShowRegressionLine) },
            { "data", new JArray(aSerie.Items.Where(i => !i.IsEmpty).Select(CreateDataItem)) }
        };
        // Without a colour, no colour keys are written and the chart chooses one.
        if (aSerie.SeriesColor != Color.Empty)
        {
            string color = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(aSerie.SeriesColor);
            dataset["color"] = color;
            // Point markers are filled with the same colour as the series.
            dataset["anchorbgcolor"] = color;
        }
        return dataset;
    }

    private JObject CreateDataItem(AlfaScatterChartBusinessGraphicItem anItem)
    {
        // Both coordinates go through the runtime rounding delegate with 2 and are written with
        // "G" in invariant culture, so the decimal separator is always a dot.
        var entry = new JObject
        {
            { "x", AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod.Invoke(anItem.X, 2).ToString("G", CultureInfo.InvariantCulture) },
            { "y", AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod.Invoke(anItem.Y, 2).ToString("G", CultureInfo.InvariantCulture) }
        };
        // A link is added only when links are enabled and the point has a reference or a view
        // name.
        if (_createNavigationLinks && (!anItem.Reference.IsEmpty || anItem.View.HasContent()))
        {
            bContainsNavigatable = true;
            AddFusionChartLinkJsonProperty(entry, anItem);
        }
        return entry;
    }
}
