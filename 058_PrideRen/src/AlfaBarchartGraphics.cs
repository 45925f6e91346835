/*
 * Turns an AlfaBarchartData of labels and bar series into a multi-series column chart definition,
 * and answers the base class's questions about emptiness, references, selection and legend.
 * PreRender fills in theme colours for series that have none and pushes them down to their bars,
 * and those colours then feed GetLegendItems and the dataset colours in CreateFusionChartJSON. The
 * JSON places values by position: the n-th item of each series sits under the n-th label. Every
 * query reads the single barchartData field, which the BarchartData property can replace.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes;
using Newtonsoft.Json.Linq;

namespace PrideRen;

/// <summary>
/// Bar chart over the labels of BarchartData and one or more series of bars. Modelled on
/// AlfaLinechartGraphic: it assigns theme colours to series that have none and produces a
/// FusionCharts multi-series column definition.
/// </summary>
public partial class AlfaBarchartGraphics : AlfaFusionChartsBusinessGraphicBase
{
    /// <summary>
    /// Starts as an empty data object with zero series, so IsEmpty is true until series are added.
    /// </summary>
    private AlfaBarchartData barchartData = new AlfaBarchartData();

    public AlfaBarchartGraphics()
    {
        LegendItemType = LegendItemType.Rectangle;
    }

    public AlfaBarchartData BarchartData
    {
        get { return barchartData; }
        set { barchartData = value; }
    }

    /// <summary>
    /// A null data object or zero series both count as empty, as for the line chart.
    /// </summary>
    public override bool IsEmpty
    {
        // The null test short-circuits, so Series is never read on a null data object.
        get { return (barchartData == null) || (barchartData.Series.Count == 0); }
    }

    /// <summary>
    /// True only when neither any series nor any bar carries a non-empty reference.
    /// </summary>
    public override bool IsRefEmpty
    {
        get
        {
            // Checked first so that the loops below never touch a null data object.
            if (IsEmpty)
                return true;
            for (int serieIndex = 0; serieIndex < barchartData.Series.Count; serieIndex++)
            {
                AlfaBarchartSerie serie = barchartData.Series[serieIndex];
                // A non-empty reference on a series or on any of its bars ends the search with
                // false.
                if (!serie.Reference.IsEmpty)
                    return false;
                for (int itemIndex = 0; itemIndex < serie.Items.Count; itemIndex++)
                {
                    if (!serie.Items[itemIndex].Reference.IsEmpty)
                        return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Scans series in order, then bars in order, and returns the id of the first bar whose
    /// reference equals Selection; "" when nothing matches, including when there are no series.
    /// </summary>
    protected override string GetSelectedItemId()
    {
        for (int serieIndex = 0; serieIndex < barchartData.Series.Count; serieIndex++)
        {
            AlfaBarchartSerie serie = barchartData.Series[serieIndex];
            for (int itemIndex = 0; itemIndex < serie.Items.Count; itemIndex++)
            {
                AlfaBarchartItem item = serie.Items[itemIndex];
                if (item.Reference.Equals(Selection))
                    return item.Id;
            }
        }

        return "";
    }

    /// <summary>
    /// Gives a theme colour to each series that has Color.Empty, keyed by the series reference
    /// (or the first item reference, or the series index), and pushes it down to the bars; inferred
    /// from AlfaLinechartGraphic.PreRender.
    /// </summary>
    public override void PreRender()
    {
        // presObject may be null, in which case a null model source is passed to the theme lookup.
        List<string> colors = UIGraphicalThemes.GetThemeForGraphic(presObject?.ModelSource);
        for (int serieIndex = 0, choosenColor = 0; serieIndex < barchartData.Series.Count; serieIndex++)
        {
            AlfaBarchartSerie serie = barchartData.Series[serieIndex];
            // A series with an explicit colour keeps it and does not consume a theme slot.
            if (serie.Color != Color.Empty)
                continue;
            // Key example: series 2 with an empty reference whose second bar has reference R gets
            // R.ToRefString(); if every reference is empty the key stays "2".
            string referenceKey = serieIndex.ToString();
            AlfaReference reference = serie.Reference;
            for (int itemIndex = 0; reference.IsEmpty && itemIndex < serie.Items.Count; itemIndex++)
                reference = serie.Items[itemIndex].Reference;
            if (!reference.IsEmpty)
                referenceKey = reference.ToRefString();
            // Wraps the theme index back to the first colour once it reaches the end of the list.
            if (choosenColor == colors.Count)
                choosenColor = 0;
            serie.Color = ColorTranslator.FromHtml(UIGraphicalThemes.SetColor(referenceKey, colors, choosenColor));
            serie.PropagateColor();
        }
    }

    /// <summary>
    /// One entry per bar for a single series, otherwise one entry per series (as for the line chart).
    /// </summary>
    public override AlfaPOLegendItemArray GetLegendItems()
    {
        AlfaPOLegendItemArray items = new AlfaPOLegendItemArray();
        // Example: one series of three bars gives three entries from the bar texts and colours;
        // two series give two entries, one per series name.
        bool multipleSeries = barchartData.Series.Count > 1;
        for (int serieIndex = 0; serieIndex < barchartData.Series.Count; serieIndex++)
        {
            AlfaBarchartSerie serie = barchartData.Series[serieIndex];
            if (multipleSeries)
            {
                items.Add(new AlfaPOLegendItem(serie.Name, serie.Color));
                continue;
            }

            for (int itemIndex = 0; itemIndex < serie.Items.Count; itemIndex++)
                items.Add(new AlfaPOLegendItem(serie.Items[itemIndex].Text, serie.Items[itemIndex].Color));
        }

        return items;
    }

    protected override bool JsCodeMustBeRendered()
    {
        // No chart script is produced when there is no series to draw.
        return barchartData.Series.Count > 0;
    }

    protected override string GetFusionChartName() => "MSColumn2D";

    /// <summary>
    /// The chart object, one category per label and one dataset per series; bars with a reference
    /// or view get a navigation link. Inferred from AlfaLinechartGraphic.CreateFusionChartJSON.
    /// </summary>
    protected override JObject CreateFusionChartJSON(int aWidth, int aHeight, bool bCockpit)
    {
        JObject chart;
        // A zero width yields a minimal borderless chart object without size, colours, value or
        // tooltip settings.
        if (aWidth != 0)
        {
            // An empty or whitespace background falls back to white.
            string bgHexValue = String.IsNullOrWhiteSpace(bgColor) ? "FFFFFF" : AlfaSvgChartBusinessGraphics.ColorStringToFusionCharts(bgColor);
            chart = new JObject
            {
                {"width", aWidth.ToString(CultureInfo.InvariantCulture)},
                {"height", aHeight.ToString(CultureInfo.InvariantCulture)},
                {"bgcolor", bgHexValue},
                {"showBorder", "0"},
                {"showValues", writeValues ? "1" : "0"},
                {"showToolTip", BoolToIntStr(bShowTooltip)},
                {"rotateValues", BoolToIntStr(!ValueTagHorizontal)}
            };
            AxesAndPlotAppearance.SetJsonFusionProperties(chart);
            // A negative Decimals leaves the decimal count to the chart's own default.
            if (Decimals >= 0)
                chart["decimals"] = Decimals.ToString("0");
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

        // In cockpit mode the legend is hidden and no caption is written.
        if (bCockpit)
        {
            chart["showLegend"] = "0";
        }
        else
        {
            chart["showLegend"] = BoolToIntStr(ShowLegend);
            chart["caption"] = header;
        }
        if (!string.IsNullOrEmpty(XAxisName))
            chart["xAxisName"] = SanitizeStringForJson(XAxisName);
        if (!string.IsNullOrEmpty(YAxisName))
            chart["yAxisName"] = SanitizeStringForJson(YAxisName);

        // Labels are emitted in order; the bars of each series are matched to them by position,
        // and the counts are not compared.
        var categories = new JArray();
        for (int labelIndex = 0; labelIndex < barchartData.Labels.Count; labelIndex++)
            categories.Add(new JObject { { "label", SanitizeStringForJson(barchartData.Labels[labelIndex]) } });

        var datasets = new JArray();
        for (int serieIndex = 0; serieIndex < barchartData.Series.Count; serieIndex++)
        {
            AlfaBarchartSerie serie = barchartData.Series[serieIndex];
            var data = new JArray();
            // Running sum per series; with CumulativeValues, bars 3, 5, 2 are written as 3, 8, 10.
            double total = 0;
            for (int itemIndex = 0; itemIndex < serie.Items.Count; itemIndex++)
            {
                AlfaBarchartItem item = serie.Items[itemIndex];
                total += item.Value;
                double value = CumulativeValues ? total : item.Value;
                // The invariant "G" format keeps a decimal point whatever the culture, while
                // displayValue below uses ValueTagFormat with the current culture.
                var entry = new JObject { { "value", value.ToString("G", CultureInfo.InvariantCulture) } };
                if (!string.IsNullOrEmpty(ValueTagFormat))
                    entry["displayValue"] = value.ToString(ValueTagFormat, CultureInfo.CurrentCulture);
                // A bar's own colour is written only when set; otherwise the dataset's series
                // colour applies.
                if (item.Color != Color.Empty)
                    entry["color"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(item.Color);
                // Links are added only when navigation is enabled.
                if (EnableNavigation)
                    AddFusionChartLinkJsonProperty(entry, item);
                data.Add(entry);
            }

            datasets.Add(new JObject
            {
                { "seriesName", SanitizeStringForJson(serie.Name) },
                { "color", AlfaSvgChartBusinessGraphics.ColorToFusionCharts(serie.Color) },
                { "data", data }
            });
        }

        // One categories entry wraps all labels, and each series becomes one dataset.
        return new JObject
        {
            { "chart", chart },
            { "categories", new JArray(new JObject { { "category", categories } }) },
            { "dataset", datasets }
        };
    }
}
