/*
 * Converts a static text model into a label client model, then applies the shared control
 * properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class StaticTextConverter
    {
        public static AlfaStaticTextControlClientModel Convert(StaticTextModel aModel)
        {
            // The label shows Caption unless it is null, empty or whitespace, and otherwise Data.
            // For example, Caption "  " with Data "42" gives "42".
            AlfaStaticTextControlClientModel client = new()
            {
                Options = new DxLabelClientModel
                {
                    Label = string.IsNullOrWhiteSpace(aModel.Caption) ? aModel.Data : aModel.Caption,
                    ElementAttr = new Dictionary<string, string?> { { "title", aModel.Tooltip } },
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
