/*
 * Maps a toolbar state model into its client form. Each menu item state is converted one to one,
 * and the toolbar, presentation object and parent view ids are kept so the client can locate the
 * toolbar the states apply to.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Support;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;

namespace TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters;
public class PresentationObjectToolbarStateConverter {
    private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

    public PresentationObjectToolbarStateConverter(IIconSourceUrlProvider iconSourceUrlProvider) {
        _iconSourceUrlProvider = iconSourceUrlProvider;
    }

    public AlfaPresentationToolbarStateClientModel Convert(PresentationObjectToolbarStateModel poModel) {
        // A null menu state list becomes an empty array, so Items is never null in the result.
        var menuState = poModel.MenuState != null ? poModel.MenuState.Select(ConvertMenuItemState).ToArray() : Array.Empty<MenuItemStateClientModel>();
        AlfaPresentationToolbarStateClientModel result = new AlfaPresentationToolbarStateClientModel() {
            PresentationToolbarId = poModel.PresentationToolbarId,
            PresentationObjectId = poModel.PresentationObjectId,
            ParentViewId = poModel.ParentViewId,
            Items = menuState
        };
        return result;
    }

    private MenuItemStateClientModel ConvertMenuItemState(MenuItemStateModel menuItemState) {
        MenuItemStateClientModel result = new MenuItemStateClientModel() {
            Path = menuItemState.Path,
            BriritorSelected = menuItemState.Selected,
            Visible = menuItemState.Visible,
            Disabled = menuItemState.IsDisabled,
            Icon = !string.IsNullOrEmpty(menuItemState.ImageRelPath) ? _iconSourceUrlProvider.GetIconSourceUrl(menuItemState.ImageRelPath) : menuItemState.Icon
        };
        return result;
    }
}
