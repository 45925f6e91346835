/*
 * Turns a words cloud graphics model into its client model: the control data is passed on as the
 * options, the graphics type is copied unchanged, and the shared control properties are added
 * last. Convert yields exactly one model.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.PresentationObjectsClientModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    public class AlfaWordsCloudGraphicsModelConverter : IPresentationModelToClientModelConverter<WordsCloudGraphicsModel>
    {
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(WordsCloudGraphicsModel presModel)
        {
            var result = new AlfaWordsCloudGraphicsClientModel
            {
                Options = presModel.ControlData,
                GraphicsType = presModel.GraphicsType
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
            // Completes at once, so the single result is yielded with no real waiting.
            await Task.CompletedTask;
            yield return result;
        }
    }
}
