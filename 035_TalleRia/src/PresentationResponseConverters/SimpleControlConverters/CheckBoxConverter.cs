/*
 * Maps a check box model onto a check box client model with caption, checked state, tab index and
 * a title attribute taken from the tooltip, then applies the shared common properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Models.ClientContentModels.SelectorControls;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class CheckBoxConverter
    {
        /// <summary>
        /// Typed as the common base, as SwitchConverter's result is its alternative for a check box.
        /// </summary>
        public static AlfaControlClientModelBase Convert(CheckBoxModel aModel)
        {
            AlfaCheckBoxControlClientModel client = new()
            {
                Options = new DxCheckBoxClientModel
                {
                    Text = aModel.Caption,
                    Value = aModel.Checked,
                    TabIndex = aModel.TabIndex,
                    ElementAttr = new Dictionary<string, string> { { "title", aModel.Tooltip } },
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
