using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json.Linq;
using MibeNor;
using QuanoLix;
using QuanoLix.Utilities;

namespace PrideRen
{
    /// <summary>
    /// Represents a sunburst chart.
    /// </summary>
    public class AlfaSunburstChartBusinessGraphics : AlfaFusionChartsBusinessGraphicBase
    {
        /// <summary>
        /// Inner radius for sunburst chart.
        /// </summary>
        public int? InnerRadius { get; set; }

        /// <summary>
        /// Center angle for sunburst chart.
        /// </summary>
        public double? CenterAngle { get; set; }

        /// <summary>
        /// Total angle for sunburst chart.
        /// </summary>
        public double? TotalAngle { get; set; }

        /// <summary>
        /// Items collection for sunburst chart.
        /// </summary>
        public IList<SunburstChartItem> Items { get; set; } = new List<SunburstChartItem>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public AlfaSunburstChartBusinessGraphics()
        {
            this.selectionEnabled = true;
        }

        /// <summary>
        /// Gets a value that indicates whether the chart item collection is empty.
        /// </summary>
        public override bool IsEmpty
        {
            // Treats the chart as empty when there is no item list, or when every item has a
            // missing or empty value. An empty list also counts as empty, because All returns true
            // when there is nothing to check.
            get { return Items == null || Items.All(it => it.Value.IsEmptyOrNull()); }
        }

        /// <summary>
        /// Gets a value that indicates whether the references are all empty.
        /// </summary>
        public override bool IsRefEmpty
        {
            // Counts as reference-empty if the chart is empty, which also guards against a null
            // Items list before it is enumerated.
            get { return IsEmpty || Items.All(it => AlfaReference.IsNullOrEmpty(it.Reference)); }
        }

        /// <summary>
        /// Gets the specific chart name.
        /// </summary>
        /// <returns>"sunburst".</returns>
        protected override string GetFusionChartName()
        {
            return "sunburst";
        }

        /// <summary>
        /// Converts the chart to a JToken ready to be used by FusionCharts.
        /// </summary>
        /// <param name="aWidth">The width of the chart in pixels.</param>
        /// <param name="aHeight">The height of the chart in pixels.</param>
        /// <param name="bCockpit">Whether the chart is shown in a cockpit; if so, no caption is added.</param>
        /// <returns>A <see langword="JObject"/> with the FusionCharts configuration.</returns>
        protected override JObject CreateFusionChartJSON(int aWidth, int aHeight, bool bCockpit)
        {
            // Converts numbers such as the angles and decimals with a fixed culture while the JSON
            // is built. Without it, 1.5 could be written as "1,5" under some cultures.
            using (new TemporaryCultureSwitcher(null))
            {
                return CreateFusionChartJSON_Impl(aWidth, aHeight, bCockpit);
            }
        }

