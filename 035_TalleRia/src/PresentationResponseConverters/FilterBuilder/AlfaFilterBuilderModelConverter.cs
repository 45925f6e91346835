/*
 * Turns a filter builder model into DevExtreme filter builder options: its fields, its current
 * filter value and its tooltip as a title attribute. The shared control properties are added last,
 * and one model is yielded.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response.AlfaControlModels;

namespace TalleRia.PresentationResponseConverters.FilterBuilder
{
    public class AlfaFilterBuilderModelConverter : IPresentationModelToClientModelConverter<FilterBuilderControlModel>
    {
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(FilterBuilderControlModel presModel)
        {
            // The options are written into the instance the constructor creates, so the new client
            // model must come with Options set. Null Fields give an empty field list.
            var result = new AlfaFilterBuilderClientModel();
            result.Options.Fields = (presModel.Fields ?? new List<FilterBuilderFieldModel>()).Select(field => new DxFilterBuilderFieldClientModel
            {
                Caption = field.Caption,
                DataField = field.DataField,
                DataType = field.DataType,
                DataSource = field.DataSource
            }).ToList();
            result.Options.Value = presModel.Value;
            result.Options.ElementAttr = new Dictionary<string, string> { { "title", presModel.Tooltip } };

            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
            await Task.CompletedTask;
            yield return result;
        }
    }
}
