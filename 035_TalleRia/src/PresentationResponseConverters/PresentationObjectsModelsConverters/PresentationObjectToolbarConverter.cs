/*
 * Turns a toolbar presentation model into one client toolbar payload. Items are added in a fixed
 * order: caption text, right-side menu, hamburger menu, then the design-info HTML item. Each is
 * added only when its source is present, so the list can be empty. Both menus go through the
 * injected menu converter, and the design-info item is HTML rendered from a Razor view. The list
 * is wrapped in a toolbar model with the po_toolbar CSS class, then in a content model carrying
 * the container, parent view and presentation object ids, and yielded as the only result.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxMenu;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Support;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.AspNetCore.Http;
using System.Runtime.CompilerServices;

namespace TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters;
public class PresentationObjectToolbarConverter : IPresentationModelToClientModelConverter<PresentationObjectToolbarModel> {
    private readonly IModelElementConverter<MenuModel, MenuClientModel> _menuConverter;
    private readonly ViewToStringRenderer _viewRenderer;
    public PresentationObjectToolbarConverter(IModelElementConverter<MenuModel, MenuClientModel> menuConverter, ViewToStringRenderer viewRenderer) {
        _menuConverter = menuConverter;
        _viewRenderer = viewRenderer;
    }

    public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(PresentationObjectToolbarModel toolBar) {
        var toolbarItems = new List<ToolbarItemBaseClientModel>();
        // The caption sits at the start of the toolbar; a null or empty caption adds no item.
        if(!string.IsNullOrEmpty(toolBar.Caption))
            toolbarItems.Add(new ToolbarItemTextClientModel() {
                Location = "before",
                Text = toolBar.Caption
            });
        if(toolBar.RightSideMenu != null) {
            var clientItems = toolbarItems;
            // The right-side menu is kept on the toolbar itself and is never moved into the
            // overflow menu.
            ToolbarItemMenuClientModel toolbarMenu = new ToolbarItemMenuClientModel() {
                Location = "after",
                LocateInMenu = "never"
            };
            toolbarMenu.Options = await _menuConverter.ConvertAsync(toolBar.RightSideMenu);
            clientItems.Add(toolbarMenu);
        }
        if(toolBar.HamburgerMenu != null) {
            ToolbarItemMenuClientModel menuModel = new ToolbarItemMenuClientModel();
            menuModel.Location = "after";
            // The hamburger menu is always placed in the overflow menu, unlike the right-side
            // menu.
            menuModel.LocateInMenu = "always";
            menuModel.Options = await _menuConverter.ConvertAsync(toolBar.HamburgerMenu);
            // Set after conversion, this overrides whatever orientation the menu converter
            // produced, so only the hamburger menu's items stack vertically.
            menuModel.Options.Orientation = "vertical";
            toolbarItems.Add(menuModel);
        }
        if(!string.IsNullOrEmpty(toolBar.PresentationObjectDesignId)) {
            var clientItems = toolbarItems;
            clientItems.Add(await CreateDesignInfoModel(toolBar));
        }
        var toolbarMarkup = new ToolbarClientModel() {
            Items = toolbarItems,
            ElementAttr = new Dictionary<string, string>() { { "class", "po_toolbar" } }
        };
        AlfaPresentationToolbarContentClientModel result = new AlfaPresentationToolbarContentClientModel() {
            Content = toolbarMarkup,
            ContainerId = toolBar.Id,
            ParentViewId = toolBar.ParentViewId,
            PresentationObjectId = toolBar.PresentationObjectId
        };
        // When the model asks for no new markup, the result is flagged as an update rather than as
        // fresh content.
        if(!toolBar.CreateMarkup)
            result.IsUpdate = true;
        yield return result;
    }

    private async Task<ToolbarItemBaseClientModel> CreateDesignInfoModel(PresentationObjectToolbarModel toolBar) {
        // The whole toolbar model is handed to the view as its model, and clicks on the rendered
        // HTML raise the DesignInfo_Show event.
        string iconHtml = await _viewRenderer.RenderAsync("~/ControlViews/DesignInfoToolbarItemView.cshtml", toolBar, true);
        var result = new ToolbarItemHtmlClientModel() {
            Html = iconHtml,
            Location = "after",
            ClickedEventName = "DesignInfo_Show"
        };
        return result;
    }
}
