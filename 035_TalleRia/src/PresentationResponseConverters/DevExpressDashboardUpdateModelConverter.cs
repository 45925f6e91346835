/*
 * Turns a dashboard update model into the client update message. The command and the target
 * container ID are copied, and the model's Id becomes the Sender; a null Id is sent as an empty
 * string. The result is complete before Task.FromResult wraps it.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DevExpDashboard;

namespace TalleRia.PresentationResponseConverters
{
    public class DevExpressDashboardUpdateModelConverter
    {
        /// <summary>
        /// The command goes to the dashboard in the named presentation object container.
        /// </summary>
        public async Task<AlfaDevExpDashboardUpdateClientModel> Convert(DevExpDashboardUpdateModel aModel)
        {
            var result = new AlfaDevExpDashboardUpdateClientModel
            {
                Sender = aModel.Id ?? string.Empty,
                Command = aModel.Command,
                PresentationObjectContainerID = aModel.PresentationObjectContainerID
            };
            return await Task.FromResult(result);
        }
    }
}
