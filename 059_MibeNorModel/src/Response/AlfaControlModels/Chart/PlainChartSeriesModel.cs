/*
 * Describes one chart series that is serialized for the client widget. Type holds a series kind as
 * a plain string, and ArgumentField, ValueField and the two range fields name keys in the data
 * rows. Label, Point, Border, BarWidth and Color style the series. Axis picks a value axis by
 * name, and nested Series lets one entry hold child series built from this same class.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    /// <summary>
    /// A series may hold nested Series, so one entry can group several child series.
    /// </summary>
    public class PlainChartSeriesModel
    {
        /// <summary>
        /// Type is not checked against these constants, so a value must be copied exactly as
        /// spelled; most are all lowercase, and a case mismatch gives a different string.
        /// </summary>
        public const string SeriesType_Area = "area";
        public const string SeriesType_Bar = "bar";
        public const string SeriesType_Bubble = "bubble";
        public const string SeriesType_Candlestick = "candlestick";
        public const string SeriesType_Fullstackedarea = "fullstackedarea";
        public const string SeriesType_Fullstackedbar = "fullstackedbar";
        public const string SeriesType_Fullstackedline = "fullstackedline";
        public const string SeriesType_Fullstackedspline = "fullstackedspline";
        public const string SeriesType_Fullstackedsplinearea = "fullstackedsplinearea";
        public const string SeriesType_Line = "line";
        public const string SeriesType_Rangearea = "rangearea";
        /// <summary>
        /// Only this series type constant keeps a capital letter inside the value.
        /// </summary>
        public const string SeriesType_Rangebar = "rangeBar";
        public const string SeriesType_Scatter = "scatter";
        public const string SeriesType_Spline = "spline";
        public const string SeriesType_Splinearea = "splinearea";
        public const string SeriesType_Stackedarea = "stackedarea";
        public const string SeriesType_Stackedbar = "stackedbar";
        public const string SeriesType_Stackedline = "stackedline";
        public const string SeriesType_Stackedspline = "stackedspline";
        public const string SeriesType_Stackedsplinearea = "stackedsplinearea";
        public const string SeriesType_Steparea = "steparea";
        public const string SeriesType_Stepline = "stepline";
        public const string SeriesType_Stock = "stock";
        public const string SeriesType_Pie = "pie";
        public const string SeriesType_Doughnut = "doughnut";
        /// <summary>
        /// The value is all lowercase even though the constant name has a capital F.
        /// </summary>
        public const string SeriesType_WaterFall = "waterfall";

        public string Name { get; set; }

        public string Type { get; set; }

        public string ValueField { get; set; }

        public string Color { get; set; }

        public string ArgumentField { get; set; }

        public PlainChartSeriesLabelsModel Label { get; set; }

        /// <summary>
        /// Point uses PointAttributesModel, whose static Types array gives marker shapes in a fixed
        /// order.
        /// </summary>
        public PointAttributesModel Point { get; set; }

        /// <summary>
        /// Per-series data of any shape; the field names set on the series must match its keys.
        /// </summary>
        public Object Data { get; set; }

        /// <summary>
        /// Children are the same class, so nesting can go to any depth; null means the entry has no
        /// child series.
        /// </summary>
        public List<PlainChartSeriesModel> Series { get; set; }

        /// <summary>
        /// RangeValue1Field and RangeValue2Field name the two row keys for a series whose points
        /// span a pair of values, as the range series types do.
        /// </summary>
        public string RangeValue1Field { get; set; }

        public string RangeValue2Field { get; set; }

        public int? BarWidth { get; set; }

        public BorderSettingsModel Border { get; set; }

        /// <summary>
        /// Must match the Name of an entry in the chart's value axes for the series to bind to that
        /// axis.
        /// </summary>
        public string Axis { get; set; }

        public string RefId { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Nullable, so an unset value leaves the legend choice to the widget.
        /// </summary>
        public bool? ShowInLegend { get; set; }
    }
}
