/*
 * Connector line settings. Color starts as #6e737a, and visibility and width stay null.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class SeriesConnectorModel
    {
        public string Color { get; set; } = "#6e737a";
        public bool? Visible { get; set; }
        public double? Width { get; set; }
    }
}
