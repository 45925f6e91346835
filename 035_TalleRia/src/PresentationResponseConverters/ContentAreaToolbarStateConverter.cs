/*
 * Turns a content-area toolbar state from the response model into the client model by mapping each
 * menu item state in order. An item's icon becomes a URL from the injected provider when it has a
 * relative image path, and otherwise keeps the item's own Icon value.
 */
using System.Linq;
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using MibeNor.Model.Response.AlfaControlModels;

namespace TalleRia.PresentationResponseConverters
{
    public class ContentAreaToolbarStateConverter
    {
        private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

        public ContentAreaToolbarStateConverter(IIconSourceUrlProvider iconSourceUrlProvider)
        {
            _iconSourceUrlProvider = iconSourceUrlProvider;
        }

        public AlfaContentAreaToolbarStateClientModel Convert(ConenteAreaToolbarStateModel poModel)
        {
            // A null MenuState yields an empty Items array rather than null.
            var menuItemState =
                poModel.MenuState != null
                ? poModel.MenuState.Select(item=> ConvertMenuItemState(item)).ToArray()
                : [];

            var result = new AlfaContentAreaToolbarStateClientModel
            {
                Items = menuItemState
            };

            // Copies ContentAreaPageToolbarId, which the initializer above does not assign.
            result.PresentationToolbarId = result.ContentAreaPageToolbarId;

            return result;
        }

        private MenuItemStateClientModel ConvertMenuItemState(MibeNor.Model.Response.MenuItemStateModel menuItemState)
        {
            // An ImageRelPath of null or "" falls back to menuItemState.Icon, and any other value
            // goes through GetIconSourceUrl.
            return new MenuItemStateClientModel
            {
                Path = menuItemState.Path, 
                BriritorSelected = menuItemState.Selected,
                Visible = menuItemState.Visible,
                Disabled = menuItemState.IsDisabled, 
                Id = menuItemState.Id,
                Icon = !string.IsNullOrEmpty(menuItemState.ImageRelPath) ? _iconSourceUrlProvider.GetIconSourceUrl(menuItemState.ImageRelPath) : menuItemState.Icon
            };
        }
    }
}
