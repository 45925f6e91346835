/*
 * Maps a single-line text input model onto a text box client model with value, optional
 * placeholder, tooltip, tab index and clear-button flag, then applies the shared common
 * properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Models.ClientContentModels.SelectorControls;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class TextInputConverter
    {
        public static AlfaTextInputControlClientModel Convert(TextInputControlModel aModel)
        {
            AlfaTextInputControlClientModel client = new()
            {
                Options = new DxTextBoxClientModel
                {
                    Value = aModel.Data,
                    Placeholder = aModel.UsePlaceHolder ? aModel.Placeholder : null,
                    Hint = aModel.Tooltip,
                    TabIndex = aModel.TabIndex,
                    ShowClearButton = aModel.ShowClearButton,
                    ElementAttr = new Dictionary<string, string> { { "title", aModel.Tooltip } },
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