        private JObject CreateFusionChartJSON_Impl(int aWidth, int aHeight, bool bCockpit)
        {
            JObject jsonConfig;
            JArray jsonData;
            //
            // Add chart configuration
            //
            if (aWidth > 0)
            {
                // Falls back to white when no background colour is set. The same colour is used
                // for the canvas, so both areas match.
                var strBgColor = String.IsNullOrWhiteSpace(this.bgColor) ? "FFFFFF" : AlfaSvgChartBusinessGraphics.ColorStringToFusionCharts(this.bgColor);
                string strFusionMargins = fusionMargin.ToString();
                jsonConfig = new JObject
                {
                    { "width",                    aWidth.ToString() },
                    { "height",                   aHeight.ToString() },
                    { "bgcolor",                  strBgColor },
                    { "bgAlpha",                  "100" },
                    { "canvasBgColor",            strBgColor },
                    { "canvasBgAlpha",            "100" },
                    { "chartLeftMargin",          strFusionMargins },
                    { "chartRightMargin",         strFusionMargins },
                    { "chartTopMargin",           strFusionMargins },
                    { "chartBottomMargin",        strFusionMargins },
                    { "showBorder",               "0" },
                    { "borderColor",              "#888888" },
                    { "borderThickness",          "1" },
                    { "borderAlpha",              "100" },
                    { "canvasBorderColor",        "#C8C8C8" },
                    { "canvasBorderThickness",    "0" },
                    { "canvasBorderAlpha",        "100" },
                    //
                    { "enableSmartLabels",        "1" },
                    { "skipSmartLabels",          "1" },
                    { "manageLabelOverflow",      "1" },
                    { "showToolTip",              BoolToIntStr(bShowTooltip) },
                    //
                    { "use3DLighting",            this.bHas3DEffect ? "1" : "0" },
                    { "allowDrillToNode",         "0" },
                };
                // Runs after the base dictionary is built and before the optional keys below. Any
                // of those keys that it also sets is overwritten by them.
                SetRenderSpecificProperties(jsonConfig);
                // A negative Decimals leaves the key out, so the chart keeps its own default
                // precision.
                if (this.Decimals >= 0)
                {
                    jsonConfig["decimals"] = Decimals.ToString("0");
                }
                if (InnerRadius.HasValue)
                {
                    jsonConfig["innerRadius"] = InnerRadius.Value.ToString();
                }
                if (CenterAngle.HasValue)
                {
                    jsonConfig["centerAngle"] = CenterAngle.Value.ToString();
                }
                if (TotalAngle.HasValue)
                {
                    jsonConfig["totalAngle"] = TotalAngle.Value.ToString();
                }
                // The writeValues flag controls whether labels are drawn, not whether values are
                // written.
                if (writeValues)
                {
                    jsonConfig["showLabels"] = "1";
                }
                else
                {
                    jsonConfig["showLabels"] = "0";
                }
                if (NumberPrefix.HasContent())
                {
                    jsonConfig["numberPrefix"] = SanitizeStringForJson(NumberPrefix);
                }
                if (NumberSuffix.HasContent())
                {
                    jsonConfig["numberSuffix"] = SanitizeStringForJson(NumberSuffix);
                }
            }
            else
            {
                jsonConfig = new JObject
                {
                    { "showBorder", "0" },
                    { "canvasBorderThickness", "0"},
                    { "canvasBorderAlpha", "0"}
                };
            }
            //
            if (!bCockpit)
            {
                // Cockpit views get no caption. The header is added in both the full and the
                // minimal configuration.
                jsonConfig["caption"] = SanitizeStringForJson(header);
            }
            //
            // Add chart data
            //
            jsonData = new JArray(
                    Items.Select(item =>
                    {
                        var jsonItem = new JObject
                        {
                            { "id", SanitizeStringForJson(item.ID) },
                            { "parent", item.ParentID.HasContent() ? SanitizeStringForJson(item.ParentID) : string.Empty },
                            { "label", SanitizeStringForJson(item.Text) },
                            { "value", SanitizeStringForJson(item.Value ?? String.Empty) },
                        };
                        // Color.Empty means no explicit colour, so the chart picks one for the
                        // item.
                        if (item.Color != Color.Empty)
                        {
                            jsonItem["color"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(item.Color);
                        }
                        // Link properties are added only when navigation is enabled. Otherwise
                        // items are not clickable.
                        if (EnableNavigation)
                        {
                            AddFusionChartLinkJsonProperty(jsonItem, item);
                        }
                        return jsonItem;
                    })
                );
            //
            return new JObject
            {
                {"chart", jsonConfig },
                {"data", jsonData },
            };
        }

        /// <summary>
        /// Represents an item for the sunburst chart.
        /// </summary>
        public class SunburstChartItem : AlfaSvgBusinessGraphicItem
        {
            /// <summary>
            /// Identifier.
            /// </summary>
            public string ID { get; set; } = String.Empty;

            /// <summary>
            /// Identifier of the item above.
            /// </summary>
            public string ParentID { get; set; } = String.Empty;

            /// <summary>
            /// Value.
            /// </summary>
            public string? Value { get; set; }
        }
    }
}
