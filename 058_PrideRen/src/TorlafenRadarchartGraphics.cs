/*
 * Builds a radar or polar chart from one set of series data for three targets: a Visifire XAML
 * string, a FusionCharts JSON object and a DevExpress chart model. PreRender fills in theme colors
 * for series that have none, and builders that run after it read those colors. Each builder walks
 * chartData.Series and pairs item j of a series with entry j of chartData.XAxis. Values are
 * rounded to two places, and double.MinValue is treated as a missing value. Navigation state lives
 * in the inherited _createNavigationLinks and bContainsNavigatable fields: both JSON-producing
 * builders recompute the first, and the XAML builder and the nested JSONDataFactory raise the
 * second whenever an emitted point carries a reference.
 */
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.UIThemes;
using MibeNor;
using MibeNor.Model.Response.AlfaControlModels.Chart;
using System.Runtime.Versioning;

namespace PrideRen
{
    /// <summary>
    /// Represents radar chart graphics and defines the logic
    /// of how should be the radar chart rendered.
    /// </summary>
    public class AlfaRadarchartGraphics : AlfaFusionChartsBusinessGraphicBase
    {
        /// <summary>
        /// Gets or sets the theme-based background color.
        /// </summary>
        public String ThemeBasedBackgroundColor { get; set; }
        /// <summary>
        /// The graphic owns one data set. IsEmpty treats a null value here the same as a set with
        /// no series, but most other members index chartData.Series directly and expect it to be
        /// non-null.
        /// </summary>
        private AlfaRadarchartData chartData = new AlfaRadarchartData();
        /// <summary>
        /// Defaults to the double.MinValue sentinel that the rendering code compares item values
        /// against directly.
        /// </summary>
        private double missingValue = double.MinValue;

        /// <summary>
        /// Radar is the default. Only Polar changes the XAML axis output; RadarLine produces the
        /// same RenderAs value as Radar.
        /// </summary>
        private RenderTypeEnum renderType = RenderTypeEnum.Radar;

        /// <summary>
        /// Together with xMaximum, this is written into the XAML X axis only when the render type
        /// is Polar; the default range is 0 to 360.
        /// </summary>
        private double xMinimum;
        private double xMaximum = 360.0;
        private double xTickMark = 20.0;

        /// <summary>
        /// Radar chart render type definition enumeration
        /// </summary>
        public enum RenderTypeEnum : byte { Radar = 1, RadarLine, Polar }

        /// <summary>
        /// Creates new instance of <see cref="TorlafenRadarchartGraphics"/> 
        /// </summary>
        public AlfaRadarchartGraphics()
        {
            // Both members are inherited. writeValues later switches the XAML point labels,
            // FusionCharts showValues and the DevExpress argument-axis labels together.
            LegendItemType = LegendItemType.Rectangle;
            writeValues = false; // default is false.
        }

