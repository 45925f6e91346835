/*
 * Turns a masthead update model into a single client update aimed at the main toolbar container,
 * converting each command in order. A null command list yields an empty command array.
 * ConvertCommand maps notification-button state commands and throws for any other command type.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.MastheadUpdateCommands;
using MibeNor.Model.Response.Masthead;
using MibeNor.Model.Response.Masthead.UpdateCommands;

namespace TalleRia.PresentationResponseConverters
{
    public class MastheadUpdateResponseConverter : IPresentationModelToClientModelConverter<MastheadUpdateModel>
    {
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(MastheadUpdateModel presModel)
        {
            yield return new MastheadUpdateClientModel()
            {
                ContainerCssSelector = "#main_toolbar_div",
                Commands = (presModel.Commands ?? Array.Empty<MastheadUpdateCommandBase>()) .Select(ConvertCommand).ToArray()
            };
            await Task.CompletedTask;
        }

        MastheadUpdateCommandClientModelBase ConvertCommand(MastheadUpdateCommandBase cmdModel)
        {
            switch (cmdModel) 
            { 
                case MastheadCommandUpdateNotificationsButtonState updNotifBt: 
                    return new MastheadNotificationsButtonStateClientModel() { IsAddCssClass = updNotifBt.HasNewNotifications, HasNewItem = updNotifBt.HasNewItem }; 
            }
            // This is thrown while ToArray materializes the Select inside Convert's enumeration,
            // so one unknown command fails the whole update.
            throw new InvalidOperationException("Unlnown masthead update command model: " + cmdModel.GetType().FullName);
        }

    }
}
