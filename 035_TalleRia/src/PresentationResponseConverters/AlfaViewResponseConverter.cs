/*
 * Converts a view model into its client model: the view's own flags, a data quality hint, and its
 * controls. ControlModelConverter turns the controls into client models and is given the view's Id
 * as their parent container. The control stream is awaited into a list before the single result is
 * yielded.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;

namespace TalleRia.PresentationResponseConverters
{
    public class AlfaViewResponseConverter : IPresentationModelToClientModelConverter<AlfaViewModel>
    {
        private readonly ControlModelConverter _controlConverter;

        public AlfaViewResponseConverter(ControlModelConverter controlConverter)
        {
            _controlConverter = controlConverter;
        }

        /// <summary>
        /// A view is its controls, converted with the view as their parent container, and the
        /// hint at its most severe data quality finding.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(AlfaViewModel presModel)
        {
            // A null Controls list is treated as empty, so the view gets a controls list in every
            // case.
            var result = new AlfaViewClientModel
            {
                ContainerId = presModel.Id,
                IsViewEmbedded = presModel.IsViewEmbedded,
                IsReadOnly = presModel.IsReadOnly,
                DataQualityHint = CreateDataQualityHintClientModel(presModel.DataQualityFindings),
                controls = await _controlConverter.ConvertControlsCollection(presModel.Controls ?? new List<MibeNor.Model.Response.AlfaControlModelBase>(), presModel.Id).ToListAsync()
            };

            yield return result;
        }

        /// <summary>
        /// No findings model gives no hint. Otherwise each value of the hint is read from the
        /// findings model: its severity, colours, first resolution view and object reference come
        /// from its methods, and the event name comes from its ServerEventTypeName.
        /// </summary>
        private static DataQualityHintClientModel CreateDataQualityHintClientModel(DataQualityFindingsModel dqfModel)
        {
            if (dqfModel is null)
            {
                return null;
            }

            return new DataQualityHintClientModel()
            {
                Hint = dqfModel.MaxSeverity(),
                ViewName = dqfModel.FirstFindingResolutionView(),
                BaseObjRef = dqfModel.FirstFindingObjectRef(),
                BgColor = dqfModel.BgColor(),
                Color = dqfModel.Color(),
                BorderColor = dqfModel.BorderColor(),
                ServerEventName = dqfModel.ServerEventTypeName,
            };
        }
    }
}
