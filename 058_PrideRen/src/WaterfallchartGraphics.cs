using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Newtonsoft.Json.Linq;
using QuanoLix.Utilities;

namespace PrideRen;

/// <summary>
/// Waterfall business chart (FusionCharts "waterfall2d"): one bar per item, each value bar starting
/// where the previous one ended (rising bars in PositiveColor, falling ones in NegativeColor), and
/// total or subtotal bars where the item's SubType, read from the report's sum info column, says so.
/// Filled by the business chart report handler.
/// </summary>
public class WaterfallchartGraphics : AlfaFusionChartsBusinessGraphicBase
{
    /// <summary>
    /// The sum info texts (upper-cased) of a total bar: the sum of all bars before it.
    /// </summary>
    public static readonly string[] TotalSubTypes = { "SUM", "TOTAL" };

    /// <summary>
    /// The sum info text (upper-cased) of a subtotal bar: the sum of the bars since the previous
    /// total or subtotal bar.
    /// </summary>
    public const string SubtotalSubType = "SUBTOTAL";

    public WaterfallchartItemArray ChartData { get; } = new WaterfallchartItemArray();

    public string XAxisName { get; set; } = string.Empty;
    public string YAxisName { get; set; } = string.Empty;

    /// <summary>Lines join the end of each bar to the start of the next.</summary>
    public bool ShowConnectors { get; set; } = true;
    public Color ConnectorColor { get; set; } = Color.Empty;
    /// <summary>The colours of rising and falling value bars; Color.Empty leaves them to the chart.</summary>
    public Color PositiveColor { get; set; } = Color.Empty;
    public Color NegativeColor { get; set; } = Color.Empty;

    public WaterfallchartGraphics()
    {
        LegendItemType = LegendItemType.Rectangle;
    }

    public override bool IsEmpty => ChartData.Count == 0;

    public override bool IsRefEmpty => ChartData.Cast<WaterfallchartItem>().All(i => i.Reference.IsEmpty);

    public static bool IsTotal(WaterfallchartItem anItem) => TotalSubTypes.Contains(anItem.SubType);

    public static bool IsSubtotal(WaterfallchartItem anItem) => anItem.SubType == SubtotalSubType;

    /// <summary>
    /// No legend: the bars are told apart by their labels (the designer hides ShowLegend).
    /// </summary>
    public override AlfaPOLegendItemArray GetLegendItems()
    {
        return new AlfaPOLegendItemArray();
    }

    protected override string GetFusionChartName() => "waterfall2d";

    protected override JObject CreateFusionChartJSON(int aWidth, int aHeight, bool bCockpit)
    {
        bContainsNavigatable = false;
        _createNavigationLinks = EnableNavigation && presObject != null && presObject.FindButtonByName("Navigate") != null;
        JObject chart;
        if (aWidth != 0)
        {
            string bgHexValue = String.IsNullOrWhiteSpace(bgColor) ? "FFFFFF" : AlfaSvgChartBusinessGraphics.ColorStringToFusionCharts(bgColor);
            chart = new JObject
            {
                {"width", aWidth.ToString(CultureInfo.InvariantCulture)},
                {"height", aHeight.ToString(CultureInfo.InvariantCulture)},
                {"xAxisName", SanitizeStringForJson(XAxisName)},
                {"yAxisName", SanitizeStringForJson(YAxisName)},
                {"bgcolor", bgHexValue},
                {"showBorder", "0"},
                {"showToolTip", BoolToIntStr(bShowTooltip)},
                {"showConnectors", BoolToIntStr(ShowConnectors)},
                // The data's own total bars replace the total the chart would add at its end.
                {"showSumAtEnd", BoolToIntStr(!ChartData.Cast<WaterfallchartItem>().Any(IsTotal))}
            };
            if (ConnectorColor != Color.Empty)
                chart["connectorColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(ConnectorColor);
            if (PositiveColor != Color.Empty)
                chart["positiveColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(PositiveColor);
            if (NegativeColor != Color.Empty)
                chart["negativeColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(NegativeColor);

            SetRenderSpecificProperties(chart);

            chart["showValues"] = BoolToIntStr(writeValues);
            if (writeValues && style.ValueTagsTextAttributes.Color != AlfaSvgChartBusinessGraphics.DefaultValueFontColor)
                chart["valueFontColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(style.ValueTagsTextAttributes.Color);
            if (Decimals >= 0)
                chart["decimals"] = Decimals.ToString("0");
            if (yAxisMinValue != Double.MinValue)
                chart["yAxisMinValue"] = System.Convert.ToString(yAxisMinValue, CultureInfo.InvariantCulture);
            if (yAxisMaxValue != Double.MinValue)
                chart["yAxisMaxValue"] = System.Convert.ToString(yAxisMaxValue, CultureInfo.InvariantCulture);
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

        chart["showLegend"] = "0";
        if (!bCockpit)
            chart["caption"] = header;

        return new JObject
        {
            { "chart", chart },
            { "data", new JArray(ChartData.Cast<WaterfallchartItem>().Select(CreateDataItem)) }
        };
    }

    /// <summary>
    /// A total or subtotal bar carries no value of its own: the chart sums the bars before it.
    /// </summary>
    private JObject CreateDataItem(WaterfallchartItem anItem)
    {
        var entry = new JObject { { "label", SanitizeStringForJson(anItem.Text) } };
        if (IsTotal(anItem) || IsSubtotal(anItem))
        {
            entry["issum"] = "1";
            if (IsSubtotal(anItem))
                entry["cumulative"] = "0";
        }
        else
        {
            entry["value"] = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod.Invoke(anItem.Value, 2).ToString("G", CultureInfo.InvariantCulture);
        }
        if (anItem.Color != Color.Empty)
            entry["color"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(anItem.Color);
        if (_createNavigationLinks && (!anItem.Reference.IsEmpty || anItem.View.HasContent()))
        {
            bContainsNavigatable = true;
            AddFusionChartLinkJsonProperty(entry, anItem);
        }
        return entry;
    }
}
