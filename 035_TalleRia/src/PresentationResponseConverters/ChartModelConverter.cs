/*
 * Maps a plain business graphics chart model onto the chart client model. The chart model is
 * passed on as it is, together with the event names for drill-down, single click, double click and
 * saving state. The shared control properties are then added to the same instance, which is
 * returned.
 */
using TalleRia.Models.PresentationObjectsClientModels;
using MibeNor.Model.Response.AlfaControlModels.Chart;

namespace TalleRia.PresentationResponseConverters
{
    public static class ChartModelConverter
    {
        public static ChartControlClientModel Convert(BusinessGraphicsPlainChartControlModel aModel)
        {
            ChartControlClientModel client = new()
            {
                ChartModel = aModel.ChartModel,
                DrillDownPresentationEventName = aModel.DrillDownPresentationEventName,
                SingleClickPresentationEventName = aModel.SingleClickPresentationEventName,
                DoubleClickPresentationEventName = aModel.DoubleClickPresentationEventName,
                SaveStatePresentationEventName = aModel.SaveStatePresentationEventName,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
