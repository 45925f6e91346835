/*
 * Holds the data for a line or area chart and turns it into several chart outputs: Visifire XAML
 * markup, FusionCharts JSON, DevExpress JSON and a typed DevExpress model. The data is a shared
 * X-axis list plus series whose items match axis entries by index. Double.MinValue marks an unset
 * item value or y-axis bound. PreRender should run before rendering, because it gives every series
 * without a color one from the theme palette, and the renderers then read serie.Color. The JSON
 * paths turn X values into labels through FormatXValueForJSON, and they set _createNavigationLinks
 * first so that the nested JSONDataFactory can read it while it builds data items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;
using MibeNor.Model.Response.AlfaControlModels.Chart;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlfaCore.UIThemes;
using QuanoLix.Utilities;

namespace PrideRen;

/// <summary>
/// Line or area chart. The chart kind is chosen from SubType, Spline and Stacked, and the same data
/// feeds the XAML, FusionCharts and DevExpress outputs below.
/// </summary>
public class AlfaLinechartGraphic : AlfaFusionChartsBusinessGraphicBase
{
    /// <summary>
    /// The theme based background color, ex: "var(--torlafen-background-color-primary);" 
    /// </summary>
    public string ThemeBasedBackgroundColor { get; set; }
    
    /// <summary>
    /// Has an effect only when SubType is Area and Spline is false, where it selects the stacked
    /// area chart name.
    /// </summary>
    bool stacked = false;
    /// <summary>
    /// Starts as an empty data object, but the LinechartData setter accepts null, which is why
    /// IsEmpty tests for null.
    /// </summary>
    private AlfaLinechartData linechartData = new();

    private string xAxisName = "";
    private string yAxisName = "";
    private double missingValue = Double.MinValue;
    /// <summary>
    /// An empty string means no custom format. If set, it is written as XValueFormatString in XAML
    /// and used by FormatXValueForJSON for int and double X values.
    /// </summary>
    private string xValueFormat = "";

    public bool Spline { get; set; }

    /// <summary>
    /// Combined with Spline and Stacked in GetFusionChartName and GetDevExpressChartName to pick
    /// the renderer's chart type string.
    /// </summary>
    public enum ChartSubType
    {
        Line = 1,
        Area = 2
    }

    /// <summary>
    /// True for a null data object or one with no series; a chart whose series all have zero items
    /// still counts as non-empty.
    /// </summary>
    public override bool IsEmpty
    {
        get { return (linechartData == null) || (linechartData.Series.Count == 0); }
    }

    /// <summary>
    /// Returns false as soon as any series or item carries a non-empty reference, checking each
    /// series before its items. An empty chart counts as having no references.
    /// </summary>
    public override bool IsRefEmpty
    {
        get
        {
            if (IsEmpty)
                return true;
            for (int serieIndex = 0; serieIndex < linechartData.Series.Count; serieIndex++)
            {
                AlfaLineChartSerie serie = linechartData.Series[serieIndex];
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

    private ChartSubType subType = ChartSubType.Line;
    /// <summary>
    /// Both bounds default to Double.MinValue, the same unset marker used for item values.
    /// </summary>
    private double minValue = Double.MinValue;
    private double maxValue = Double.MinValue;

    public AlfaSvgChartBusinessGraphics.AxesAndPlotAppearanceDescr AxesAndPlotAppearance { get; set; } = new();

    /// <summary>
    /// Legend entries default to rectangles and data values are hidden unless writeValues is turned
    /// on later.
    /// </summary>
    public AlfaLinechartGraphic()
    {
        LegendItemType = LegendItemType.Rectangle;
        writeValues = false;
    }

    public AlfaLinechartData LinechartData
    {
        get { return linechartData; }
        set { linechartData = value; }
    }

    public ChartSubType SubType
    {
        get { return subType; }
        set { subType = value; }
    }

    public bool Stacked
    {
        get { return stacked; }
        set { stacked = value; }
    }

    public string XValueFormat
    {
        get { return xValueFormat; }
        set { xValueFormat = value; }
    }

    public double MinValue
    {
        get { return minValue; }
        set { minValue = value; }
    }

    public double MaxValue
    {
        get { return maxValue; }
        set { maxValue = value; }
    }

    public string XAxisName
    {
        get { return xAxisName; }
        set { xAxisName = value; }
    }

    public string YAxisName
    {
        get { return yAxisName; }
        set { yAxisName = value; }
    }

    public double MissingValue
    {
        get { return missingValue; }
        set { missingValue = value; }
    }

    /// <summary>
    /// Sizes the left margin so the widest Y label fits. It takes the largest item value over all
    /// series, truncates it to an int, and adds that text's measured width to the label font size.
    /// For example, label size 10, largest value 1234.7 measured as "1234" at 28 px, and caption
    /// size 12 give 10 + 28 + 12 = 50; a non-empty Y axis name adds another 12 for 62.
    /// </summary>
    protected override double GetLeftMargin()
    {
        double margin = base.GetLeftMargin();
        // This local hides the maxValue field, so the MaxValue property does not affect the
        // margin.
        double maxValue = double.MinValue;
        for (int serieIndex = 0; serieIndex < linechartData.Series.Count; serieIndex++)
        {
            AlfaLineChartSerie serie = linechartData.Series[serieIndex];
            for (int itemIndex = 0; itemIndex < serie.Items.Count; itemIndex++)
            {
                AlfaLinechartItem item = serie.Items[itemIndex];
                maxValue = Math.Max(maxValue, item.Value);
            }
        }

        int yLabelWidth = (int)style.LabelsTextAttributes.Size;
        // With no items the maximum stays at Double.MinValue and only the label font size is
        // counted.
        if (maxValue != double.MinValue)
            yLabelWidth += MeasureString(((int)maxValue).ToString(), style.LabelsTextAttributes).Width;
        // The margin is rebuilt from label and caption sizes only, so the base value read above
        // does not enter the result.
        margin = yLabelWidth + style.CaptionTextAttributes.Size;
        if (yAxisName != "")
            margin += style.CaptionTextAttributes.Size;
        return margin;
    }

    /// <summary>
    /// Walks series in order and returns the Id of the first item whose reference equals Selection.
    /// Series-level references are not matched. Returns an empty string when nothing matches.
    /// </summary>
    protected override string GetSelectedItemId()
    {
        for (int serieIndex = 0; serieIndex < linechartData.Series.Count; serieIndex++)
        {
            AlfaLineChartSerie serie = linechartData.Series[serieIndex];
            for (int itemIndex = 0; itemIndex < serie.Items.Count; itemIndex++)
            {
                AlfaLinechartItem item = serie.Items[itemIndex];
                if (item.Reference.Equals(Selection))
                    return item.Id;
            }
        }

        return "";
    }

    public override void PreRender()
    {
        RefHashArray referenceHash = new RefHashArray();
        //Collect all references
        for (int serieIndex = 0; serieIndex < linechartData.Series.Count; serieIndex++)
        {
            AlfaLineChartSerie serie = linechartData.Series[serieIndex];
            if (!serie.Reference.IsEmpty)
                referenceHash.Adjoin(serie.Reference);
            for (int itemIndex = 0; itemIndex < serie.Items.Count; itemIndex++)
            {
                QuanoLix.AlfaReference item = serie.Items[itemIndex].Reference;
                if (!item.IsEmpty)
                    referenceHash.Adjoin(item);
            }
        }

        //Calculate the colors
        List<string> colors = UIGraphicalThemes.GetThemeForGraphic(presObject?.ModelSource);
        // Only series still set to Color.Empty get a palette color; series with an explicit color
        // keep it.
        for (int serieIndex = 0, choosenColor = 0; serieIndex < linechartData.Series.Count; serieIndex++)
        {
            AlfaLineChartSerie serie = linechartData.Series[serieIndex];
            if (serie.Color == Color.Empty)
            {
                // The color key falls back to the series index as text, for example "2" for the
                // third series. It is replaced by the series reference, or if that is empty by the
                // first non-empty item reference, so the same referenced object maps to the same
                // key.
                string referenceKey = serieIndex.ToString();
                QuanoLix.AlfaReference reference = serie.Reference;
                if (reference.IsEmpty)
                {
                    for (int itemIndex = 0; itemIndex < serie.Items.Count; itemIndex++)
                    {
                        reference = serie.Items[itemIndex].Reference;
                        if (!reference.IsEmpty)
                            break;
                    }

                }

                if (!reference.IsEmpty)
                    referenceKey = reference.ToRefString();
                // Wraps the palette index back to the start when it reaches the palette size.
                if (choosenColor == colors.Count)
                    choosenColor = 0;
                // The theme helper's HTML color string is parsed into a Color, and PropagateColor
                // is then called on the series so its items can take the new color.
                serie.Color = ColorTranslator.FromHtml(UIGraphicalThemes.SetColor(referenceKey, colors, choosenColor));
                serie.PropagateColor();
            }
        }
    }

    /// <summary>
    /// Callers must start with isNumericAxis true and isDateTimeAxis false. The scan stops at the
    /// first X value that is not a char, byte, short, int, long, float or double. A DateTime makes
    /// it a date axis; anything else, including decimal or string, clears only the numeric flag.
    /// For example, [1, 2, "Q3"] stops at index 2 with both flags false. XAxis must be an
    /// ArrayList, or the cast throws.
    /// </summary>
    void GetAxisType(ref bool isNumericAxis, ref bool isDateTimeAxis)
    {
        for (int valueIndex = 0; valueIndex < ((ArrayList)linechartData.XAxis).Count; valueIndex++)
        {
            object value = ((ArrayList)linechartData.XAxis)[valueIndex];
            if ((!(value is char)) && (!(value is byte)) && (!(value is short)) && (!(value is int)) &&
                (!(value is long)) && (!(value is float)) && (!(value is double)))
            {
                if (value is DateTime)
                {
                    isDateTimeAxis = true;
                    isNumericAxis = false;
                }
                else
                {
                    isNumericAxis = false;
                }

                //Break on first text or date appearance
                return;
            }
        }
    }

    /// <summary>
    /// With several series there is one legend entry per series, using its name and color. With a
    /// single series there is one entry per item, using item text and color, so a single empty
    /// series gives no entries.
    /// </summary>
    public override AlfaPOLegendItemArray GetLegendItems()
    {
        AlfaPOLegendItemArray items = new AlfaPOLegendItemArray();
        bool multipliItem = (linechartData.Series.Count > 1);
        for (int serieIndex = 0; serieIndex < linechartData.Series.Count; serieIndex++)
        {
            AlfaLineChartSerie serie = linechartData.Series[serieIndex];
            // In the single-series case this entry is replaced by the per-item entries and never
            // added.
            AlfaPOLegendItem item = new AlfaPOLegendItem(serie.Name, serie.Color);
            
              if (!multipliItem)
              {
                  for (int valueIndex = 0; valueIndex < serie.Items.Count; valueIndex++)
                  {
                      item = new AlfaPOLegendItem(serie.Items[valueIndex].Text, serie.Items[valueIndex].Color);
                      items.Add(item);
                  }
              }
              else
                  items.Add(item);
        }

        return items;
    }

    /// <summary>
    /// Builds Visifire chart XAML as a string. Every text value runs through ReplaceAngleBrackets
    /// and then HTML encoding before it goes into an attribute. The numbers use XmlConvert, so they
    /// are culture-invariant, and are rounded to 2 decimals; for example, 3.14159 becomes "3.14".
    /// </summary>
    public override string CreateXaml(int aWidth, int aHeight)
    {
        bool isNumericAxis = true;
        bool isDateTimeAxis = false;
        GetAxisType(ref isNumericAxis, ref isDateTimeAxis);
        StringBuilder sb = new StringBuilder();
        sb.Append(
            "<vc:Chart xmlns:vc=\"clr-namespace:Visifire.Charts;assembly=" + wpfAssembly + "\" Theme=\"Theme1\" Watermark=\"False\"");
        // A width of 0 produces a chart with a transparent border and no explicit size. Any other
        // width also sets the height, padding and shadow.
        if (aWidth != 0)
        {
            sb.Append(" Width=\"" + aWidth.ToString() + "\" Height=\"" + aHeight.ToString() + "\"");
            sb.Append(" BorderBrush=\"Gray\" Padding=\"6\" ShadowEnabled=\"True\"");
        }
        else
        {
            sb.Append(" BorderBrush=\"Transparent\"");
        }

        if (bView3D)
            sb.Append(" View3D=\"True\"");
        if (bgColor != "")
            sb.Append(" Background=\"" + bgColor + "\"");
        if (cornerRadius != "")
            sb.Append(" CornerRadius=\"" + cornerRadius + "\"");
        sb.Append(">");
        //Titles
        sb.Append("<vc:Chart.Titles>");
        sb.Append("<vc:Title Text=\"" + WebUtility.HtmlEncode(ReplaceAngleBrackets(Header)) + "\"/>");
        sb.Append("</vc:Chart.Titles>");
        //Axes
        sb.Append("<vc:Chart.AxesX>");
        sb.Append("<vc:Axis Title=\"" + WebUtility.HtmlEncode(ReplaceAngleBrackets(xAxisName)) + "\"/>");
        sb.Append("</vc:Chart.AxesX>");
        sb.Append("<vc:Chart.AxesY>");
        sb.Append("<vc:Axis Title=\"" + WebUtility.HtmlEncode(ReplaceAngleBrackets(yAxisName)) + "\"/>");
        sb.Append("</vc:Chart.AxesY>");
        //Series
        sb.Append("<vc:Chart.Series>");
        // Each series becomes a DataSeries drawn as a line whatever SubType is, with a color only
        // when the series has one.
        for (int serieIndex = 0; serieIndex < linechartData.Series.Count; serieIndex++)
        {
            AlfaLineChartSerie serie = linechartData.Series[serieIndex];
            string xvalformatstring = "";
            string serieName = WebUtility.HtmlEncode(ReplaceAngleBrackets(serie.Name));
            if (!String.IsNullOrEmpty(XValueFormat))
                xvalformatstring = " XValueFormatString=\"" + xValueFormat + "\" ";
            sb.Append("<vc:DataSeries LegendText=\"" + serieName +
                      "\" RenderAs=\"Line\" LineThickness=\"4\" MarkerScale=\"1.2\" SelectionEnabled=\"True\" MovingMarkerEnabled=\"True\" ");
            if (writeValues)
                sb.Append(" LabelEnabled=\"True\" ");
            else
                sb.Append(" LabelEnabled=\"False\" ");
            if (isDateTimeAxis)
                sb.Append(" XValueType=\"Date\" ");
            sb.Append(xvalformatstring);
            if (serie.Color != Color.Empty)
                sb.Append(" Color=\"" + AlfaColorTranslator.ToSilverlight(serie.Color) + "\" ");
            if (!serie.Reference.IsEmpty)
            {
                // Flags the graphic as navigable once any reference is written. This method never
                // clears the flag.
                bContainsNavigatable = true;
                sb.Append(" UserData=\"" + serie.Reference + "\"");
            }

            sb.Append(">");
            sb.Append("<vc:DataSeries.DataPoints>");
            // Points follow the X axis. A series with fewer items than axis values just stops
            // early, and items beyond the axis length are never written.
            for (int valueIndex = 0; valueIndex < ((ArrayList)linechartData.XAxis).Count; valueIndex++)
            {
                if (valueIndex < serie.Items.Count)
                {
                    AlfaLinechartItem item = serie.Items[valueIndex];
                    string yvalue = "";
                    // An unset value (Double.MinValue) gives an empty YValue attribute instead of
                    // a number.
                    if (item.Value == Double.MinValue)
                        yvalue = "";
                    else
                        yvalue = XmlConvert.ToString(Math.Round(item.Value, 2));
                    object valueX = ((ArrayList)linechartData.XAxis)[valueIndex];
                    sb.Append("<vc:DataPoint ");
                    // The X attribute depends on the runtime type. Strings become AxisXLabel; int,
                    // double, DateTime and other types become XValue. DateTime uses the current
                    // culture's short date format.
                    if (valueX is string)
                    {
                        string xvalue = ReplaceAngleBrackets((string)(valueX));
                        sb.Append(" AxisXLabel=\"" + WebUtility.HtmlEncode(xvalue) + "\" YValue=\"" + yvalue + "\"");
                    }
                    else if (valueX is int)
                    {
                        string xvalue = XmlConvert.ToString((int)(valueX));
                        sb.Append(" XValue=\"" + xvalue + "\" YValue=\"" + yvalue + "\"");
                    }
                    else if (valueX is double)
                    {
                        string xvalue = XmlConvert.ToString(Math.Round((double)(valueX), 2));
                        sb.Append(" XValue=\"" + xvalue + "\" YValue=\"" + yvalue + "\"");
                    }
                    else if (valueX is DateTime)
                    {
                        string xvalue = ((DateTime)(valueX)).ToShortDateString();
                        sb.Append(" XValue=\"" + xvalue + "\" YValue=\"" + yvalue + "\"");
                    }
                    else
                    {
                        string xvalue = valueX.ToString();
                        sb.Append(" XValue=\"" + xvalue + "\" YValue=\"" + yvalue + "\"");
                    }

                    // Points without their own reference inherit the series reference, so a click
                    // on any point of a referenced series can navigate.
                    QuanoLix.AlfaReference reference = item.Reference;
                    if (reference.IsEmpty)
                        reference = serie.Reference;
                    if (!reference.IsEmpty)
                    {
                        bContainsNavigatable = true;
                        sb.Append(" UserData=\"" + reference + "\"");
                    }

                    sb.Append("/>");
                }
            }

            sb.Append("</vc:DataSeries.DataPoints>");
            sb.Append("</vc:DataSeries>");
        }

        sb.Append("</vc:Chart.Series>");
        sb.Append("</vc:Chart>");
        return sb.ToString();
    }

    protected override bool JsCodeMustBeRendered()
    {
        // Script output is needed only when there is at least one series.
        return (linechartData.Series.Count > 0);
    }

    /// <summary>
    /// Spline wins over everything else and ignores Stacked: Line gives "msspline" and Area gives
    /// "mssplinearea". Without spline, Line gives "MSLine", Area gives "MSArea", and Area with
    /// Stacked gives "stackedarea2d".
    /// </summary>
    protected override string GetFusionChartName()
    {
        string chartName = "MSLine";
        if (Spline)
            chartName = (subType == ChartSubType.Line) ? "msspline" : "mssplinearea";
        else
        {
            switch (subType)
            {
                case ChartSubType.Line:
                    chartName = "MSLine";
                    break;
                case ChartSubType.Area:
                    chartName = "MSArea";
                    if (stacked)
                        chartName = "stackedarea2d";
                    break;
            }
        }

        return chartName;
    }
    
    /// <summary>
    /// Same rule as GetFusionChartName with DevExpress names. Line gives "line", Area gives "area"
    /// or "stackedarea" when stacked, and Spline then overrides these with "spline" or
    /// "splinearea".
    /// </summary>
    protected string GetDevExpressChartName()
    {
        string chartName = "";
        switch (subType)
        {
            case ChartSubType.Line:
                chartName = "line";
                break;
            case ChartSubType.Area:
                chartName = "area";
                if (stacked)
                    chartName = "stackedarea";
                break;
        }

        if (Spline)
            chartName = (subType == ChartSubType.Line) ? "spline" : "splinearea";
        return chartName;
    }

    protected override bool IsDevExpressChartImplemented => true;

    /// <summary>
    /// Builds the typed DevExpress model. Each series item with a non-zero value becomes its own
    /// data source row, keyed by the series value field and carrying the X label and link
    /// reference. Axes, legend, title and tooltip take their fonts from a shared base font.
    /// </summary>
    public override PlainChartModel CreateDevExpressChartModel(int aWidth, int aHeight, bool bShowTitleAndLegend)
    {
        var colors = presObject?.ModelSource.GuiScheme;

        // Text keeps the theme CSS variable unless ThemeBasedBackgroundColor differs from the
        // exact string compared below, trailing semicolon included. In that case the application
        // font color from GuiScheme is used.
        var textColor = "var(--torlafen-text-color-primary)";

        if (this.ThemeBasedBackgroundColor != "var(--alfa-background-color-primary);")
        {
            textColor = AlfaColorTranslator.ToHtmlHex(colors.AppFontColor);
        }
        
        // The tested literal is never empty, so Family is always the CSS font variable.
        var font = new ChartFontModel()
        {
            Size = 12, 
            Family = string.IsNullOrEmpty("var(--torlafen-font-family)") ? null : "var(--torlafen-font-family)", 
            Color = textColor
        };

        var titleFont = new ChartFontModel()
        {
            Size = 12, 
            Family = string.IsNullOrEmpty("var(--torlafen-font-family)") ? null : "var(--torlafen-font-family)", 
            Color = textColor
        };

        // Links are created only when navigation is enabled and the presentation object has a
        // button named "Navigate". presObject is read only when EnableNavigation is true.
        _createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;
        
        // Labels keep the X-axis order, so labels[i] is the category for item i of every series.
        string[] labels = linechartData.XAxis.Cast<object>().Select(FormatXValue).ToArray();

        int rotateAngle = 0;
        string labelDisplayMode = "standard";
        
        // Vertical labels rotate 90 degrees and diagonal labels 45; any other orientation keeps
        // standard display at 0.
        switch (LabelOrientation)
        {
            case LabelOrientation.Vertical:
                rotateAngle = 90;
                labelDisplayMode = "rotate";
                break;
            case LabelOrientation.Diagonal:
                rotateAngle = 45;
                labelDisplayMode = "rotate";
                break;
        }


        var xTitle = new ChartFontModel()
        {
            Family = font.Family, 
            Size = font.Size, 
            Weight = 900, 
            Color = font.Color
        };

        var model = new PlainChartModel();
        var argumentAxis = new ArgumentAxisModel()
        {
            ArgumentType = "string",
            Categories = labels,
            Label = new AxisLabelsModel()
            {
                DisplayMode = labelDisplayMode,
                RotationAngle = rotateAngle,
                Font = font
            },
            Title = new TitleModel()
            {
                Font = xTitle,
                Text = SanitizeStringForJson(XAxisName)
            },
            Visible = true,
            Width = AxesAndPlotAppearance.XAxisThickness,
            Color = textColor
        };

        var valueAxis = new ValueAxisModel
        {
            Title = new TitleModel()
            {
                Font = xTitle,
                Text = SanitizeStringForJson(YAxisName)
            },
            Color = textColor,
            Visible = true,
            Width = AxesAndPlotAppearance.Y1AxisThickness
        };

        // A visual range is set when either bound is set, and the unset side becomes null. For
        // example, min 0 and max unset give [0, null].
        if (yAxisMinValue != Double.MinValue || yAxisMaxValue != Double.MinValue)
        {
            valueAxis.VisualRange = new double?[2]
            {
                yAxisMinValue == Double.MinValue ? null : (double?)yAxisMinValue,
                yAxisMaxValue == Double.MinValue ? null : (double?)yAxisMaxValue,
            };
        }

        var lineSeries = linechartData.Series;
        var chartName = GetDevExpressChartName();
        // A series uses its sanitized name as value field, or "value" when the name is empty, so
        // unnamed series share the same field.
        var series = Enumerable.Range(0, lineSeries.Count)
            .Select(idx =>
            {
                var ls = lineSeries[idx];
                return new PlainChartSeriesModel()
                {
                    Name = SanitizeStringForJson(ls.Name),
                    Type = chartName,
                    ValueField = ls.Name != "" ? SanitizeStringForJson(ls.Name) : "value",
                    Color = ls.Color != Color.Empty ? AlfaColorTranslator.ToHtmlHex(ls.Color) : null,
                    Label = new PlainChartSeriesLabelsModel()
                    {
                        Font = new ChartFontModel()
                        {
                            Color = textColor,
                            Family = font.Family
                        }, 
                        Visible = writeValues
                    }
                };
            }).ToArray();
        
        JArray dataSource = new JArray();

        for (int idx = 0; idx < lineSeries.Count; idx++)
        {
            AlfaLineChartSerie item= lineSeries[idx];
            string seriesValueField = item.Name != "" ? item.Name : "value";
                    
            for (int i = 0; i < item.Items.Count; i++)
            {
                JObject dataItem = new JObject(); 
                // Zero and unset values both become 0, and any row whose value is 0 after rounding
                // is left out of the data source, so zero points are not plotted.
                double value = item.Items[i].Value != 0 && item.Items[i].Value != double.MinValue
                    ? AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod.Invoke(item.Items[i].Value, 2)
                    : 0; 
                if (value != 0)
                {

                    // Uses the same sanitized field name as the series ValueField, so the row
                    // lines up with its series.
                    dataItem.Add(SanitizeStringForJson(seriesValueField), value);
                    if (_createNavigationLinks)
                    {
                        CreateLinkItem(item.Items[i]);
                    }

                    // linkRef is null when the item has no link reference.
                    dataItem.Add(SanitizeStringForJson("linkRef"), SanitizeStringForJson(
                        !AlfaReference.IsNullOrEmpty(item.Items[i].LinkRef) ? item.Items[i].LinkRef.ToString() : null));
                    // The row's label is the X label at the item's index, which matches
                    // ArgumentField "label" set in commonSeriesSettings.
                    dataItem.Add(SanitizeStringForJson("label"), SanitizeStringForJson(labels[i].ToString()));

                    dataSource.Add(dataItem);
                }
            }
        }
        
        var margin = new ChartMarginModel()
        {
            Top = fusionMargin,
            Bottom = fusionMargin,
            Left = fusionMargin,
            Right = fusionMargin
        };

        bool blnAnimation = false;
        // The callback sets the flag only when it is called with true, so animation stays off
        // unless the render settings turn it on.
        SetRenderSpecificProperties((bool bEnabled) => { if (bEnabled) blnAnimation = bEnabled; });

        var animation = new ChartAnimationModel() {Enabled = blnAnimation};

        var cas = new ChartCommonAxisSettingsModel()
        {
            DiscreteAxisDivisionMode = "crossLabels",
            Label = new ChartCommonSettingsLabelModel()
            {
                Font = font,
            }
        };

        var lf = new ChartFontModel()
        {
            Family = font.Family, 
            Color = font.Color
        };
        
        var legend = new PlainChartLegendModel()
        {
            HorizontalAlignment = "center",
            VerticalAlignment = "bottom",
            Position = "outside",
            ItemTextPosition = "right",
            Visible = lineSeries.Count > 1 ? bShowLegend : false,
            Font = lf
        };

        var tf = new ChartFontModel()
        {
            Family = font.Family, 
            Size = font.Size, 
            Weight = 900, 
            Color = font.Color
        };
        TitleModel titleModel = null;
        
        // Without bShowTitleAndLegend, Title stays null.
        if (bShowTitleAndLegend)
        {
            titleModel = new TitleModel()
            {
                Text = SanitizeStringForJson(this.header),
                Font = tf
            };
        }
        
        var commonSeriesSettings = new PlainChartCommonSeriesSettingsModel()
        {
            ArgumentField = "label",
            Label = new PlainChartSeriesLabelsModel()
            {
                Visible = writeValues,
                Font = titleFont,
                BackgroundColor = "none"
            },
            Point = new SeriesPointCommonAttributesModel()
            {
                Size = 5,
                Visible = true
            },
            Type = chartName,
            Border = new BorderSettingsModel()
            {
                Color = "#" + AlfaSvgChartBusinessGraphics.ColorToFusionCharts(AxesAndPlotAppearance.PlotBorderColor),
                Width = AxesAndPlotAppearance.PlotBorderThickness,
                Visible = true
            }
        };

        var tooltip = new ChartTooltipModel()
        {
            Font = new ChartFontModel()
            {
                Color = "black", 
                Family = font.Family
            }, 
            Enabled = bShowTooltip
        };
        
        // The export file name uses the header, or the view caption when the header is empty.
        var exportFileName = string.IsNullOrEmpty(header) ? presObject?.View?.Caption : header; 
        
        model.ArgumentAxis = argumentAxis;
        model.ValueAxis = valueAxis;
        model.Series = series;
        model.AutoHidePointMarkers = false;
        model.Margin = margin;
        model.DataSource = dataSource;
        model.Animation = animation;
        model.CommonAxisSettings = cas;
        model.CommonSeriesSettings = commonSeriesSettings;
        model.Legend = legend;
        model.Tooltip = tooltip;
        model.Title = titleModel;
        model.DecimalValue = (decimal)decimals;
        model.NumberPrefixValue = NumberPrefix;
        model.NumberSuffixValue = NumberSuffix;
        model.Type = chartName;
        model.TypeOfChart = "bar";
        model.Export = new Exp 
        {
            Enabled = false,
            FileName = exportFileName,
            BackgroundColor = "#" + this.ThemeBasedBackgroundColor
        };

        // The background color and canvas opacity are passed as an inline style on the chart
        // element.
        model.ElementAttr = new Dictionary<string, string>
        {
            { "style", $"background-color: {this.ThemeBasedBackgroundColor}; opacity:{AxesAndPlotAppearance.CanvasBackgroundOpacity};" }
        };

        return model;
    }

    /// <summary>
    /// Builds DevExpress options as raw JSON. Unlike the typed model, each series gets the value
    /// field "s" plus its index ("s0", "s1", ...), so series with equal or empty names do not
    /// collide. The data source has one row per X label, holding every series' value at that index.
    /// </summary>
    protected override JObject CreateDevExpressChartJSON(
        int aWidth, int aHeight, bool bCockpit)
    {
        var font = new JObject { { "size", 10 } };

        // A font family is added only when the GUI scheme supplies one; otherwise the font carries
        // only its size.
        string family = presObject?.ModelSource.GuiScheme.AppFontFamily;
        if (family.HasContent())
        {
            font["family"] = family;
        }

        // Same navigation condition as in CreateDevExpressChartModel; it must be set before the
        // data rows are built below.
        _createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;
        string[] labels = linechartData.XAxis.Cast<object>().Select(FormatXValue).ToArray();

        var argumentAxis = new JObject
        {
            { "title", new JObject { { "text", SanitizeStringForJson(xAxisName) }, { "font", font } } },
            { "categories", new JArray(labels) }
        };
        switch (LabelOrientation)
        {
            case LabelOrientation.Vertical:
                argumentAxis["rotationAngle"] = 90;
                break;
            case LabelOrientation.Diagonal:
                argumentAxis["rotationAngle"] = 45;
                break;
        }
        
        var valueAxis = new JObject{ 
            { "title", new JObject{
                { "text", SanitizeStringForJson(yAxisName) }, 
                { "font", font } } } };

        if (yAxisMinValue != Double.MinValue || yAxisMaxValue != Double.MinValue)
        {
            // A null entry leaves that side of the range open, for example [null, 100] when only
            // the maximum is set.
            valueAxis["visualRange"] = new JArray(yAxisMinValue == Double.MinValue ? null : (object)yAxisMinValue, yAxisMaxValue == Double.MinValue ? null : (object)yAxisMaxValue);
        }

        var series = new JArray();
        var linechartSeries = linechartData.Series;
        for (int i = 0, n = linechartSeries.Count; i < n; i++)
        {
            AlfaLineChartSerie serie = linechartSeries[i];
            // Invariant culture keeps the field names as plain digits, matching the names rebuilt
            // for the data rows.
            string serieValueField = "s" + i.ToString(CultureInfo.InvariantCulture);
            var serieEntry = new JObject() { {"seriesId", serieValueField } };
            var seriesDef = new JObject
            {
                { "name", SanitizeStringForJson(serie.Name) },
                { "type", "line" },
                { "valueField", serieValueField },
                { "tag", serieEntry }
            };
            if (serie.Color != Color.Empty)
            {
                seriesDef["color"] = AlfaColorTranslator.ToHtmlHex(serie.Color);
            }

            series.Add(seriesDef);
        }
        
        var dataSource = new JArray();
        // For example, with labels ["Jan","Feb"], series A with items [5, unset] and series B with
        // [7], row Jan gets s0 = 5 and s1 = 7, while row Feb has only its label. The unset value
        // and the missing item are skipped and leave gaps.
        for (int labelIndex = 0, labelCount = labels.Length; labelIndex < labelCount; labelIndex++)
        {
            var itemObj = new JObject{ { "label", labels[labelIndex] } };
            var tagObj = new JObject();
            // The tag object is attached to every row, even when no series adds per-point data to
            // it.
            itemObj["tag"] = tagObj;
            dataSource.Add(itemObj);

            for (int serieIndex = 0, serieCount = linechartSeries.Count; serieIndex < serieCount; serieIndex++)
            {
                AlfaLineChartSerie serie = linechartSeries[serieIndex];
                var linechartItems = serie.Items;
                if (linechartItems.Count <= labelIndex)
                {
                    continue;
                }

                AlfaLinechartItem item = linechartItems[labelIndex];
                double value = item.Value;
                if (value == Double.MinValue)
                {
                    continue;
                }
                
                string serieValueField = "s" + serieIndex.ToString(CultureInfo.InvariantCulture);
                itemObj[serieValueField] = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod.Invoke(value, 2);

                // A per-point tag entry is made only when navigation links are on or the item has
                // its own color.
                if (!_createNavigationLinks && item.Color == Color.Empty)
                {
                    continue;
                }
                
                var data = new JObject();
                tagObj[serieValueField] = data;
                    
                if (item.Color != Color.Empty)
                {
                    data["color"] = AlfaColorTranslator.ToHtmlHex(item.Color);
                }
                
                if (!_createNavigationLinks)
                {
                    continue;
                }

                // The item's reference and view fall back to the series values. A zero-valued
                // placeholder item carries them into the navigation property, since only the link
                // data is needed there.
                AlfaReference linkRef = item.Reference;
                if (linkRef.IsEmpty)
                {
                    linkRef = serie.Reference;
                }

                string view = item.View;
                if (view.IsEmptyOrNull())
                {
                    view = serie.View;
                }
                if (!linkRef.IsEmpty || !view.IsEmptyOrNull())
                {
                    bContainsNavigatable = true;
                    var dummy = new AlfaLinechartItem(0d, linkRef)
                    {
                        View = view
                    };
                    AddDevExpressChartNavigationProperty(data, dummy);
                }
            }
        }

        var jsonDevObj = new JObject
        {
            { "argumentAxis", argumentAxis },
            { "valueAxis", valueAxis },
            { "series", series },
            { "autoHidePointMarkers", false },
            { "margin", new JObject
            {
                { "top", fusionMargin },
                { "bottom", fusionMargin },
                { "left", fusionMargin },
                { "right", fusionMargin }
            } },
            { "dataSource", dataSource }
        };

        // The keys assigned after this call replace any of the same name that the render-specific
        // settings wrote.
        SetRenderSpecificPropertiesForDevExpressChart(jsonDevObj);
        
        jsonDevObj["commonAxisSettings"] = 
            new JObject{ 
                {"label", new JObject{ {"font", font} }}, 
                {"discreteAxisDivisionMode", "crossLabels"}};

        var legend = new JObject
        {
            { "horizontalAlignment", "center" },
            { "verticalAlignment", "bottom" },
            { "position", "outside" },
            { "itemTextPosition", "right" }
        };
        jsonDevObj["legend"] = legend;
        
        // Outside a cockpit the header becomes the title and the legend is shown. In a cockpit
        // there is no title and the legend is hidden.
        if (!bCockpit)
        {
            var titleObj = new JObject { { "text", header } };
            jsonDevObj["title"] = titleObj;
            titleObj["font"] = font;
            legend["font"] = font;
            legend["visible"] = true;
        }
        else
        {
            legend["visible"] = false;
        }
        
        var commonSeriesSettings = new JObject
        {
            { "argumentField", "label" },
            {
                "label", new JObject
                {
                    { "font", font },
                    { "visible", writeValues },
                    { "backgroundColor", "none" }
                }
            },
            {
                "point", new JObject
                {
                    { "size", 5 },
                    { "visible", true }
                }
            }
        };
        jsonDevObj["commonSeriesSettings"] = commonSeriesSettings;

        var tooltip = new JObject();
        jsonDevObj["tooltip"] = tooltip;
        
        // The tooltip object is always present; only its enabled state and font depend on
        // bShowTooltip.
        if (bShowTooltip)
        {
            tooltip["enabled"] = true;
            tooltip["font"] = font;
        }
        else
        {
            tooltip["enabled"] = false;
        }

        return jsonDevObj;
    }

    /// <summary>
    /// Creates the JSON that configures the specified FusionChart instantiated using <see cref="GetFusionChartName()"/>.
    /// </summary>
    ///
    /// <param name="aWidth">The width of the chart/graphic.</param>
    /// <param name="aHeight">The height of the chart/graphic.</param>
    /// <param name="bCockpit">'true' for a cockpit, which hides the legend and the caption.</param>
    /// <returns>A JSON object.</returns>
    protected override JObject CreateFusionChartJSON(int aWidth, int aHeight, bool bCockpit)
    {
        // Only isDateTimeAxis and isNumericAxis are filled here; the category labels below use
        // FormatXValue whatever the axis type.
        bool isNumericAxis = true;
        bool isDateTimeAxis = false;
        GetAxisType(ref isNumericAxis, ref isDateTimeAxis);

        // Reset before the dataset is built, so afterwards the flag reflects only links that
        // JSONDataFactory adds during this call.
        bContainsNavigatable = false;
        _createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;
        JObject chart;
        JArray categories;
        // A non-zero width gives the full styled configuration. A width of 0 gives only a minimal
        // border setup with no size, axis names or value settings.
        if (aWidth != 0)
        {
            // Falls back to white when no background color is set.
            string bgHexValue = String.IsNullOrWhiteSpace(bgColor) ? "FFFFFF" : AlfaSvgChartBusinessGraphics.ColorStringToFusionCharts(bgColor);
            string marginStr = fusionMargin.ToString(CultureInfo.InvariantCulture);
            chart = new JObject
            {
                {"width", aWidth.ToString(CultureInfo.InvariantCulture)},
                {"height", aHeight.ToString(CultureInfo.InvariantCulture)},
                {"xAxisName", SanitizeStringForJson(xAxisName)},
                {"yAxisName", SanitizeStringForJson(yAxisName)},
                {"bgcolor", bgHexValue},
                {"bgAlpha", "100"},
                {"chartLeftMargin", marginStr},
                {"chartRightMargin", marginStr},
                {"chartTopMargin", marginStr},
                {"chartBottomMargin", marginStr},
                {"useRoundEdges", "1"},
                {"showBorder", "0" },
                {"borderColor", "#888888"},
                {"borderThickness", "1"},
                {"borderAlpha", "100"},
                {"canvasBorderColor", "#C8C8C8"},
                {"canvasBorderThickness", "0"},
                {"canvasBorderAlpha", "100"},
                {"plotGradientColor", string.Empty},
                {"plotSpacePercent", "10"},
                {"divLineThickness", "0"},
                {"divLineColor", "#888888"},
                {"divLineAlpha", "100"},
                {"showDivLineValues", "1"},
                {"showAlternateHGridColor", "1"},
                {"alternateHGridColor", "#F0F0F0"},
                {"alternateHGridAlpha", "100"},
                {"showToolTip", BoolToIntStr(bShowTooltip) }
            };

            // Order matters: the appearance settings and render-specific properties run first, and
            // the value, decimals, bounds and affix keys set afterwards override any of the same
            // name.
            AxesAndPlotAppearance.SetJsonFusionProperties(chart);
            SetRenderSpecificProperties(chart);

            if (writeValues)
            {
                chart["showValues"] = "1";
                // A value font color is written only when it differs from the default, leaving
                // FusionCharts' own default otherwise.
                if (style.ValueTagsTextAttributes.Color != AlfaSvgChartBusinessGraphics.DefaultValueFontColor)
                    chart["valueFontColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(style.ValueTagsTextAttributes.Color);
            }
            else
            {
                chart["showValues"] = "0";
            }

            // A negative Decimals leaves precision to the chart.
            if (Decimals >= 0)
            {
                chart["decimals"] = Decimals.ToString("0");
            }

            // Each y-axis bound is written only when set. Invariant culture keeps a "." as the
            // decimal separator, for example "12.5".
            if (yAxisMinValue != Double.MinValue)
                chart["yAxisMinValue"] = System.Convert.ToString(yAxisMinValue, CultureInfo.InvariantCulture);
            if (yAxisMaxValue != Double.MinValue)
                chart["yAxisMaxValue"] = System.Convert.ToString(yAxisMaxValue, CultureInfo.InvariantCulture);
            if (NumberPrefix.HasContent())
            {
                chart["numberPrefix"] = SanitizeStringForJson(NumberPrefix);
            }

            if (NumberSuffix.HasContent())
            {
                chart["numberSuffix"] = SanitizeStringForJson(NumberSuffix);
            }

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

        // In a cockpit the legend is hidden and no caption is set, whatever ShowLegend holds.
        if (bCockpit == true)
        {
            chart["showLegend"] = "0";
        }
        else
        {
            chart["showLegend"] = BoolToIntStr(ShowLegend);
            chart["caption"] = header;
        }

        List<string> labels = new List<string>();
        categories = new JArray();
        // The raw labels are kept in the same order as the categories and passed to the factory,
        // so per-item link text can use the category at the item's index.
        foreach (string categoryObj in linechartData.XAxis.Cast<object>().Select(FormatXValue))
        {
            string category = categoryObj;
            labels.Add(category);
            categories.Add(new JObject{ { "label", SanitizeStringForJson(category) } });
        }

        // Each series becomes one dataset through JSONDataFactory, and a single category group
        // holds the labels.
        return new JObject
        {
            { "chart", chart },
            { "dataset", new JArray(linechartData.Series.Cast<AlfaLineChartSerie>().Select(s=> JSONDataFactory.CreateFusionSeries(s, this, labels))) },
            { "categories", new JArray(new JObject { { "category", categories } }) }
        };
    }

    /// <summary>
    /// Short-lived holder for one series, its graphic and the shared labels, so CreateDataItem can
    /// be used as an indexed Select delegate without capturing them by hand.
    /// </summary>
    class JSONDataFactory
    {
        AlfaLineChartSerie _series;
        AlfaLinechartGraphic _graphic;
        IList<string> _labels;

        private JSONDataFactory()
        {
        }

        /// <summary>
        /// The only way to build an instance, since the constructor is private.
        /// </summary>
        internal static JObject CreateFusionSeries(AlfaLineChartSerie aSeries, AlfaLinechartGraphic aGraphic, IList<string> aLabels)
        {
            var instance = new JSONDataFactory
            {
                _series = aSeries,
                _graphic = aGraphic,
                _labels = aLabels,
            };
            return instance.CreateFusionSeriesInternal();
        }

        /// <summary>
        /// Data entries follow item order, and the series color comes from the value PreRender
        /// assigned when none was set.
        /// </summary>
        JObject CreateFusionSeriesInternal()
        {
            return new JObject
            {
                { "seriesName", SanitizeStringForJson(_series.Name)},
                { "color", AlfaSvgChartBusinessGraphics.ColorToFusionCharts(_series.Color)},
                { "data", new JArray(_series.Items.Cast<AlfaLinechartItem>().Select(CreateDataItem))}
            };
        }

        /// <summary>
        /// An unset value (Double.MinValue) returns an empty object, which keeps its slot so the
        /// later entries stay aligned with their categories. Other values are rounded to 2 places
        /// and written in invariant "G" format, with an optional per-item color and link.
        /// </summary>
        JObject CreateDataItem(AlfaLinechartItem anItem, int anItemIndex)
        {
            var entry = new JObject();
            if (anItem.Value != Double.MinValue)
            {
                double value = anItem.Value;
                value = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod.Invoke(value, 2);
                entry["value"] = value.ToString("G", CultureInfo.InvariantCulture);
                if (anItem.Color != Color.Empty)
                {
                    entry["color"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(anItem.Color);
                }

                if (_graphic._createNavigationLinks)
                {
                    // The item's reference and view fall back to the series reference and view. A
                    // link is added only when at least one of them is present.
                    var link = anItem.Reference;
                    if (link.IsEmpty)
                    {
                        link = _series.Reference;
                    }

                    string view = anItem.View;
                    if (view.IsEmptyOrNull())
                    {
                        view = _series.View;
                    }

                    if (!link.IsEmpty || !view.IsEmptyOrNull())
                    {
                        _graphic.bContainsNavigatable = true;
                        // With several series, or an index past the labels, the link text is the
                        // series name. Otherwise it is the item's category; for example, a single
                        // series, index 2 and labels [A, B, C] give "C".
                        var legendLabel = _graphic.linechartData.Series.Count > 1 || anItemIndex >= _labels.Count
                            ? _series.Name
                            : _labels[anItemIndex];
                        // A placeholder item carries the rounded value, link text, reference and
                        // view to the shared link helper.
                        var dummy = new AlfaBarchartItem(value, link)
                        {
                            Text = SanitizeStringForJson(legendLabel),
                            View = view
                        };
                        _graphic.AddFusionChartLinkJsonProperty(entry, dummy);
                    }
                    
                }
            }

            return entry;
        }
    }

    /// <summary>
    /// Shared formatter for X labels in all JSON paths.
    /// </summary>
    string FormatXValue(object anObj) => FormatXValueForJSON(anObj);

    /// <summary>
    /// Strings pass through unchanged, and DateTime uses the current culture's short date. An int
    /// or double uses xValueFormat when set; a format that throws is logged and the value falls
    /// back to plain current-culture text. For example, 1234 with "N0" gives "1,234" in an English
    /// culture. Doubles are rounded to 2 places before formatting. Other types, such as long or
    /// float, use ToString with no format.
    /// </summary>
    string FormatXValueForJSON(object xValueObject)
    {
        switch (xValueObject)
        {
            case string s:
                return s;
            case int i:
                if (xValueFormat.HasContent())
                {
                    try
                    {
                        return i.ToString(xValueFormat);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                        return i.ToString(CultureInfo.CurrentCulture);
                    }
                }
                return i.ToString(CultureInfo.CurrentCulture);
            case double d:
                d = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod.Invoke(d, 2);
                if (xValueFormat.HasContent())
                {
                    try
                    {
                        return d.ToString(xValueFormat);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                        return d.ToString(CultureInfo.CurrentCulture);
                    }
                }
                return d.ToString(CultureInfo.CurrentCulture);
            case DateTime dt:
                return dt.ToShortDateString();
            default:
                return xValueObject.ToString();
        }
    }
}