        /// <summary>
        /// Checks if the chart is empty
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                // The null test runs first, so a null data set reports empty instead of throwing.
                return chartData == null || chartData.Series.Count == 0;
            }
        }

        /// <summary>
        /// Checks if source reference of the chart is empty
        /// </summary>
        public override bool IsRefEmpty
        {
            get
            {
                // An empty chart has no references at all, so it counts as reference-empty.
                if (IsEmpty)
                {
                    return true;
                }

                // Returns false at the first non-empty reference, checking each series reference
                // before that series' items; the result is true only when no series or item in any
                // series has one.
                for (int serieIndex = 0; serieIndex < chartData.Series.Count; serieIndex++)
                {
                    AlfaRadarchartSerie radarSerie = chartData.Series[serieIndex];

                    if (!radarSerie.Reference.IsEmpty)
                    {
                        return false;
                    }

                    for (int dataItemIndex = 0; dataItemIndex < radarSerie.Items.Count; dataItemIndex++)
                    {
                        if (!radarSerie.Items[dataItemIndex].Reference.IsEmpty)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Gets or sets the chart data
        /// </summary>
        public AlfaRadarchartData ChartData
        {
            get { return chartData; }
            set { chartData = value; }
        }
        /// <summary>
        /// Gets or sets the chart render type
        /// </summary>
        public RenderTypeEnum RenderType
        {
            get { return renderType; }
            set { renderType = value; }
        }
        /// <summary>
        /// Gets or sets the missing value
        /// </summary>
        public double MissingValue
        {
            get { return missingValue; }
            set { missingValue = value; }
        }

        /// <summary>
        /// Gets or sets the minimum value of x axis
        /// </summary>
        public double XMinimum
        {
            get { return xMinimum; }
            set { xMinimum = value; }
        }

        /// <summary>
        /// Gets or sets the maximum value of x axis
        /// </summary>
        public double XMaximum
        {
            get { return xMaximum; }
            set { xMaximum = value; }
        }

        /// <summary>
        /// Gets or sets the x axis tick mark
        /// </summary>
        public double XTickMark
        {
            get { return xTickMark; }
            set { xTickMark = value; }
        }

        /// <summary>
        /// Gets the left margin.
        /// </summary>
        protected override double GetLeftMargin()
        {
            return base.GetLeftMargin();
        }

        /// <summary>
        /// Gets the selected item's ID.
        /// </summary>
        protected override string GetSelectedItemId()
        {
            // Only item references are compared with Selection, in series order and then item
            // order. The first matching item wins, and series-level references never match here.
            for (int serieIndex = 0; serieIndex < chartData.Series.Count; serieIndex++)
            {
                AlfaRadarchartSerie radarSerie = chartData.Series[serieIndex];

                for (int dataItemIndex = 0; dataItemIndex < radarSerie.Items.Count; dataItemIndex++)
                {
                    AlfaRadarchartItem currentItem = radarSerie.Items[dataItemIndex];

                    if (currentItem.Reference.Equals(Selection))
                    {
                        return currentItem.Id;
                    }
                }
            }
            // An empty string means no item matches the current selection.
            return "";
        }

        /// <summary>
        /// Prerenders the radarchart
        /// </summary>
        public override void PreRender()
        {
            // Collects every non-empty series and item reference into a local RefHashArray.
            RefHashArray refHashArray = new RefHashArray();
            for (int i = 0; i < chartData.Series.Count; i++)
            {
                AlfaRadarchartSerie radarserie = chartData.Series[i];
                if (!radarserie.Reference.IsEmpty)
                {
                    refHashArray.Adjoin(radarserie.Reference);
                }

                for (int j = 0; j < radarserie.Items.Count; j++)
                {
                    AlfaReference itemRef = radarserie.Items[j].Reference;
                    if (!itemRef.IsEmpty)
                    {
                        refHashArray.Adjoin(itemRef);
                    }
                }
            }


            // presObject may be null; in that case the null-conditional passes a null model source
            // to the theme lookup.
            List<string> themeColorList = UIGraphicalThemes.GetThemeForGraphic(presObject?.ModelSource);
            int themeColorListSize = themeColorList.Count;
            int colorIndex = 0;
            // Only series whose color is still Color.Empty receive a theme color, so colors set by
            // the caller or by an earlier PreRender call are kept.
            for (int i = 0; i < chartData.Series.Count; i++)
            {
                AlfaRadarchartSerie currentSeries = chartData.Series[i];
                if (currentSeries.Color == System.Drawing.Color.Empty)
                {
                    // The color key defaults to the series position; for example, the third series
                    // with no references anywhere is keyed "2".
                    string refKey = i.ToString();
                    AlfaReference reference = currentSeries.Reference;
                    // When the series has no reference, the loop takes the first item that has
                    // one. If every item is empty, the variable ends as an empty reference and the
                    // index key stays.
                    if (reference.IsEmpty)
                    {
                        // if serie reference is empty see if item reference exists (e.g. for graphics greater than one qin) 
                        for (int j = 0; j < currentSeries.Items.Count; j++)
                        {
                            reference = currentSeries.Items[j].Reference;
                            if (!reference.IsEmpty)
                            {
                                break;
                            }
                        }
                    }
                    if (!reference.IsEmpty)
                    {
                        refKey = reference.ToRefString();
                    }

                    if (colorIndex == themeColorListSize)
                    {
                        colorIndex = 0;
                    }

                    // SetColor receives the key, the theme list and the current index and returns
                    // an HTML color string. That string is converted to a Color, stored on the
                    // series and then propagated.
                    currentSeries.Color = System.Drawing.ColorTranslator.FromHtml(UIGraphicalThemes.SetColor(refKey, themeColorList, colorIndex));
                    currentSeries.PropagateColor();
                }
            }
        }

        /// <summary>
        /// Starts from the caller's flags and lowers isNumericAxis at the first X value that is not
        /// a char, byte, Int16, Int32, Int64, float or double, so decimal and unsigned integers
        /// count as non-numeric. If that value is a DateTime, isDateTimeAxis is raised as well. The
        /// loop stops at that value, so later entries cannot change the result, and an empty axis
        /// leaves both flags as passed in.
        /// </summary>
        private void GetAxisType(ref bool isNumericAxis, ref bool isDateTimeAxis)
        {
            for (int i = 0; i < chartData.XAxis.Count; i++)
            {
                Object obj = chartData.XAxis[i];
                if (!(obj is Char || obj is Byte || obj is Int16 || obj is Int32 || obj is Int64 || obj is float || obj is double))
                {
                    if (obj is DateTime)
                    {
                        isDateTimeAxis = true;
                        isNumericAxis = false;
                        break;
                    }
                    else
                    {
                        isNumericAxis = false; break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the legend items.
        /// </summary>
        public override AlfaPOLegendItemArray GetLegendItems()
        {
            AlfaPOLegendItemArray legendItems = new AlfaPOLegendItemArray();

            // Check whether we have one serie (or many)
            bool haveOneSerie = chartData.Series.Count >
                1;

            // haveOneSerie is true only for two or more series. With zero or one series, each item
            // of the series gets its own legend entry from the item text and color; with several
            // series, each series gets one entry from its name and color.
            for (int seriesIndex = 0; seriesIndex < chartData.Series.Count; seriesIndex++)
            {
                AlfaRadarchartSerie currentSeries = chartData.Series[seriesIndex];

                // In the single-series case this series-level entry is replaced by the per-item
                // entries and is not added.
                AlfaPOLegendItem legendItem = new AlfaPOLegendItem(currentSeries.Name, currentSeries.Color);

                // Create one legend item per category if we have one serie
                if (!haveOneSerie)
                {
                    for (int itemIndex = 0; itemIndex < currentSeries.Items.Count; itemIndex++)
                    {
                        // Create legend item for category
                        legendItem = new AlfaPOLegendItem(currentSeries.Items[itemIndex].Text, currentSeries.Items[itemIndex].Color);
                        // Add it
                        legendItems.Add(legendItem);
                    }
                }
                else
                {
                    legendItems.Add(legendItem);
                }
            }
            return legendItems;
        }

        /// <summary>
        /// Creates a XAML representation of the chart.
        /// </summary>
        public override string CreateXaml(int aWidth
            , int aHeight
        )
        {
            bool y1axisIsNumeric = true;
            bool y1axisIsDateTime = false;

            GetAxisType(ref y1axisIsNumeric, ref y1axisIsDateTime);

            StringBuilder builder = new StringBuilder();
            // All markup is appended as plain strings. For that reason the header, series names
            // and string X labels pass through ReplaceAngleBrackets and HtmlEncode before
            // insertion.
            builder.Append("<vc:Chart xmlns:vc=\"clr-namespace:Visifire.Charts;assembly=" + wpfAssembly + "\" Theme=\"Theme1\" Watermark=\"False\"");
            // A zero width means an embedded picture, which gets no size attributes and a
            // transparent border. Any non-zero width writes both width and height, even if the
            // height is zero.
            if (aWidth != 0)
            {
                builder.Append(" Width=\"" + aWidth.ToString() + "\" Height=\"" + aHeight.ToString() + "\"");
                builder.Append(" BorderBrush=\"Gray\" Padding=\"6\" ShadowEnabled=\"True\"");
            }
            else
            {
                // Embedded picture
                builder.Append(" BorderBrush=\"Transparent\"");
            }

            if (bView3D)
            {
                builder.Append(" View3D=\"True\"");
            }
            if (bgColor != "")
            {
                builder.Append(" Background=\"" + bgColor + "\"");
            }
            if (cornerRadius != "")
            {
                // Display corner
                builder.Append(" CornerRadius=\"" + cornerRadius + "\"");
            }
            builder.Append(">");
            builder.Append("<vc:Chart.Titles>");
            // HtmlEncode also escapes ampersands and quotes, so the header text cannot end the
            // Text attribute early.
            builder.Append("<vc:Title Text=\"" + WebUtility.HtmlEncode(ReplaceAngleBrackets(Header)) + "\"/>");
            builder.Append("</vc:Chart.Titles>");

            // Only the polar layout writes an explicit X axis range. XmlConvert makes the numbers
            // culture-independent, for example "0" and "360".
            if (renderType == RenderTypeEnum.Polar)
            {
                builder.Append("<vc:Chart.AxesX>");
                builder.Append("<vc:Axis AxisMinimum=\"" + XmlConvert.ToString(xMinimum) + "\" AxisMaximum=\"" + XmlConvert.ToString(xMaximum) + "\" />");
                builder.Append("</vc:Chart.AxesX>");
            }

            builder.Append("<vc:Chart.Series>");
            for (int i = 0; i < chartData.Series.Count; i++)
            {
                AlfaRadarchartSerie radarSerie = chartData.Series[i];
                // Approximate is called on the series before its name, color and items are read;
                // the FusionCharts path calls it too, once per series.
                radarSerie.Approximate();
                String name = WebUtility.HtmlEncode(ReplaceAngleBrackets(radarSerie.Name));
                // An empty series color leaves this string empty, so no Color attribute is written
                // and MarkerBorderColor is written with an empty value.
                String color = "";
                if (radarSerie.Color != System.Drawing.Color.Empty)
                {
                    color = AlfaColorTranslator.ToSilverlight(radarSerie.Color);
                }

                builder.Append("<vc:DataSeries LegendText=\"" + name + "\" ");
                // RadarLine emits the same RenderAs="Radar" markup as Radar; only Polar differs.
                switch (renderType)
                {
                    case RenderTypeEnum.Radar:
                        builder.Append("RenderAs=\"Radar\" ");
                        if (color != "")
                        {
                            builder.Append(" Color=\"" + color + "\" ");
                        }
                        break;
                    case RenderTypeEnum.RadarLine:
                        builder.Append("RenderAs=\"Radar\" ");
                        if (color != "")
                        {
                            builder.Append(" Color=\"" + color + "\" ");
                        }
                        break;
                    case RenderTypeEnum.Polar:
                        builder.Append("RenderAs=\"Polar\" ");
                        if (color != "")
                        {
                            builder.Append(" Color=\"" + color + "\" ");
                        }
                        break;
                }

                // The constructor sets writeValues to false, so point labels stay off unless a
                // caller changes it.
                if (writeValues)
                {
                    builder.Append(" LabelEnabled=\"True\" ");
                }
                else
                {
                    // Default
                    builder.Append(" LabelEnabled=\"False\" ");
                }
                // Opacity and marker settings are fixed for every series.
                builder.Append(" Opacity=\"0.6\" ");
                builder.Append("MarkerBorderThickness=\"2\" MarkerScale=\"1.2\" MarkerBorderColor=\"" + color + "\" MarkerEnabled=\"true\" ");

                // A series reference marks the graphic as containing navigatable content and
                // attaches the reference to the whole series.
                if (!radarSerie.Reference.IsEmpty)
                {
                    bContainsNavigatable = true;
                    builder.Append(" UserData=\"" + radarSerie.Reference?.ToString() + "\"");
                }
                builder.Append(">");
                builder.Append("<vc:DataSeries.DataPoints>");
                // Points are driven by the X axis count. Items beyond the axis length are not
                // emitted, and axis entries beyond the item count produce no point for this
                // series.
                for (int j = 0; j < chartData.XAxis.Count; j++)
                {
                    if (j < radarSerie.Items.Count)
                    {
                        AlfaRadarchartItem radarItem = (AlfaRadarchartItem)radarSerie.Items[j];
                        String YValue = "";
                        // The double.MinValue sentinel becomes an empty YValue. Other values are
                        // rounded to two places and written with XmlConvert, so 3.14159 becomes
                        // "3.14" regardless of culture.
                        if (radarItem.Value == double.MinValue)
                        {
                            YValue = "";
                        }
                        else
                        {
                            YValue = XmlConvert.ToString(System.Math.Round(radarItem.Value, 2));
                        }

                        object xValue = chartData.XAxis[j];

                        builder.Append("<vc:DataPoint ");
                        // String X values become category labels through AxisXLabel, while Int32,
                        // Double, DateTime and other types are written as XValue. DateTime uses
                        // the current culture's short date pattern, so its text depends on the
                        // process culture.
                        if (xValue is System.String)
                        {
                            string sxValue = ReplaceAngleBrackets((string)xValue);
                            builder.Append(" AxisXLabel=\"" + WebUtility.HtmlEncode(sxValue) + "\" YValue=\"" + YValue + "\"");
                        }
                        else if (xValue is Int32)
                        {
                            String sxValue = XmlConvert.ToString((Int32)xValue);
                            builder.Append(" XValue=\"" + sxValue + "\" YValue=\"" + YValue + "\"");
                        }
                        else if (xValue is Double)
                        {
                            String sxValue = XmlConvert.ToString(System.Math.Round((Double)xValue, 2));
                            builder.Append(" XValue=\"" + sxValue + "\" YValue=\"" + YValue + "\"");
                        }
                        else if (xValue is System.DateTime)
                        {
                            String sxValue = ((DateTime)xValue).ToShortDateString();
                            builder.Append(" XValue=\"" + sxValue + "\" YValue=\"" + YValue + "\"");
                        }
                        else
                        {
                            String sxValue = xValue.ToString();
                            builder.Append(" XValue=\"" + sxValue + "\" YValue=\"" + YValue + "\"");
                        }

                        // An item without its own reference inherits the series reference; points
                        // with neither get no UserData.
                        AlfaReference itemRef = radarItem.Reference;
                        if (itemRef.IsEmpty)
                        {
                            itemRef = radarSerie.Reference;
                        }
                        if (!itemRef.IsEmpty)
                        {
                            bContainsNavigatable = true;
                            builder.Append(" UserData=\"" + itemRef + "\"");
                        }

                        builder.Append("/>");
                    }
                }

                builder.Append("</vc:DataSeries.DataPoints>");
                builder.Append("</vc:DataSeries>");
            }
            builder.Append("</vc:Chart.Series>");
            builder.Append("</vc:Chart>");
            return builder.ToString();
        }

        /// <summary>
        /// Checks whether JS code should be rendered
        /// </summary>
        protected override bool JsCodeMustBeRendered()
        {
            // The script is needed only when there is at least one series.
            return chartData.Series.Count > 0;
        }

        /// <summary>
        /// Gets the framework's proper name for the specified chart.
        /// </summary>
        protected override string GetFusionChartName() => "Radar";

        /// <summary>
        /// Returning true makes the DevExpress model path available for this graphic.
        /// </summary>
        protected override bool IsDevExpressChartImplemented => true;

        public override PlainChartModel CreateDevExpressChartModel(int aWidth, int aHeight, bool bShowTitleAndLegend)
        {
            AlfaGuiScheme guiScheme = this.presObject?.ModelSource.GuiScheme;

            string fontFamily = "var(--torlafen-font-family)";
            String fontColor = "var(--torlafen-text-color-primary)";

            // The comparison is against this exact string, including the trailing semicolon. Any
            // other value, null included, switches the font color to the hex form of the scheme's
            // application font color, so guiScheme must then be non-null.
            if (ThemeBasedBackgroundColor != "var(--alfa-background-color-primary);")
            {
                fontColor = AlfaColorTranslator.ToHtmlHex(guiScheme.AppFontColor);
            }

            // fontFamily is a fixed non-empty CSS variable, so Family is always set. The title
            // reuses this font with weight 900, and the legend reuses its family and color.
            ChartFontModel chartFont = new ChartFontModel
            {
                Size = 12,
                Family = !string.IsNullOrEmpty(fontFamily) ? fontFamily : null,
                Color = fontColor
            };

            ChartFontModel titleFont = new ChartFontModel()
            {
                Family = chartFont.Family,
                Size = chartFont.Size,
                Weight = 900,
                Color = chartFont.Color
            } ;

            // Links are created only when navigation is enabled and the presentation object has a
            // button named "Navigate".
            _createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;

            // All series share one flat data source; their values are told apart by field name
            // rather than by separate arrays.
            JArray jsonDataSource = new JArray();
            List<PlainChartSeriesModel> series = new List<PlainChartSeriesModel>();
            for (int i = 0; i < this.chartData.Series.Count; i++)
            {
                AlfaRadarchartSerie radarSerieData = this.chartData.Series[i];

                // ValueField and Name come from the same sanitized series name, which is also the
                // key used for values in the rows below, so each series reads its own field from
                // the shared data source.
                PlainChartSeriesModel seriesModel = new PlainChartSeriesModel
                {
                    ValueField = SanitizeStringForJson(radarSerieData.Name.ToString()),
                    Name = SanitizeStringForJson(radarSerieData.Name.ToString()),
                    Color = AlfaColorTranslator.ToHtmlHex(radarSerieData.Color),
                    Point = new PointAttributesModel
                    {
                        Visible = true
                    },
                    Label = new PlainChartSeriesLabelsModel
                    {
                        Visible = true
                    },
                };

                series.Add(seriesModel);

                // Each item becomes its own row with an "arg" entry, so two series of three items
                // yield six rows, and rows from series "A" carry only an "A" value. The loop
                // assumes XAxis has an entry for every item index.
                for (int j = 0; j < radarSerieData.Items.Count; j++)
                {
                    JObject jsonItem = new JObject();
                    // Zero and the double.MinValue sentinel both leave the value field out, so the
                    // row keeps its argument but has no point value for this series.
                    if (radarSerieData.Items[j].Value != 0 && radarSerieData.Items[j].Value != double.MinValue)
                    {
                        jsonItem.Add(SanitizeStringForJson(radarSerieData.Name), Math.Round(radarSerieData.Items[j].Value, 2));
                    }

                    jsonItem.Add("arg", SanitizeStringForJson(this.chartData.XAxis[j].ToString()));

                    if (_createNavigationLinks)
                    {
                        // CreateLinkItem runs for each item before that item's LinkRef is read
                        // below.
                        CreateLinkItem(radarSerieData.Items[j]);
                    }

                    // Items without a link reference store an explicit null under linkRef.
                    jsonItem.Add("linkRef", (AlfaReference.IsNullOrEmpty(radarSerieData.Items[j].LinkRef) ? null : radarSerieData.Items[j].LinkRef.ToString()));
                    jsonDataSource.Add(jsonItem);
                }

            }

            // Tooltip text is fixed to black with the chart's font family and is switched by
            // ShowTooltip.
            ChartTooltipModel tooltip = new ChartTooltipModel()
            {
                Font = new ChartFontModel()
                {
                    Color = "black",
                    Family = chartFont.Family
                },
                Enabled = ShowTooltip
            };


            // The inherited fusionMargin is used on all four sides.
            ChartMarginModel margins = null;
            margins = new ChartMarginModel()
            {
                Top = fusionMargin,
                Bottom = fusionMargin,
                Left = fusionMargin,
                Right = fusionMargin
            };

            // The title is built only when requested; otherwise the model carries a null title.
            // Legend visibility follows ShowLegend independently of this flag.
            TitleModel title = null;
            if (bShowTitleAndLegend)
            {
                title = new TitleModel()
                {
                    Text = SanitizeStringForJson(header),
                    Font = titleFont
                };
            }

            ChartFontModel legendFont = new ChartFontModel
            {
                Family = chartFont.Family,
                Color = chartFont.Color
            };
            // The legend sits inside the chart, centered at the bottom, with item text to the
            // right of each marker.
            PlainChartLegendModel legend = new PlainChartLegendModel()
            {
                HorizontalAlignment = "center",
                VerticalAlignment = "bottom",
                Position = "inside",
                ItemTextPosition = "right",
                Visible = ShowLegend,
                Font = legendFont
            };

            // initially set the animation to false
            bool blnAnimation = false;
            // call the base renderer to check for animation properties
            SetRenderSpecificProperties(bEnabled =>
            {
                // The callback can only raise the flag, so animation stays off unless the base
                // reports it enabled.
                if (bEnabled)
                {
                    // If property is true, then set the animation to be true
                    blnAnimation = bEnabled;
                }
            });


            ChartAnimationModel animation = new ChartAnimationModel()
            {
                Enabled = blnAnimation
            };

            // Every series is drawn as a filled area; the model below adds a polar radar type with
            // a spider-web grid.
            PlainChartCommonSeriesSettingsModel commonSeriesSettings = new PlainChartCommonSeriesSettingsModel()
            {
                Type = "area"
            };

            // The argument axis is inverted, and its labels follow writeValues, so argument labels
            // show only when value writing is on.
            ArgumentAxisModel argumentAxis = new ArgumentAxisModel()
            {
                MinorGrid = new MinorGrid() { Visible = false },
                Inverted = true,
                Label = new AxisLabelsModel()
                {
                    OverlappingBehavior = "rotate",
                    Font = chartFont,
                    IndentFromAxis = 15,
                    Visible = writeValues
                }
            };

            // Both minor and major value-axis grid lines are turned off.
            ValueAxisModel valueAxis = new ValueAxisModel()
            {
                MinorGrid = new MinorGrid() { Visible = false },
                Grid = new GridSettingsModel()
                {
                    Visible = false
                }
            };

            // The export file name falls back to the view caption when the header is empty; export
            // itself is disabled in the model.
            var exportName = String.IsNullOrEmpty(header) ? presObject?.View?.Caption : header;

            // NumberPrefix, NumberSuffix and decimals are passed into the model unchanged.
            PlainChartModel plainChartModel = new PlainChartModel()
            {
                ArgumentAxis = argumentAxis,
                ValueAxis = valueAxis,
                UseSpiderWeb = true,
                Tooltip = tooltip,
                Margin = margins,
                Animation = animation,
                DataSource = jsonDataSource,
                Legend = legend,
                Series = series.ToArray(),
                CommonSeriesSettings = commonSeriesSettings,
                RadarType = "polar",
                ResolveLabelOverlapping = "hide",
                Title = title,
                NumberPrefixValue = this.NumberPrefix,
                NumberSuffixValue = this.NumberSuffix,
                DecimalValue = this.decimals,
                TypeOfChart = "radar",
                Export = new Exp
                {
                    Enabled = false,
                    FileName = exportName,
                    BackgroundColor = this.ThemeBasedBackgroundColor
                }
            };

            return plainChartModel;
        }

        /// <summary>
        /// Create a fusion chart compatible JSON object from a radar chart
        /// </summary>
        /// <param name="aWidth">Chart width</param>
        /// <param name="aHeight">Chart height</param>
        protected override JObject CreateFusionChartJSON(int aWidth, int aHeight, bool bCockpit)
        {
            bool y1axisIsNumeric = true;
            bool y1axisIsDateTime = false;

            GetAxisType(ref y1axisIsNumeric, ref y1axisIsDateTime);

            // The flag is reset before building, so only points emitted in this call can raise it
            // again through JSONDataFactory.
            bContainsNavigatable = false;
            _createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;
            JObject chart;
            // A zero width again means an embedded picture, which gets only border settings and
            // none of the value, decimals, axis-range or number-format keys. A blank background
            // falls back to "FFFFFF", written without a leading '#'.
            if (aWidth != 0)
            {
                // Regular fusion chart
                string background = String.IsNullOrWhiteSpace(bgColor) ? "FFFFFF" : ColorStringToFusionCharts(bgColor);
                string margin = this.fusionMargin.ToString(CultureInfo.InvariantCulture);
                chart = new JObject
                {
                    {"width", aWidth.ToString(CultureInfo.InvariantCulture)},
                    {"height", aHeight.ToString(CultureInfo.InvariantCulture)},
                    {"bgcolor", background},
                    {"bgAlpha", "100"},
                    {"canvasBgColor", background},
                    {"canvasBgAlpha", "100"},
                    {"chartLeftMargin", margin},
                    {"chartRightMargin", margin},
                    {"chartTopMargin", margin},
                    {"chartBottomMargin", margin},
                    
                    {"useRoundEdges", "1"},
                    {"showBorder", "0"},
                    {"borderColor", "#888888"}, 
                    {"borderThickness", "1"}, 
                    {"borderAlpha", "100"}, 
                    
                    // No borders, just an extension of the bg color
                    {"canvasBorderColor", "#C8C8C8"},
                    {"canvasBorderThickness", "0"},
                    {"canvasBorderAlpha", "100"},
                    
                    {"radarBorderColor","AAAAAA"},
                    {"radarBorderThickness","1"},
                    {"divLineThickness", "0"},
                    {"divLineColor","#888888"}, 
                    {"divLineAlpha","100"}, 
                    {"showDivLineValues","1"},
                    {"showAlternateHGridColor","1"},
                    {"alternateHGridColor","#F0F0F0"},
                    {"alternateHGridAlpha","100"},
                    {"showToolTip", BoolToIntStr(bShowTooltip)},
                };
                // Keys set by the base renderer replace the defaults above, and the keys set below
                // replace its values in turn.
                SetRenderSpecificProperties(chart);

                if (writeValues)
                {
                    chart["showValues"] = "1";
                    // The value font color is written only when it differs from the default.
                    if (this.style.ValueTagsTextAttributes.Color != DefaultValueFontColor)
                    {
                        chart["valueFontColor"] = ColorToFusionCharts(this.style.ValueTagsTextAttributes.Color);
                    }
                }
                else
                {
                    chart["showValues"] = "0";
                }

                // A negative Decimals writes no decimals key; a value of 2 is written as "2".
                if (Decimals >= 0)
                {
                    chart["decimals"] = Decimals.ToString("0");
                }

                // double.MinValue marks an unset bound. Set bounds are written with the invariant
                // culture, so 1.5 becomes "1.5".
                if (yAxisMinValue != double.MinValue)
                {
                    chart["yAxisMinValue"] = Convert.ToString(yAxisMinValue, CultureInfo.InvariantCulture);
                }

                if (yAxisMaxValue != double.MinValue)
                {
                    chart["yAxisMaxValue"] = Convert.ToString(yAxisMaxValue, CultureInfo.InvariantCulture);
                }

                if (NumberPrefix.HasContent())
                {
                    chart["numberPrefix"] = SanitizeStringForJson(NumberPrefix);
                }

                if (NumberSuffix.HasContent())
                {
                    chart["numberSuffix"] = SanitizeStringForJson(NumberSuffix);
                }
            }
            else
            {
                // Embedded picture
                chart = new JObject
                {
                    {"showBorder", "0"},
                    {"canvasBorderThickness", "0"},
                    {"canvasBorderAlpha", "0"},
                };
            }

            // Cockpit mode hides the legend and writes no caption. Otherwise the legend follows
            // ShowLegend and the raw header becomes the caption.
            if (bCockpit)
            {
                chart["showLegend"] = "0";
            }
            else
            {
                chart["showLegend"] = BoolToIntStr(ShowLegend);
                chart["caption"] = header;
            }

            List<string> labels = new List<string>();
            // Extract all labels.
            JArray categories = new JArray();
            // Categories and the labels list come from the same formatting, so label j matches
            // category j and item j of every series. The labels list goes to JSONDataFactory for
            // link text.
            foreach (string label in chartData.XAxis.Cast<object>().Select(FormatXValue))
            {
                labels.Add(label);
                categories.Add(new JObject
                {
                    {"label", SanitizeStringForJson(label)}
                });
            }

            // The dataset holds one series object per series, in order, each built by a new
            // factory instance.
            return new JObject
            {
                {"chart", chart},
                {
                    "dataset", new JArray(chartData.Series.Cast<AlfaRadarchartSerie>()
                        .Select(s => JSONDataFactory.CreateFusionSeries(s, this, labels)))
                },
                {"categories", new JArray(new JObject
                    {
                        {"category", categories}
                    })
                }
            }; 
        }

        private string FormatXValue(object anObj)
        {
           // Delegates to FormatXValueForJSON, which supplies the category labels for the
           // FusionCharts output.
           return FormatXValueForJSON(anObj);
        }

        private string FormatXValueForJSON(object anObj)
        {
            // Unlike the XAML builder, numbers here use the current culture: 1234.567 becomes
            // "1234.57" under an English culture and "1234,57" under a German one. A null entry
            // reaches anObj.ToString() and throws NullReferenceException.
            if (anObj is string)
            {
                return (string)anObj;
            }
            if (anObj is Int32)
            {
                return ((Int32)anObj).ToString(CultureInfo.CurrentCulture);
            }
            else if (anObj is Double)
            {
                double roundedValue = Math.Round((Double)anObj, 2);
                return roundedValue.ToString(CultureInfo.CurrentCulture);
            }
            else if (anObj is System.DateTime)
            {
                return ((DateTime)anObj).ToShortDateString();
            }
            else
            {
                return anObj.ToString();
            }
        }

        /// <summary>
        /// Collect pieces of JSON creation code here to reduce complexity of
        /// the graphic class.
        /// </summary>
        private class JSONDataFactory
        {
            /// <summary>
            /// These fields hold the per-series context, so CreateDataItem can serve as a Select
            /// method group that also receives the item index.
            /// </summary>
            private AlfaRadarchartSerie _series;
            private AlfaRadarchartGraphics _graphic;
            private IList<string> _labels;

            /// <summary>
            /// The private constructor means instances are created only through CreateFusionSeries.
            /// </summary>
            private JSONDataFactory()
            {
            }

            /// <summary>
            /// Creates a FusionCharts compatible JSON for a radar chart series.
            /// </summary>
            internal static JObject CreateFusionSeries(AlfaRadarchartSerie aSeries, AlfaRadarchartGraphics aGraphic, IList<string> aLabels)
            {
                // The object initializer can assign the private fields because it runs inside the
                // class; each series gets its own instance.
                return new JSONDataFactory()
                {
                    _series = aSeries,
                    _graphic = aGraphic,
                    _labels = aLabels
                }.CreateFusionSeriesInternal();
            }

            private JObject CreateFusionSeriesInternal()
            {
                _series.Approximate();
                // The "data" array uses the indexed Select overload, which supplies each item's
                // position as anItemIndex.
                return new JObject
                {
                    {"seriesName", SanitizeStringForJson(_series.Name)},
                    {"color", ColorToFusionCharts(_series.Color)},
                    {
                        "data", new JArray(_series.Items.Cast<AlfaRadarchartItem>().Select(CreateDataItem))
                    }
                };
            }

            private JObject CreateDataItem(AlfaRadarchartItem anItem, int anItemIndex)
            {
                var item = new JObject();
                // Zero and the sentinel produce an empty object, so the position still exists in
                // the data array but has no value, color or link.
                if (anItem.Value != 0 && anItem.Value != double.MinValue)
                {
                    var rounded = System.Math.Round(anItem.Value, 2);

                    // "G" formats with the invariant culture after rounding to two places. For
                    // example, 2.006 becomes "2.01".
                    item["value"] = rounded.ToString("G", CultureInfo.InvariantCulture);

                    // A per-item color is written only when one is set on the item.
                    if (anItem.Color != System.Drawing.Color.Empty)
                    {
                        item["color"] = ColorToFusionCharts(anItem.Color);
                    }

                    if (_graphic._createNavigationLinks)
                    {
                        // Reference and view fall back to the series separately, so an item may
                        // pair its own view with the series reference.
                        AlfaReference refToUse = anItem.Reference;
                        string viewToUse = anItem.View;
                        if (refToUse.IsEmpty)
                        {
                            refToUse = _series.Reference;
                        }
                        if (viewToUse.IsEmptyOrNull())
                        {
                            viewToUse = _series.View;
                        }
                        // A link is emitted when either a reference or a view remains, and
                        // emitting one marks the graphic as navigatable.
                        if (!refToUse.IsEmpty || !viewToUse.IsEmptyOrNull())
                        {
                            _graphic.bContainsNavigatable = true;
                            // The link text is the series name when there are several series or
                            // the index has no label; otherwise it is the category label. With one
                            // series and labels ["North", "South"], item 1 uses "South".
                            string itemText = (_graphic.chartData.Series.Count > 1 || anItemIndex >= _labels.Count) ? _series.Name : _labels[anItemIndex];

                            // An AlfaBarchartItem carries the rounded value, reference, text and
                            // view to the shared link helper, which adds the link properties to
                            // this data object.
                            _graphic.AddFusionChartLinkJsonProperty(item, new AlfaBarchartItem(rounded, refToUse)
                            {
                                Text = SanitizeStringForJson(itemText),
                                View = viewToUse
                            });
                        }
                    }
                }

                return item;
            }
        }
    }
}
