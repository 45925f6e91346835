using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;

namespace TalleRia.PresentationResponseConverters
{
    public class WidgetPresentationControlModelConverter : IPresentationModelToClientModelConverter<WidgetPresentationControlModel>
    {
        /// <summary>
        /// The widget's markup comes from its control view; the client gets the event that opens
        /// an item.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(WidgetPresentationControlModel presModel)
        {
            var result = new WidgetPresentationControlClientModel
            {
                NavigateToItemServerEventName = presModel.NavigateToItemServerEventName
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
            await Task.CompletedTask;
            yield return result;
        }
    }
}
