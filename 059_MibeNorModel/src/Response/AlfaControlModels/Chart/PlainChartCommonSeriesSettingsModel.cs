/*
 * Series settings shared across a plain chart: dash style, bar sizing and padding, colors, label,
 * point, hover and strip styling, and the field names the series read. String members take the
 * constant values declared at the top. Three members start with defaults rather than null:
 * DashStyle, HoverMode and IgnoreEmptyPoints.
 */
using System;
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class PlainChartCommonSeriesSettingsModel
    {
        /// <summary>
        /// Allowed DashStyle values. The property itself starts as "solid".
        /// </summary>
        public const string DashStyle_Solid = "solid";
        public const string DashStyle_LongDash = "longDash";
        public const string DashStyle_Dash = "dash";
        public const string DashStyle_Dot = "dot";

        public const string Type_Bar = "bar";

        /// <summary>
        /// Allowed HoverMode values. HoverMode_includePoints keeps a lowercase first letter, so
        /// references must use that exact name; its value is "includePoints".
        /// </summary>
        public const string HoverMode_AllArgumentPoints = "allArgumentPoints";
        public const string HoverMode_AllSeriesPoints = "allSeriesPoints";
        public const string HoverMode_ExcludePoints = "excludePoints";
        public const string HoverMode_includePoints = "includePoints";
        public const string HoverMode_NearestPoint = "nearestPoint";
        public const string HoverMode_None = "none";
        public const string HoverMode_OnlyPoint = "onlyPoint";

        public string DashStyle { get; set; } = DashStyle_Solid;

        public string ArgumentField { get; set; }

        public PlainChartSeriesLabelsModel Label { get; set; }

        public SeriesPointCommonAttributesModel Point { get; set; }

        public string Axis { get; set; }

        public double? BarPadding { get; set; }

        public int? BarWidth { get; set; }

        public BorderSettingsModel Border { get; set; }

        public string Color { get; set; }

        public string CornerRadius { get; set; }

        public string HoverMode { get; set; } = HoverMode_None;

        public PlainChartHoverStyleModel Hover { get; set; }

        public string InnerColor { get; set; }

        /// <summary>
        /// This is nullable yet starts as false, so it becomes null only when null is assigned
        /// explicitly.
        /// </summary>
        public bool? IgnoreEmptyPoints { get; set; } = false;

        public string ValueField { get; set; }

        public string Type { get; set; }

        public StripStyleModel StripSetting { get; set; }

        public string BarOverlapGroup { get; set; }

        /// <summary>
        /// Field names for the two ends of a range. PlainChartPointModel has matching
        /// RangeValue1Field and RangeValue2Field properties that hold double? values.
        /// </summary>
        public string RangeValue1Field { get; set; }

        public string RangeValue2Field { get; set; }

        public double? InnerRadius { get; set; }
    }
}
