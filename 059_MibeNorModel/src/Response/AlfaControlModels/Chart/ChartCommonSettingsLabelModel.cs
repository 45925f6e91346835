/*
 * Holds the font for labels in a chart's shared settings.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class ChartCommonSettingsLabelModel
    {
        public ChartFontModel Font { get; set; }
    }
}
