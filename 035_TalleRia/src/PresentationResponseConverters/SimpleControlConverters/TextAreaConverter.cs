/*
 * Maps a multi-line text input model onto a text area client model with its data, optional
 * placeholder, tab index and title attribute, then applies the shared common properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Models.ClientContentModels.SelectorControls;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class TextAreaConverter
    {
        public static TextAreaClientModel Convert(TextInputMultilineControlModel aModel)
        {
            TextAreaClientModel client = new()
            {
                Options = new DxTextAreaClientModel
                {
                    Value = aModel.Data,
                    Placeholder = aModel.UsePlaceHolder ? aModel.Placeholder : null,
                    TabIndex = aModel.TabIndex,
                    ElementAttr = new Dictionary<string, string> { { "title", aModel.Tooltip } },
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
