/*
 * Holds only the background color for the chart's pane area.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class PlainChartCommonPaneSettingsModel
    {
        public string BackgroundColor { get; set; }
    }
}
