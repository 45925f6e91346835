/*
 * Builds the client model of a dashboard control. The options name the model's dashboard, choose
 * between the designer and viewer-only working mode, and carry the nonce of the content security
 * policy options. The three notification names are copied as they are, and the shared control
 * properties are added after them. One model is yielded.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxDashboard;
using TalleRia.Support;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DevExpDashboard;
using Microsoft.Extensions.Options;

namespace TalleRia.PresentationResponseConverters
{
    public class DevExpDashboardControlConverter : IPresentationModelToClientModelConverter<DevExpDashboardModel>
    {
        private readonly IOptions<ContentSecurityPolicyOptions> _nonceOptions;

        public DevExpDashboardControlConverter(IOptions<ContentSecurityPolicyOptions> nonceOptions)
        {
            _nonceOptions = nonceOptions;
        }

        /// <summary>
        /// The dashboard opens the model's dashboard, in design mode when the model is in edit mode;
        /// its scripts run with the page's nonce.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(DevExpDashboardModel presModel)
        {
            // Both DashboardId and InitialDashboardId take the model's DashboardID. Only an
            // IsEditMode equal to true gives Designer; any other value gives ViewerOnly. The nonce
            // is read from the options on each call, not when the converter is built.
            var result = new AlfaDevExpDashboardControlClientModel
            {
                Options = new DashboardControlOptionsClientModel
                {
                    DashboardId = presModel.DashboardID,
                    InitialDashboardId = presModel.DashboardID,
                    WorkingMode = presModel.IsEditMode == true ? DashboardWorkingMode.Designer : DashboardWorkingMode.ViewerOnly,
                    Nonce = _nonceOptions.Value.Nonce,
                },
                DashboardNotificationEventTypeName = presModel.DashboardNotificationEventTypeName,
                DashboardSavedNotificationName = presModel.DashboardSavedNotificationName,
                DashboardChangedNotificationName = presModel.DashboardChangedNotificationName,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
            await Task.CompletedTask;
            yield return result;
        }
    }
}
