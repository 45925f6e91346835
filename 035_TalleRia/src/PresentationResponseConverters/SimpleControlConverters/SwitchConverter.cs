/*
 * Converts a check box model into a switch client model whose value is the box's checked state,
 * with the on and off texts empty and the tooltip as the title attribute. It then applies the
 * shared control properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class SwitchConverter
    {
        public static AlfaSwitchControlClientModel Convert(CheckBoxModel aModel)
        {
            // TabIndex 0 keeps the switch reachable with the Tab key, as in the other converters.
            AlfaSwitchControlClientModel client = new()
            {
                Options = new DxSwitchClientModel
                {
                    SwitchedOnText = "",
                    SwitchedOffText = "",
                    Value = aModel.Checked,
                    TabIndex = 0,
                    ElementAttr = new Dictionary<string, string?> { { "title", aModel.Tooltip} },
                }
            };

            if (aModel.DisableSwitchOnOffTexts)
            {
                client.Options.SwitchedOffText = "";
                client.Options.SwitchedOnText = "";
            }
            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
