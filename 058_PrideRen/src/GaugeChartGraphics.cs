/*
 * Turns a gauge definition and its data points into chart descriptions for two renderers: a
 * FusionCharts JSON document and a DevExpress-style PlainChartModel. ChartDef supplies the gauge
 * type, scale limits, color ranges, trend points, tick settings and captions. Points supplies the
 * values, colors and labels that become needles, pointers, subvalues or fill levels.
 * GetFusionChartName picks the FusionCharts gauge for the type, and CreateFusionChartJSON builds
 * the chart attributes, hands each item to the private Convert helpers, and measures the caption
 * to reserve top margin. CreateDevExpressChartModel derives ranges, scale, geometry and indicators
 * from the same def and points. In both paths double.MinValue marks an unset number and
 * Color.Empty an unset color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Drawing;
using Newtonsoft.Json.Linq;
using System.Drawing.Imaging;
using QuanoLix.Utilities;
using MibeNor.Model.Response.AlfaControlModels.Chart;

namespace PrideRen
{
    public class GaugeChartGraphics : AlfaFusionChartsBusinessGraphicBase
    {
        #region Constructor
        public GaugeChartGraphics() : base()
        {
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Holds the gauge values; Points exposes this list without a setter, so callers fill this
        /// instance instead of replacing it. The first entry drives the needle value, the indicator
        /// colors and the thermometer or cylinder fill.
        /// </summary>
        private ChartPointArray points = new ChartPointArray();
        /// <summary>
        /// The rendering methods read def and its collections without null checks, so assigning
        /// null through ChartDef makes them throw.
        /// </summary>
        private GaugeChartDef def = new GaugeChartDef();

        #endregion

        #region Properties

        public ChartPointArray Points
        {
            get
            {
                return points;
            }
        }

        public GaugeChartDef ChartDef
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

        public override bool IsEmpty
        {
            get
            {
                // A null list and a list with no entries both count as empty.
                return ((points == null) || (points.Count == 0));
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

        protected override bool IsDevExpressChartImplemented
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Methods

        public override void PreRender()
        {
        }

        protected override void SetCustomBusinessContent()
        {
        }

        /// <summary>
        /// Returns true if jscode must be rendered
        /// </summary>
        /// <returns></returns>
        protected override bool JsCodeMustBeRendered()
        {
            // Script output is skipped whenever there are no points to draw.
            return points.Count > 0;
        }

        /// <summary>
        /// Returns the name of fusion charts swf
        /// </summary>
        /// <returns></returns>
        protected override string GetFusionChartName()
        {
            // AngularGauge serves both circular types and is also the result for any type the
            // switch does not list.
            string strFcName = "AngularGauge";
            switch (def.Type)
            {
                case GaugeChartType.HalfCircle:
                case GaugeChartType.FullCircle:
                    strFcName = "AngularGauge";
                    break;
                case GaugeChartType.Linear:
                    strFcName = "HLinearGauge";
                    break;
                case GaugeChartType.LED:
                    strFcName = "HLED";
                    break;
                case GaugeChartType.Cylinder:
                    strFcName = "Cylinder";
                    break;
                case GaugeChartType.Thermometer:
                    strFcName = "Thermometer";
                    break;
            }
            return strFcName;
        }

        /// <summary>
        /// Builds the model in steps: fonts from the GUI scheme, scale bounds from def, one range
        /// per color range item, type-specific scale and geometry, then one subvalue and caption
        /// per point, and finally the type-specific needle value. aWidth and aHeight are not read
        /// here.
        /// </summary>
        public override MibeNor.Model.Response.AlfaControlModels.Chart.PlainChartModel CreateDevExpressChartModel(int aWidth, int aHeight, bool  bShowTitleAndLegend)
        {
            // When presObject is null both values stay null, so the font model carries no family
            // and no color.
            var scheme = presObject?.ModelSource.GuiScheme;
            var fontFamily = presObject?.ModelSource.GuiScheme.AppFontFamily;
            var fontModel = new MibeNor.Model.Response.AlfaControlModels.Chart.ChartFontModel
            {
                Size = 12,
                Family = string.IsNullOrEmpty(fontFamily) ? null : fontFamily,
                Color = scheme != null ? AlfaCore.AlfaColorTranslator.ToHtmlHex(scheme.AppFontColor) : null,
            };

            // Set this so that device specific values use the serialized 'CreateNavigationLinks' values instead of triggering a view modification, which would cache a destination model of the current view instead.
            _createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;

            var geometryModel = new GeometryModel();
            
            // double.MinValue in MinValue or MaxValue means unset, and the bound then stays 0.0;
            // for example, an unset MaxValue gives a Linear scale ending at 0.
            double min = 0.0;
            double max = 0.0;
            if (def.MinValue != double.MinValue)
            {
                min = def.MinValue;
            }
            if (def.MaxValue != double.MinValue)
            {
                max = def.MaxValue;
            }

            var scaleModel = new ScaleModel();

            var lowerLimitDisplay = SanitizeStringForJson(def.MinValueCaption);
            var upperLimitDisplay = SanitizeStringForJson(def.MaxValueCaption);

            // colorhex keeps the last converted color, without a '#' prefix, and becomes the range
            // container background; it stays an empty string when there are no color range items.
            string colorhex = "";
            List<Ranges> ranges = new List<Ranges>();

            // Each color range item becomes one range. From the second item on, a gap to the
            // previous range is closed by starting at the previous end. Example: items 0–50 and
            // 60–100 give ranges 0–50 and 50–100. With items 0–50 and 40–100 the overlap is kept,
            // giving 0–50 and 40–100.
            for (int i = 0; i < def.ColorRange.Colors.Count; i++)
            {
                var range = new Ranges();
                if (i > 0) 
                {
                    if (def.ColorRange.Colors[i].MinValue > ranges[i - 1].EndValue)
                    {
                        range.StartValue = ranges[i - 1].EndValue;
                    }
                    else
                    {
                        range.StartValue = def.ColorRange.Colors[i].MinValue;
                    }
                    range.EndValue = def.ColorRange.Colors[i].MaxValue;
                }
                else
                {
                    range.StartValue = def.ColorRange.Colors[i].MinValue;
                    range.EndValue = def.ColorRange.Colors[i].MaxValue;
                }
                // The range color gets a '#' prefix. The container background below uses the same
                // conversion without the prefix.
                colorhex = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(def.ColorRange.Colors[i].Color);
                range.Color = "#" + colorhex;


                ranges.Add(range);
            }

            var rangeContainer = new RangeContainerModel
            {
                Offset = 45,
                Width = 40,
                BackgroundColor = colorhex
            };

            rangeContainer.Ranges = ranges.ToArray();
            // Only Linear, HalfCircle and FullCircle adjust the scale and geometry. LED, Cylinder
            // and Thermometer keep the default ScaleModel and GeometryModel.
            switch (def.Type)
            {
                case GaugeChartType.Linear:
                    scaleModel.MinorTick = new MinorTickModel()
                    {
                        Visible = true
                    };
                    // Major and minor tick counts from def are passed through as tick intervals.
                    scaleModel.TickInterval = def.MajorTMNumber;

                    geometryModel.Orientation = "horizontal";
                    scaleModel.Label = new LabelModel
                    {
                        IndentFromTick = 1
                    };

                    // The Linear scale spans the def bounds from above, so unset bounds collapse
                    // to 0.
                    scaleModel.StartValue = min;
                    scaleModel.EndValue = max;

                    scaleModel.MinorTickInterval = def.MinorTMNumber;
                    break;
                case GaugeChartType.HalfCircle:

                    scaleModel.Label = new LabelModel
                    {
                        Visible = true,
                    };
                    // HalfCircle takes its angles from def in this model. The FusionCharts path
                    // instead forces 180 to 0.
                    geometryModel.StartAngle = def.StartAngle;
                    scaleModel.MinorTick = new MinorTickModel()
                    {
                        Visible = def.ShowTickMarks,
                        Color = "#000000"
                    };
                    geometryModel.EndAngle = def.EndAngle;

                    // Circular scales span only the first color range, so these types need at
                    // least one color range item, or the index throws.
                    scaleModel.StartValue = rangeContainer.Ranges[0].StartValue;
                    scaleModel.EndValue = rangeContainer.Ranges[0].EndValue;

                    scaleModel.TickInterval = def.MajorTMNumber;
                    scaleModel.MinorTickInterval = def.MinorTMNumber;
                    break;
                case GaugeChartType.FullCircle:
                    // FullCircle ignores the def angles and always sweeps from 180 to -180 with
                    // labels and minor ticks hidden.
                    geometryModel.StartAngle = 180;
                    scaleModel.Label = new LabelModel
                    {
                        Visible = false,
                    };
                    scaleModel.TickInterval = def.MajorTMNumber;
                    scaleModel.MinorTickInterval = def.MinorTMNumber;
                    scaleModel.MinorTick = new MinorTickModel()
                    {
                        Visible = false
                    };
                    geometryModel.EndAngle = -180;

                    scaleModel.StartValue = rangeContainer.Ranges[0].StartValue;
                    scaleModel.EndValue = rangeContainer.Ranges[0].EndValue;
                    break;
            }

            // Trendlines
            var devExTrendValues = new string[def.TrendPoints.Count];

            // Indicators
            double[] devExSubValues = new double[Points.Count];

            List<SubValueData> devExSubValueDatas = new List<SubValueData>();

            // Each point yields one caption and one subvalue at the same index. A non-empty Text
            // is translated, and an empty or null Text gives an empty caption.
            for (int i = 0; i < Points.Count; i++)
            {
                SubValueData subValueData = new SubValueData();
                string strLabel = "";
                if (!String.IsNullOrEmpty(Points[i].Text))
                {
                    strLabel = AlfaCore.Tr.TranslateMM(Points[i].Text);
                }
                subValueData.Caption = strLabel;
                devExSubValueDatas.Add(subValueData);
                devExSubValues[i] = Points[i].Value;
            }
            // Points[0] is read here, so this method needs at least one point.
            var subvalueIndicatorModel = new SubvalueIndicatorModel
            {
                Color = "#" + AlfaSvgChartBusinessGraphics.ColorToFusionCharts(Points[0].Color),
                Text = new TextModel()
            };

            // The main needle color uses the Color's Name, not the '#'-prefixed hex used for the
            // subvalue indicator.
            var valueIndicatorModel = new ValueIndicatorModel
            {
                Color = Points[0].Color.Name,
                Type = "triangleNeedle",
                Width = 10
            };

            var tooltipModel = new ChartTooltipModel
            {
                Font = fontModel,
                Enabled = bShowTooltip
            };

            var marginModel = new ChartMarginModel
            {
                Top = fusionMargin,
                Bottom = fusionMargin,
                Left = fusionMargin,
                Right = fusionMargin
            };

            // The callback can only switch animation on; a false argument leaves blnAnimation
            // false.
            bool blnAnimation = false;
            SetRenderSpecificProperties((bEnabled) =>
            {
                if (bEnabled)
                {
                    blnAnimation = bEnabled;
                }
            });

            var animationModel = new ChartAnimationModel
            {
                Enabled = blnAnimation
            };

            // The title reuses the tooltip font with a heavy weight of 900.
            var titleModel = new ChartFontModel()
            {
                Family = fontModel.Family,
                Size = fontModel.Size,
                Weight = 900,
                Color = fontModel.Color
            };

            TitleModel title = null;
            // Without bShowTitleAndLegend the model carries no title at all.
            if (bShowTitleAndLegend)
            {
                title = new TitleModel
                {
                    Text = header,
                    Font = titleModel
                };
            }

            // Export
            var strExportFilename = string.IsNullOrEmpty(header) ? presObject?.View?.Caption : header;

            // StartValue and EndValue are the lowest range start and the highest range end across
            // all ranges. Without any range they fall back to min and max. The export file name is
            // the header, or else the view caption when the header is empty; export itself is
            // disabled.
            var jsonModel = new PlainChartModel
            {
                Type = def.Type.ToString(),
                Geometry = geometryModel,
                Margin = marginModel,
                Scale = scaleModel,
                RangeContainer = rangeContainer,
                Tooltip = tooltipModel,
                Animation = animationModel,
                Title = title,
                MinValueCaption = lowerLimitDisplay,
                MaxValueCaption = upperLimitDisplay,
                Subvalues = devExSubValues,
                ValueIndicator = valueIndicatorModel,
                SubvalueIndicator = subvalueIndicatorModel,
                SubValueData = devExSubValueDatas,
                StartValue = rangeContainer.Ranges.OrderBy(r => r.StartValue).FirstOrDefault()?.StartValue ?? min,
                EndValue = rangeContainer.Ranges.OrderByDescending(r => r.EndValue).FirstOrDefault()?.EndValue ?? max,
                NumberSuffixValue = def.NumberSuffix,

                Export = new Exp
                {
                    Enabled = false,
                    FileName = strExportFilename,
                },
            };
            // Only the circular types set the main value. It is truncated to an int, so 42.7
            // becomes 42. Linear switches the subvalue indicator to a marker, and the remaining
            // types leave its Type unset.
            switch (def.Type)
            {
                case GaugeChartType.HalfCircle:
                    jsonModel.Value = (int)Points[0].Value;
                    jsonModel.SubvalueIndicator.Type = "triangleNeedle";
                break;
                case GaugeChartType.FullCircle:
                    jsonModel.Value = (int)Points[0].Value;
                    jsonModel.SubvalueIndicator.Type = "triangleNeedle";
                    break;
                case GaugeChartType.Linear:
                    jsonModel.SubvalueIndicator.Type = "triangleMarker";
                break;
            }

            return jsonModel;
        }

        /// <summary>
        /// Creates the graph document.
        /// </summary>
        /// <returns></returns>
        protected override JObject CreateFusionChartJSON(int aWidth, int aHeight, bool bCockpit)
        {
            // FusionCharts attributes are written as strings, and numbers use the invariant
            // culture so that the decimal separator is always a dot, whatever the server locale.
            JObject jashChart = new JObject
            {
                { "lowerLimitDisplay", SanitizeStringForJson(def.MinValueCaption) },
                { "upperLimitDisplay", SanitizeStringForJson(def.MaxValueCaption) },
                { "origW", aWidth.ToString(CultureInfo.InvariantCulture) },
                { "origH", aHeight.ToString(CultureInfo.InvariantCulture) },
                { "numberSuffix", SanitizeStringForJson(def.NumberSuffix) },
                { "trendValueDistance", "20" },
                { "showValue", BoolToIntStr(def.ShowPrimaryValueText) },
            };

            // Keys assigned with the indexer below replace any value of the same name that this
            // call has already set.
            SetRenderSpecificProperties(jashChart);

            // Unset bounds are left out entirely rather than written as double.MinValue.
            if (def.MinValue != double.MinValue)
            {
                jashChart["lowerLimit"] = def.MinValue.ToString(CultureInfo.InvariantCulture);
            }
            if (def.MaxValue != double.MinValue)
            {
                jashChart["upperLimit"] = def.MaxValue.ToString(CultureInfo.InvariantCulture);
            }

            // Without a 3D effect the gauge fill is a single flat color at 100 percent.
            if (!bHas3DEffect)
            {
                jashChart["gaugeFillMix"] = "{color}";
                jashChart["gaugeFillRatio"] = "100";
            }

            // Explicit tick counts are written only when automatic tick scaling is off.
            if (def.AutoScaleTickMarks == false)
            {
                jashChart["minorTMNumber"] = def.MinorTMNumber.ToString(CultureInfo.InvariantCulture);
                jashChart["majorTMNumber"] = def.MajorTMNumber.ToString(CultureInfo.InvariantCulture);
            }

            // Turning tick marks off hides both the marks and their values.
            if (!def.ShowTickMarks)
            {
                jashChart["showTickMarks"] = "0";
                jashChart["showTickValues"] = "0";
            }

            // A negative decimals value writes nothing.
            if (decimals >= 0)
            {
                jashChart["decimals"] = decimals.ToString(CultureInfo.InvariantCulture);
            }

            if (def.ShowChartBorder)
            {
                jashChart["showBorder"] = "1";
                // Negative thicknesses are clamped, so -3 is written as "0".
                jashChart["borderThickness"] = (Math.Max(0, def.ChartBorderThickness).ToString(CultureInfo.InvariantCulture));
                jashChart["borderAlpha"] = "100";
                if (def.ChartBorderColor != Color.Empty)
                {
                    jashChart["borderColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(def.ChartBorderColor);
                }
            }
            else
            {
                jashChart["showBorder"] = "0";
            }

            // The background alpha is forced to opaque only when a background color is set.
            if (def.ChartBackgroundColor != Color.Empty)
            {
                jashChart["bgColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(def.ChartBackgroundColor);
                jashChart["bgAlpha"] = "100";
            }

            QuanoLix.TextAttributes captionAttr = GetChartCaptionAttr();

            //measure the legend
            Size captionSize = new Size(0, 0);
            // The caption is measured only outside cockpit mode, with a non-empty header and
            // ShowChartCaption set. Otherwise it stays 0x0 and gets no extra top margin.
            if (!bCockpit && !header.IsEmptyOrNull() && def.ShowChartCaption)
            {
                captionSize = MeasureCaption(header, aWidth, aHeight, captionAttr);
                //the caption needs some margin to the top, even if we dont display any background color
                captionSize.Height += 20;
            }

            int iChartTopMargin;
            // A top margin is written only when it is positive, so a zero result leaves the
            // FusionCharts default in place.
            DetermineTopMarginAndCaptionSize(aHeight, captionSize, out iChartTopMargin);
            if (iChartTopMargin > 0)
            {
                jashChart["chartTopMargin"] = iChartTopMargin.ToString(CultureInfo.InvariantCulture);
            }


            // Only the circular types below write angles. Both use fixed values instead of the def
            // angles.
            int startAngle = def.StartAngle;
            int endAngle = def.EndAngle;

            switch (def.Type)
            {
                case GaugeChartType.LED:
                    // LED gauges get a fixed cell size, gap and dark fill color.
                    jashChart.Merge(new JObject
                    {
                        { "ledSize", "3" },
                        { "ledGap", "2" },
                        { "gaugeBorderColor", "A0A0A0" },
                        { "gaugeBorderThickness", "0" },
                        { "gaugeFillColor", "222222" }
                    });
                    break;
                case GaugeChartType.FullCircle:
                    startAngle = 180;
                    endAngle = -180;
                    jashChart["gaugeStartAngle"] = startAngle.ToString(CultureInfo.InvariantCulture);
                    jashChart["gaugeEndAngle"] = endAngle.ToString(CultureInfo.InvariantCulture);
                    break;
                case GaugeChartType.HalfCircle:
                    startAngle = 180;
                    endAngle = 0;
                    jashChart["gaugeStartAngle"] = startAngle.ToString(CultureInfo.InvariantCulture);
                    jashChart["gaugeEndAngle"] = endAngle.ToString(CultureInfo.InvariantCulture);
                    break;
                case GaugeChartType.Thermometer:
                    //fusioncharts does not support custom color eval for thermometer style. We need to specify a fixed color.
                    if (points.Count > 0)
                    {
                        // Only the first point decides the fill, and only when its color is set.
                        var point = points[0];
                        if (point.Color != Color.Empty)
                        {
                            jashChart["gaugeFillColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(point.Color);
                        }
                    }
                    break;
                case GaugeChartType.Cylinder:
                    //fusioncharts does not support custom color eval for cylinder style. We need to specify a fixed color.
                    if (points.Count > 0)
                    {
                        var point = points[0];
                        if (point.Color != Color.Empty)
                        {
                            jashChart["cylFillColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(point.Color);
                        }
                    }
                    break;
            }

            // The color range array holds one entry per color range item, in definition order, and
            // may be empty.
            JObject jashMainData = new JObject
            {
                { "chart", jashChart },
                {
                    "colorrange",
                    new JObject()
                    {
                        {"color",new JArray(
                            from item
                            in def.ColorRange.Colors.Cast<ChartColorRangeItem>() select ConvertColorRangeItemToJson(item) )
                        }
                    }
                }
            };

            //trend points
            //can be rendered only for displayed subchart types
            if (def.Type != GaugeChartType.Cylinder && def.Type != GaugeChartType.Thermometer)
            {
                // An empty trend point list adds no trendpoints key.
                if (def.TrendPoints.Count > 0)
                {
                    jashMainData["trendpoints"] = new JObject()
                    {
                        { "point", new JArray(
                            from item
                            in def.TrendPoints.Cast<GaugeChartTrendPoint>() select ConvertTrendPointToJson(item) )},
                    };
                }
            }

            if (Points.Count > 0)
            {
                switch (def.Type)
                {
                    case GaugeChartType.Linear:
                    case GaugeChartType.LED:
                        // Points whose value is double.MinValue are treated as unset and produce
                        // no pointer. Every other point becomes one pointer.
                        jashMainData["pointers"] = new JObject()
                        {
                           { "pointer", new JArray(
                               from item
                               in Points.Cast<ChartPoint>().Where(p => (p.Value != double.MinValue))select ConvertChartPointToJsonFusionPointer(item) )
                           }
                        };
                        break;
                    case GaugeChartType.HalfCircle:
                    case GaugeChartType.FullCircle:
                        // Each remaining point becomes one dial, so several points draw several
                        // needles on the same gauge.
                        jashMainData["dials"] = new JObject()
                        {
                           { "dial", new JArray(
                               from item
                               in Points.Cast<ChartPoint>().Where(p => (p.Value != double.MinValue))select ConvertChartPointToJsonFusionDial(item) )
                           }
                        };
                        break;
                    case GaugeChartType.Thermometer:
                    case GaugeChartType.Cylinder:
                        //set value attribute to the chart point value
                        double dVal = points[0].Value;
                        // Thermometer and Cylinder show a single level, taken only from the first
                        // point.
                        if (dVal != double.MinValue)
                        {
                            jashMainData["value"] = dVal.ToString(CultureInfo.InvariantCulture);
                        }
                        break;
                }
            }

            // The caption annotation is centered horizontally at half the width and vertically
            // within the measured caption height. For example, width 400 and caption height 50
            // give x 200 and y 25. In cockpit mode the measured size stays 0x0, so wrapHeight and
            // y are 0.
            if (!header.IsEmptyOrNull() && def.ShowChartCaption)
            {
                //add an annotation with the caption in the middle of the chart
                jashMainData["annotations"] = new JObject()
                {
                    {
                        "groups",
                        new JArray(new JObject()
                        {
                            { "id", "A_GAUGECAPTION" },
                            {
                                "items",
                                new JArray(new JObject()
                                {
                                    { "type", "text" },
                                    { "font", SanitizeStringForJson(captionAttr.Name) },
                                    { "fontSize", captionAttr.Size.ToString(CultureInfo.InvariantCulture) },
                                    { "fontColor", AlfaSvgChartBusinessGraphics.ColorToFusionCharts(captionAttr.Color) },
                                    { "wrap", "1" },
                                    { "wrapWidth", aWidth.ToString(CultureInfo.InvariantCulture) },
                                    { "wrapHeight", captionSize.Height.ToString(CultureInfo.InvariantCulture) },
                                    { "align", "center" },
                                    { "vAlign", "middle" },
                                    { "x", (aWidth / 2).ToString(CultureInfo.InvariantCulture) },
                                    { "y", (captionSize.Height / 2).ToString(CultureInfo.InvariantCulture) },
                                    { "text", SanitizeStringForJson(header) },
                                })
                            }
                        } )
                    }
                };
            }

            return jashMainData;
        }

        /// <summary>
        /// A dial carries the value, a background color when set, a tooltip from the label when
        /// present, and an optional navigation link.
        /// </summary>
        private JObject ConvertChartPointToJsonFusionDial(ChartPoint anItem)
        {
            JObject jashItem = new JObject
            {
                { "value", anItem.Value.ToString(CultureInfo.InvariantCulture) }
            };

            if (!anItem.Color.IsEmpty)
            {
                jashItem["bgColor"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(anItem.Color);
            }
            if (!anItem.Label.IsEmptyOrNull())
            {
                jashItem["tooltext"] = SanitizeStringForJson(anItem.Label);
            }
            AddItemNavigationLink(jashItem, anItem);
            return jashItem;
        }

        /// <summary>
        /// A pointer carries only the value, a color when set, and an optional navigation link; the
        /// label is not used.
        /// </summary>
        private JObject ConvertChartPointToJsonFusionPointer(ChartPoint anItem)
        {
            JObject jashItem = new JObject
            {
                { "value", anItem.Value.ToString(CultureInfo.InvariantCulture) }
            };

            if (!anItem.Color.IsEmpty)
            {
                jashItem["color"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(anItem.Color);
            }
            AddItemNavigationLink(jashItem, anItem);
            return jashItem;
        }

        private void AddItemNavigationLink(JObject aJsonObject, ChartPoint anItem)
        {
            // A link is added only when the point has a reference or a target view. The point is
            // wrapped in a bar chart item so that the shared link writer of the base class can
            // handle it.
            if (!anItem.Reference.IsEmpty || !anItem.View.IsEmptyOrNull())
            {
                AlfaBarchartItem barChartItem = new AlfaBarchartItem(anItem.Value, anItem.Reference);
                barChartItem.Text = SanitizeStringForJson(anItem.Label);
                barChartItem.View = anItem.View;
                AddFusionChartLinkJsonProperty(aJsonObject, barChartItem);
            }
        }

        /// <summary>
        /// displayValue is always present and may be empty. startValue and endValue are written
        /// only for set bounds.
        /// </summary>
        private JObject ConvertTrendPointToJson(GaugeChartTrendPoint anItem)
        {
            JObject jashItem = new JObject
            {
                { "displayValue", SanitizeStringForJson(anItem.Caption) }
            };

            if (anItem.MinValue != double.MinValue)
            {
                jashItem["startValue"] = anItem.MinValue.ToString(CultureInfo.InvariantCulture);
            }
            if (anItem.MaxValue != double.MinValue)
            {
                jashItem["endValue"] = anItem.MaxValue.ToString(CultureInfo.InvariantCulture);
            }
            // The color is converted before the empty check because the Marker case uses it as the
            // marker color even when no color is set.
            string strColor = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(anItem.Color);
            if (!anItem.Color.IsEmpty)
            {
                jashItem["color"] = strColor;
            }
            // Marker trend points are drawn as bordered markers, and Arc and Sector as translucent
            // bands using the item alpha. Any other type keeps only the base attributes.
            switch (anItem.Type)
            {
                case GaugeChartTrendPointType.Marker:
                    jashItem.Merge(new JObject
                    {
                        { "useMarker", "1" },
                        { "markerColor", strColor },
                        { "markerBorderColor", "666666" },
                        { "markerRadius", "7" }
                    });
                    break;
                case GaugeChartTrendPointType.Arc:
                    jashItem["valueInside"] = "1";
                    jashItem["alpha"] = anItem.Alpha.ToString(CultureInfo.InvariantCulture);
                    break;
                case GaugeChartTrendPointType.Sector:
                    jashItem["innerRadius"] = "5";
                    jashItem["showBorder"] = "0";
                    jashItem["alpha"] = anItem.Alpha.ToString(CultureInfo.InvariantCulture);
                    break;
            }

            return jashItem;
        }

        private JObject ConvertColorRangeItemToJson(ChartColorRangeItem anItem)
        {
            // Alpha is always written. Bounds, color code and caption are added only when they are
            // set.
            JObject jashItem = new JObject
            {
                { "alpha", anItem.Alpha.ToString(CultureInfo.InvariantCulture) }
            };

            if (anItem.MinValue != double.MinValue)
            {
                jashItem["minvalue"] = anItem.MinValue.ToString(CultureInfo.InvariantCulture);
            }
            if (anItem.MaxValue != double.MinValue)
            {
                jashItem["maxvalue"] = anItem.MaxValue.ToString(CultureInfo.InvariantCulture);
            }
            if (anItem.Color != Color.Empty)
            {
                jashItem["code"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(anItem.Color);
            }
            if (anItem.Caption.HasContent())
            {
                jashItem["displayValue"] = SanitizeStringForJson(anItem.Caption);
            }

            return jashItem;
        }

        private QuanoLix.TextAttributes GetChartCaptionAttr()
        {
            // The caption uses the application font family at size 14 in mid grey. presObject and
            // its GUI scheme must be non-null here.
            return new QuanoLix.TextAttributes(presObject.ModelSource.GuiScheme.AppFontFamily, 14, FontStyle.Regular, Color.FromArgb(85, 85, 85));
        }

        /// <summary>
        /// Lays the string out within a box of aWidth by aHeight and returns the size of its
        /// bounding rectangle, so long captions wrap and grow in height.
        /// </summary>
        private Size MeasureCaption(string aStr, int aWidth, int aHeight, QuanoLix.TextAttributes aTextAttr)
        {
            Size captionSize = new Size(0, 0);

            Font font = aTextAttr.CreateFont();
            QuanoLix.TextMeasuring measuring = new QuanoLix.TextMeasuring();
            try
            {
                StringFormat format = StringFormat.GenericTypographic;
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Near;

                RectangleF allowableRectangle = new RectangleF(0, 0, aWidth, aHeight);

                // The float bounds are converted to an integer Size before the one-pixel
                // correction below.
                captionSize = QuanoLix.TextMeasuring.GetBoundRectangle(measuring.LayoutString(aStr, font, format, allowableRectangle)).Size.ToSize();
                captionSize.Height++;  //due to rounding errors caused by float to int conversions sometimes the caption get disaligned by one pixel 

            }
            finally
            {
                // The font and the measuring helper are disposed even when layout throws, and only
                // then does the exception propagate.
                font.Dispose();
                measuring.Dispose();
            }

            return captionSize;

        }

        /// <summary>
        /// Determines the chart height and the space of the top margit where we should render the caption
        /// </summary>
        /// <param name="aCaptionSize">Expected size of the caption (it will be displayed in the top margin of the chart)</param>
        /// <param name="aTotalChartHeight">Total height of the chart</param>        
        private void DetermineTopMarginAndCaptionSize(int aTotalChartHeight, Size aCaptionSize, out int aTopMargin)
        {
            // aCaptionSize is passed by value and is only read by the caller-visible result
            // through aTopMargin.
            aTopMargin = 0; //base case - no caption at all

            switch (def.Type)
            {
                // For example, with no caption a height of 250 gives a margin of 150, which leaves
                // 100 px for the gauge, and a height of 80 gives 0.
                case GaugeChartType.Linear:
                case GaugeChartType.LED:
                    //we must have a seemingly magic calcuation since the gauge display is depedent both on the
                    //  chart height and the top margin - e.g. gauge with kind of specific values and size just will not display
                    //  at all - the textfields will appear, but not the gauge graphics! Do not know what cause this and what
                    //  algo is fusioncharts used to layout this beast ...
                    // The caption area is counted as part of the chart area, thus reducing the area for the gauge.
                    if (aCaptionSize.Height == 0)
                    {
                        //no caption, 100px chart height
                        if (aTotalChartHeight > 100)
                        {
                            aTopMargin = aTotalChartHeight - 100;
                        }
                    }
                    else
                    {
                        // With a caption of height 50: a total of 120 gives min(60, 70) = 60, and
                        // a total of 300 gives max(200, 50) = 200.
                        if (aTotalChartHeight < 150)
                        {
                            //set the top to either its 50% height or to the height left below the caption, whichever is smaller
                            aTopMargin = Math.Min(aTotalChartHeight / 2, aTotalChartHeight - aCaptionSize.Height);
                        }
                        else
                        {
                            //a big height, 100 pixels is the required height for the gauge
                            aTopMargin = Math.Max(aTotalChartHeight - 100, aCaptionSize.Height);
                        }
                        if ((aTopMargin > aCaptionSize.Height) && (aCaptionSize.Height < 100))
                        {
                            aCaptionSize.Height = Math.Min(aTopMargin, 100);
                        }
                    }
                    break;
                case GaugeChartType.HalfCircle:
                case GaugeChartType.FullCircle:
                case GaugeChartType.Thermometer:
                case GaugeChartType.Cylinder:
                    // With a caption the margin is the caption height, capped at half the chart.
                    // For example, caption 50 in a 300 px chart gives 50, and caption 200 gives
                    // 150, because only 100 px would be left below it.
                    if (aCaptionSize.Height > 0)
                    {
                        int iUnusedHeight = aTotalChartHeight - aCaptionSize.Height;
                        if (iUnusedHeight < 0 || iUnusedHeight < (aTotalChartHeight / 2))
                        {
                            aTopMargin = aTotalChartHeight / 2;
                        }
                        else
                        {
                            aTopMargin = aCaptionSize.Height;
                        }
                    }
                    break;
            }
        }

        #endregion
    }
}
