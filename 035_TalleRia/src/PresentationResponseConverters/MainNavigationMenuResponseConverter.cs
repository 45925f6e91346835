/*
 * Turns a navigation menu model into the client-side options for a resizable tree-view navigation
 * panel with a product logo and a search box. Convert builds the panel and converts every
 * top-level menu item through CreateNavClientItem. That method resolves icon paths, renders an
 * HTML template for each item and builds each item's context menu through
 * CreateMenuItemContextMenu and ConvertMenuItem. Icon paths go through the shared icon URL
 * provider, and the logo is handed to the injected logo converter. Convert is an async stream that
 * yields exactly one model.
 */
using System.Drawing;
using DevExtreme.AspNet.Mvc;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxMenu;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Support;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace TalleRia.PresentationResponseConverters {

    public class MainNavigationMenuResponseConverter : IPresentationModelToClientModelConverter<MainNavigationMenuModel> {

        #region Constructor / fields

        /// <summary>
        /// Resolves icon references to URLs. It is used for the collapse icon, for navigation item
        /// icons that contain a slash and for every non-empty context-menu image path.
        /// </summary>
        private IIconSourceUrlProvider _iconSourceUrlProvider;
        /// <summary>
        /// Renders the per-item Razor template to an HTML string.
        /// </summary>
        private readonly ViewToStringRenderer _viewRender;
        /// <summary>
        /// Produces the logo options that Convert awaits.
        /// </summary>
        private readonly IModelElementConverter<ProductLogoModel, AlfaProductLogoClientModel> _logoConverter;



        public MainNavigationMenuResponseConverter(IActionContextAccessor actionContextAccessor, IIconSourceUrlProvider iconSourceUrlProvider,
                                                    IModelElementConverter<ProductLogoModel, AlfaProductLogoClientModel> logoConverter, 
                                                    ViewToStringRenderer viewRender) {
            _iconSourceUrlProvider = iconSourceUrlProvider;
            _logoConverter = logoConverter;
            _viewRender = viewRender;
        }
        #endregion
        #region ConvertNavMenuItem()

        /// <summary>
        /// Конвертирует модель MainNavigationMenuModel в MainNavigationMenuClientModel
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(MainNavigationMenuModel navMenuModel) {
            // A menu with no items becomes an empty tree rather than a null list. Menu itself is
            // read without a check, so it must be set.
            var items = navMenuModel.Menu.Items ?? new List<MenuItemModel>();
            var navigationMenu = new MainNavigationMenuClientModel {
                ContainerId = "LeftNavMenuDiv",
                Items = [.. items.Select(i => CreateNavClientItem(i).Result)],
                Resizable = new AlfaResizableControlClientModel {
                    ContainerId = "LeftNavMenuDiv",
                    Options = new DxResizableClientModel {
                        Handles = navMenuModel.ResizableHandleLocation == "right" ? ResizeHandle.Right : ResizeHandle.Left,
                        MinWidth = 200
                    }
                },
                GetClientStateEventName = navMenuModel.GetClientStateEventName,
                SaveClientStateEventName = navMenuModel.SaveClientStateEventName,
                LeftNavCollapseIconPath = _iconSourceUrlProvider.GetIconSourceUrl(navMenuModel.LeftNavCollapseIconPath),
                ProductLogoOptions = await _logoConverter.ConvertAsync(navMenuModel.ProductLogo),
                TreeViewOptions = new DxTreeViewClientModel { //https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/
                    DisplayExpr = "caption", //https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/displayExpr/
                    ExpandEvent = "click", //https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/expandEvent/
                    SelectByClick = true, // https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/selectByClick/
                    SelectionMode = SelectionMode.Single, // https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/selectionMode/
                    SearchEnabled = true, // https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/searchEnabled/
                    ExpandedExpr = "isExpanded", // https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/expandedExpr/
                    SelectedExpr = "isSelected", // https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/selectedExpr/
                    NoDataText = navMenuModel.NoDataText, // https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/noDataText/
                    SearchTimeout = 1000, // https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeView/Configuration/searchTimeout/
                    SearchEditorOptions = new DxTextBoxClientModel {
                        Placeholder = navMenuModel.SearchPlaceholder,
                        Buttons = [
                            new DxSelectBoxButtonClientModel {
                                // The text-style search button is disabled, so it shows the search
                                // icon before the input but cannot be clicked.
                                Location = "before",
                                Name = "searchIcon",
                                Options = new DxButtonClientModel
                                {
                                    Icon = navMenuModel.SearchIconPath,
                                    StylingMode = ButtonStylingMode.Text,
                                    Disabled = true
                                }
                            }
                        ]
                    }
                },
            };
            
            // The stream holds exactly one element, so callers that enumerate it get the whole
            // panel as a single model.
            yield return navigationMenu;
        }

        /// <summary>
        /// Converts one menu item and, recursively, its children. A value in ImageRelPath or Icon
        /// that contains a slash is treated as a path and replaced in the source model with the
        /// provider's URL, so the template rendered below sees resolved URLs. Values without a
        /// slash pass through unchanged.
        /// </summary>
        private async Task<MainNavigationMenuItemClientModel> CreateNavClientItem(MenuItemModel menuItem) {
            if (menuItem.ImageRelPath != null && menuItem.ImageRelPath.Contains("/")) {
                menuItem.ImageRelPath = _iconSourceUrlProvider.GetIconSourceUrl(menuItem.ImageRelPath);
            }
            if (menuItem.Icon != null && menuItem.Icon.Contains("/")) {
                menuItem.Icon = _iconSourceUrlProvider.GetIconSourceUrl(menuItem.Icon);
            }
            // Null children stay null on the client item, while an empty child list gives an empty
            // array.
            var items = menuItem.Items?.Select(i => CreateNavClientItem(i).Result).ToArray();

            // ImageRelPath wins over Icon when both are set. IconColor becomes an HTML color
            // string: for example, Color.FromArgb(255, 0, 0) gives "#FF0000", and a missing color
            // stays null.
            var navMenuItem = new MainNavigationMenuItemClientModel() {
                Caption = menuItem.Caption,
                Command = menuItem.Command,
                Id = menuItem.Id,
                Tooltip = menuItem.Tooltip,
                Icon = !string.IsNullOrEmpty(menuItem.ImageRelPath) ? menuItem.ImageRelPath : menuItem.Icon,
                IconColor = !menuItem.IconColor.HasValue ? null : ColorTranslator.ToHtml(menuItem.IconColor.Value),
                IconType = menuItem.IconType,
                Items = items,
                Template = await _viewRender.RenderAsync("~/ControlViews/MainNavigationMenuItemTemplateView.cshtml", menuItem, true),
                ContextMenuOptions = CreateMenuItemContextMenu(menuItem.ContextMenu),
                CanDrag = menuItem.CanDrag,
                DragRef = menuItem.DragRef,
                DragId = menuItem.DragId,
                IsExpanded = menuItem.IsExpanded,
                IsSelected = menuItem.IsSelected
            };
            // An item with no caption is styled as a separator, and an item with a command is
            // styled as a link. Both classes are appended with a comma, so an item with no caption
            // but a command ends as "separator-item,alfa-link" when CssClass starts blank.
            if (string.IsNullOrEmpty(menuItem.Caption))
                navMenuItem.CssClass = string.IsNullOrWhiteSpace(navMenuItem.CssClass) ? $"separator-item" : $"{navMenuItem.CssClass },separator-item";
            if (!string.IsNullOrEmpty(menuItem.Command))
                navMenuItem.CssClass = string.IsNullOrWhiteSpace(navMenuItem.CssClass) ? $"alfa-link" : $"{navMenuItem.CssClass},alfa-link";
            return navMenuItem;
        }

        /// <summary>
        /// Builds a vertical context menu. The menu passed in must be non-null. When it has no
        /// items, the result's Items keeps its default instead of being set to an empty list.
        /// </summary>
        private MenuClientModel CreateMenuItemContextMenu(MenuModel menu) {
            MenuClientModel result = new MenuClientModel();
            result = new MenuClientModel {
                Orientation = "vertical",
            };
            if (menu.Items != null && menu.Items.Count > 0) {
                result.Items = menu.Items.Select(mi => ConvertMenuItem(mi)).ToList();
            }
            return result;
        }

        /// <summary>
        /// Recursively converts a context-menu item. Unlike the navigation items, any non-empty
        /// ImageRelPath goes through the provider whether or not it has a slash, and the source
        /// model is not modified.
        /// </summary>
        private DxMenuItemClientModel ConvertMenuItem(MenuItemModel anItem) {
            var menuItem = new DxMenuItemClientModel() {
                Caption = anItem.Caption,
                ServerEventType = anItem.EventType,
                Command = anItem.Command,
                Icon = !string.IsNullOrEmpty(anItem.ImageRelPath) ? _iconSourceUrlProvider.GetIconSourceUrl(anItem.ImageRelPath) : anItem.Icon,
                Disabled = anItem.IsDisabled,
                SenderId = anItem.OwnerId,
                Id = anItem.Id,
                DragRef = anItem.DragRef,
                DragId = anItem.DragId
            };
            // Leaf items leave Items unset, so the client shows no submenu for them.
            if (anItem.Items != null && anItem.Items.Count > 0) {
                menuItem.Items = anItem.Items.Select(i => ConvertMenuItem(i)).ToList();
            }
            return menuItem;
        }
        #endregion
    }
}
