/*
 * Maps a button model onto a button client model carrying caption, tooltip, tab index, default
 * flag, disabled state, a client-side action and a server event name, then applies the shared
 * common properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class ButtonConverter
    {
        public static AlfaButtonControlClientModel Convert(ButtonModel aModel)
        {
            AlfaButtonControlClientModel client = new()
            {
                Options = new DxButtonClientModel
                {
                    Text = aModel.Caption,
                    Hint = aModel.Tooltip,
                    TabIndex = aModel.TabIndex,
                    IsDefault = aModel.IsDefaultButton,
                    ClientSideAction = aModel.ClientSideAction,
                    ServerSidePresentationEventTypeName = aModel.CommandServerEventName,
                    Disabled = aModel.Disabled,
                    ElementAttr = new Dictionary<string, string> { { "title", aModel.Tooltip } },
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
