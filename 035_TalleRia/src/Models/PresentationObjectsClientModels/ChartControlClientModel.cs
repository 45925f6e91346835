using MibeNor.Model.Response.AlfaControlModels.Chart;

namespace TalleRia.Models.PresentationObjectsClientModels
{
    /// <summary>
    /// A business graphics chart: the chart as the server describes it and the events its clicks
    /// and state changes raise.
    /// </summary>
    public class ChartControlClientModel : PresentationObjectClientModelBase
    {
        public override string ClientPresentationType => "chart";

        public PlainChartModel? ChartModel { get; set; }

        public string? DrillDownPresentationEventName { get; set; }

        public string? SingleClickPresentationEventName { get; set; }

        public string? DoubleClickPresentationEventName { get; set; }

        public string? SaveStatePresentationEventName { get; set; }
    }
}
