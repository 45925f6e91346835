/*
 * Hover appearance: border settings and a nullable width, used as the Hover member of the series
 * settings.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class PlainChartHoverStyleModel
    {
        public BorderSettingsModel Border { get; set; }

        public int? Width { get; set; }
    }
}
