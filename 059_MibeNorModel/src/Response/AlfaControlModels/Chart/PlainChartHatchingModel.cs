/*
 * Hatching settings: a direction string plus nullable opacity, step and width, with null meaning
 * not set.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class PlainChartHatchingModel
    {
        public string Direction { get; set; }

        public int? Opacity { get; set; }

        public int? Step { get; set; }

        public int? Width { get; set; }
    }
}
