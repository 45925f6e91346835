/*
 * Chart control model that pairs a PlainChartModel with the names of the presentation events for
 * drill-down, single click, double click and state saving, on top of the inherited
 * PresentationObjectModel members.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class BusinessGraphicsPlainChartControlModel: PresentationObjectModel
    {
        public PlainChartModel ChartModel { get; set; }

        public string DrillDownPresentationEventName { get; set; }

        public string SingleClickPresentationEventName { get; set; }

        public string DoubleClickPresentationEventName { get; set; }

        public string SaveStatePresentationEventName { get; set; }
    }
}
