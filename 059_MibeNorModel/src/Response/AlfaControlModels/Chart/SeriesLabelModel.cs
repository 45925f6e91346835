/*
 * Label settings for one series: argument format, background, border, font, position, radial
 * offset, rotation, text overflow, word wrap, visibility and connector.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class SeriesLabelModel
    {
        public string ArgumentFormat { get; set; }

        public string BackgroundColor { get; set; }

        public BorderSettingsModel BorderSettings { get; set; }

        /// <summary>
        /// This is named FontModel here, unlike the Font property on LabelModel and
        /// PlainChartSeriesLabelsModel.
        /// </summary>
        public ChartFontModel FontModel { get; set; }

        public string Position { get; set; }

        public int? RadialOffset { get; set; }

        public int? RotationAngle { get; set; }

        /// <summary>
        /// TextOverflow and WordWrap are free strings with no constants declared for them.
        /// </summary>
        public string TextOverflow { get; set; }

        public bool? Visible { get; set; }

        public string WordWrap { get; set; }

        public SeriesConnectorModel Connector { get; set; }
    }
}
