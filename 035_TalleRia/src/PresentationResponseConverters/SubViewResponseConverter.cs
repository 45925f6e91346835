/*
 * Converts a sub-view presentation model into the client model for a popup. It renders the
 * sub-view template with the model, builds popup options with optional top and bottom menu
 * toolbars, and converts the inner view model through the injected view converter. Convert yields
 * one item and relies on CreateSubViewToolbarItems and AddToolbarItems for the menus.
 * GetPositionConfig is a static name-to-position mapping. ConvertCommandResponseModel is a
 * separate path that turns a popup-removal command into a client command.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxMenu;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Support;
using MibeNor.Model.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TalleRia.PresentationResponseConverters
{
    public class SubViewResponseConverter
    {
        private readonly IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaViewModel> _viewConverter;
        private readonly ViewToStringRenderer _viewRenderer;
        private readonly ViewCompositionState _compositionState;

        public SubViewResponseConverter(IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaViewModel> viewConverter,
            ViewToStringRenderer viewRenderer, ViewCompositionState compositionState )
        {
            _viewConverter = viewConverter;
            _viewRenderer = viewRenderer;
            _compositionState = compositionState;
        }

        /// <summary>
        /// Yields exactly one SubViewClientModel. As an async iterator, none of the rendering or
        /// conversion runs until the caller starts enumerating.
        /// </summary>
        public async IAsyncEnumerable<TalleRia.Models.ClientContentModels.AlfaControlClientModelBase> Convert(SubViewModel presModel)
        {
            var htmlTemplate = await _viewRenderer.RenderAsync("~/ControlViews/SubViewView.cshtml", presModel, true);

            var toolbarItems = await CreateSubViewToolbarItems(presModel);

            DxPopupClientModel popupOptions = new DxPopupClientModel()
            {
                Title = presModel.Caption,
                Width = presModel.Width,
                Height = string.IsNullOrWhiteSpace(presModel.Height) ? "100%" : presModel.Height,
                DragEnabled = true,
                ResizeEnabled = presModel.ResizeEnabled,
                Position = GetPositionConfig(presModel.Position),
                Shading = false,
                HideOnOutsideClick = presModel.ClickAway,
                ShowCloseButton = presModel.HasCloseButton,
                ToolbarItems = toolbarItems
            };

            // css class for popup 
            string cssClasses = string.IsNullOrEmpty(presModel.CssClass) ? "sub-view-popup" : $"{presModel.CssClass} sub-view-popup"; // always use subview-popup class.

            // The popup wrapper gets the combined class list, e.g. CssClass "wide" gives "wide
            // sub-view-popup".
            popupOptions.WrapperAttr = new Dictionary<string, string>
            {
                { "class", cssClasses }
         };

            var cdata = new SubViewClientModel()
            {
                ContentHtml = htmlTemplate,
                ContentScript = (AlfaViewClientModel)await  _viewConverter.Convert(presModel.ViewModel).FirstAsync(),
                Options = popupOptions,
                ContainerId = presModel.Id,
                CloseEventTypeName = presModel.CloseEventTypeName,
                ViewId = presModel.ViewModel.Id
            };

            yield return cdata;
        }
        /// <summary>
        /// Sets My and At to the same value for each known name. Matching is case-sensitive, so
        /// "center" in lower case falls to the default and gives "right top".
        /// </summary>
        public static DxPositionConfig GetPositionConfig(string position)
        {
            var configPosition = new DxPositionConfig();

            // A null or empty name returns the config with My and At untouched, unlike an unknown
            // name, which gets "right top".
            if (string.IsNullOrEmpty(position))
            {
                return configPosition;
            }

            switch (position)
            {
                case "RightBottom":
                    configPosition.My = "right bottom";
                    configPosition.At = "right bottom";
                    break;
                case "LeftTop":
                    configPosition.My = "left top";
                    configPosition.At = "left top";
                    break;
                case "LeftBottom":
                    configPosition.My = "left bottom";
                    configPosition.At = "left bottom";
                    break;
                case "Center":
                    configPosition.My = "center";
                    configPosition.At = "center";
                    break;
                // RightTop shares the default branch, so it and every unmatched name give "right
                // top".
                case "RightTop":
                default:
                    configPosition.My = "right top";
                    configPosition.At = "right top";
                    break;
            }

            return configPosition;
        }

        /// <summary>
        /// A null or empty list adds no menu for that side, so the result can be empty or hold one
        /// or two menus. When both are present, top comes first.
        /// </summary>
        private async Task<IList<ToolbarItemBaseClientModel>> CreateSubViewToolbarItems(SubViewModel presModel)
        {
            List<ToolbarItemBaseClientModel> toolbarItems = new List<ToolbarItemBaseClientModel>();

            //TOP TOOLBAR ITEMS
            if (presModel.TopToolbarItems != null && presModel.TopToolbarItems.Count > 0)
            {
                var toolbarMenu = new ToolbarItemMenuClientModel
                {
                    Toolbar = "top",
                    Location = "after"
                };

                await AddToolbarItems(toolbarMenu, presModel.TopToolbarItems);
                toolbarItems.Add(toolbarMenu);
            }

            //BOTTOM TOOLBAR ITEMS
            if (presModel.BottomToolbarItems != null && presModel.BottomToolbarItems.Count > 0)
            {
                var toolbarMenu = new ToolbarItemMenuClientModel
                {
                    Toolbar = "bottom",
                    Location = "before"
                };

                await AddToolbarItems(toolbarMenu, presModel.BottomToolbarItems);
                toolbarItems.Add(toolbarMenu);
            }

            return toolbarItems;
        }

        /// <summary>
        /// Replaces any existing Options with a new menu and appends one menu item per toolbar
        /// item, in list order.
        /// </summary>
        private async Task AddToolbarItems(ToolbarItemMenuClientModel tbMenuClientModel, IList<SubViewModel.SubviewToolbarItemModel> toolbarItems)
        {
            tbMenuClientModel.Options = new MenuClientModel();
            foreach (var item in toolbarItems)
            {
                var menuItem = new DxMenuItemClientModel
                {
                    Caption = item.Item.Caption,
                    SenderId = item.Item.Command,
                    ServerEventType = item.Item.EventType
                };

                // With the icon after the caption, the item gets a rendered HTML template and Icon
                // stays unset. Otherwise only Icon is set and nothing is rendered.
                if (item.Item.IsIconAfterCaption)
                {
                    menuItem.Template = await _viewRenderer.RenderAsync<MenuItemModel>("~/ControlViews/MenuItemIconOnRightTemplateView.cshtml", item.Item, true);
                }
                else
                {
                    menuItem.Icon = item.Item.Icon;
                }

                tbMenuClientModel.Options.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// Only RemovePopupModel is handled; it becomes a "remove-popup" command, with a null
        /// sender replaced by an empty string. Any other type, or null, throws
        /// InvalidOperationException naming the type or "(null)".
        /// </summary>
        public ControlDataBaseClientModel ConvertCommandResponseModel(ResponseModelPart model)
        {
            switch (model)
            {
                case RemovePopupModel rpm:
                    return new EditDialogCommandResponseClientModel
                    {
                        Sender = rpm.SenderId ?? string.Empty,
                        Command = "remove-popup",
                    };
                default:
                    string tname = model != null ? model.GetType().FullName : "(null)";
                    throw new InvalidOperationException("Unknown command response type: " + tname);
            }
        }
    }
}
