/*
 * Turns a diagram designer dialog model into one client popup model. Convert renders the dialog
 * body from a Razor view, maps the dialog buttons to bottom toolbar buttons, sizes the popup from
 * the client window and embeds the designer model built by ConvertDesigner. ConvertDesigner takes
 * the first graph produced for the diagram, copies the designer flags, and then builds the left
 * and right action toolbars and the toolbox through ConvertActionToolbar and ConvertToolbox.
 * ConvertToolbox writes resolved icon URLs back onto the incoming toolbox item models.
 * ConvertCommandResponseModel separately maps a remove-popup response to a client command.
 */
using TalleRia.Models.ClientContentModels.Diagram;
using TalleRia.Models.ClientContentModels.DxMenu;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TalleRia.Models.ClientContentModels.DxToolbar;
using MibeNor.Configuration;
using TalleRia.Support;
using MibeNor.Model.Request;
using TalleRia.Models;
using TalleRia.Models.ClientContentModels;
using ClientContentModels = TalleRia.Models.ClientContentModels;

namespace TalleRia.PresentationResponseConverters
{
    public class DiagramDesignerDialogResponseConverter : IPresentationModelToClientModelConverter<DiagramDesignerDialogModel>
    {
        private readonly ViewToStringRenderer _viewRenderer;
        private readonly IClientMediaUnitProvider _unitProvider;
        private readonly IModelElementConverter<MenuModel, ClientContentModels.DxMenu.MenuClientModel> _menuConverter;
        private readonly IUrlHelper _urlHelper;
        /// <summary>
        /// Supplies the client window size that Convert uses for the popup dimensions.
        /// </summary>
        private readonly ViewCompositionState _compositionState;
        /// <summary>
        /// Produces the client graph for the designer; only its first result is used.
        /// </summary>
        private readonly DGraphResponseConverter _graphConverter;
        private readonly IIconSourceUrlProvider _iconUrlProvider;

        public DiagramDesignerDialogResponseConverter(
            ViewToStringRenderer viewRenderer,
            IClientMediaUnitProvider unitProvider,
            IModelElementConverter<MenuModel, ClientContentModels.DxMenu.MenuClientModel> menuConverter,
            ViewCompositionState compositionState,
            DGraphResponseConverter graphConverter,
            IUrlHelper urlHelper,
            IIconSourceUrlProvider iconUrlProvider
            )
        {
            this._viewRenderer = viewRenderer;
            this._unitProvider = unitProvider;
            this._menuConverter = menuConverter;
            this._compositionState = compositionState;
            this._urlHelper = urlHelper;
            this._graphConverter = graphConverter;
            this._iconUrlProvider = iconUrlProvider;
        }


        /// <summary>
        /// Yields exactly one client model. The body HTML is rendered before the popup options are
        /// assembled.
        /// </summary>
        public async IAsyncEnumerable<ClientContentModels.AlfaControlClientModelBase> Convert(DiagramDesignerDialogModel presModel)
        {
            var contentHtml = await this._viewRenderer.RenderAsync("~/ControlViews/DiagramDesignerDialogView.cshtml", presModel, partial: true);

            // With no buttons the toolbar array is empty. Each button's Result is both the command
            // and the suffix of its element id, so a Result of "ok" gives the id "_dd_ok".
            var buttonsToolbarItems = presModel.Buttons?.Select(dbtn=>new ToolbarItemButtonClientModel()
            {
                CssClass = "edt_btn",
                Location = "after",
                Toolbar = "bottom",
                Options = new DxButtonClientModel()
                {
                    Text=dbtn.Text,
                    Command = dbtn.Result,
                    IsPrimary = dbtn.IsDefault,
                    Id = "_dd_" + dbtn.Result,
                }
            }).ToArray() ?? [];


            // Falls back to 100 when no client media or window is known. Otherwise it uses the
            // window's inner size. Either value goes through the unit provider before reaching the
            // popup.
            var width = 100;
            var height = 100;
            var clWindow=this._compositionState.ClientMedia?.Window;
            if(clWindow!=null)
            {
                width=clWindow.InnerWidth;
                height=clWindow.InnerHeight;
            }
            // The popup is attached to the page body.
            var popupModel = new DxPopupClientModel()
            {
                Title = presModel.DialogCaption,
                Width = this._unitProvider.GetCssUnits(width),
                Height = this._unitProvider.GetCssUnits(height),
                ToolbarItems = buttonsToolbarItems,
                Container = "body",
                Position = new DxPositionConfig()
                {
                    Collision = "none fit"
                }
            };

            var dlgView = new DiagramDesignerDialogClientModel()
            {
                ContentHtml = contentHtml,
                ContentScript = await this.ConvertDesigner(presModel.DesignerModel),
                Options = popupModel,
            };
            // The container id and the view id are both the presentation model's id.
            dlgView.ContainerId = presModel.Id;
            dlgView.CrossClickEventName = presModel.CrossClickEventName;
            dlgView.ViewId = presModel.Id;
            yield return dlgView;
        }

        /// <summary>
        /// Tolerates a null designer: every copied field then becomes null and the null diagram is
        /// still passed to the graph converter.
        /// </summary>
        private async Task<DiagramDesignerClientModel> ConvertDesigner(DiagramDesignerModel designer)
        {
            var graph=await this._graphConverter.Convert(designer?.Diagram).FirstAsync();
            var result = new DiagramDesignerClientModel()
            {
                DiagramCaption = designer?.DiagramCaption,
                LastUpdateText = designer?.LastUpdateText,
                IdCounter = designer?.Diagram?.IdCounter,
                ContainerId = designer?.ContainerId,
                OverviewId = designer?.OverviewId,
                ContextMenuId = designer?.ContextMenuId,
                Diagram = graph,
                PresentationObjectId = designer?.Id,
                PasteAvailable = designer?.PasteAvailable,
                GenNetAvailable = designer?.GenNetAvailable,
                HasNewerVersion = designer?.HasNewerVersion,
            };

            // The left toolbar is placed "before" and may move items into the overflow menu
            // ("auto"). The right toolbar is placed "after" and never moves them.
            result.ActionToolbar = await this.ConvertActionToolbar(designer?.LeftToolbar, designer?.ActionToolbarId, "before", locateInMenu: "auto");
            // Derives the right toolbar's container id from the action toolbar id, so "tb1"
            // becomes "tb1_right". It is null when there is no action toolbar id.
            var rightToolbarId = designer?.ActionToolbarId != null ? designer.ActionToolbarId + "_right" : null;
            result.RightActionToolbar = await this.ConvertActionToolbar(designer?.RightToolbar, rightToolbarId, "after", locateInMenu: "never");
            result.Toolbox = await this.ConvertToolbox(designer?.Toolbox, designer?.ToolboxId);
            return result;
        }

        /// <summary>
        /// Always returns a list model, with an empty data source when the toolbox or its items are
        /// null.
        /// </summary>
        private async Task<DxListClientModel> ConvertToolbox(DiagramDesignerToolboxModel toolbox, string containerId)
        {
            var listItems = new List<DiagramDesignerToolboxItemClientModel>(toolbox?.Items?.Count ?? 0);
            string itemViewName = null;
            foreach(var itemModel in toolbox?.Items ?? [])
            {
                // Assigns the template path on the first item only; later items reuse it.
                itemViewName ??= "~/ControlViews/DiagramDesignerToolboxItemTemplateView.cshtml";
                // Overwrites the item's image path with the resolved URL before rendering. The
                // template and DragImage therefore both see the resolved URL, not the relative
                // path.
                itemModel.ImageRelPath=this._iconUrlProvider.GetIconSourceUrl(itemModel.ImageRelPath);
                // CreateSign is resolved only when present and stays null otherwise.
                itemModel.CreateSign=itemModel.CreateSign != null ? this._iconUrlProvider.GetIconSourceUrl(itemModel.CreateSign) : null;
                var itemTemplate = await this._viewRenderer.RenderAsync(itemViewName, itemModel, partial: true);


                // Separators become disabled list entries, so they cannot be picked.
                listItems.Add(new DiagramDesignerToolboxItemClientModel()
                {
                    Template = itemTemplate,
                    Disabled = itemModel.IsSeparator,
                    Key = itemModel.Id,
                    DragImage=itemModel.ImageRelPath,
                    Semantic=itemModel.Semantic,
                    ShapeSource= itemModel.ShapeSource,
                    Draggable=itemModel.Draggable,
                    UserLink=itemModel.UserLink
                });
            }

            var clientView=new DiagramDesignerToolboxClientModel()
            {
                SelectionMode = "none",
                DataSource = listItems,
                ContainerId = containerId,
                ShowSelectionControls = false
            };
            return clientView;
        }

        /// <summary>
        /// Returns null when the toolbar is null or no toolbar items are produced. In "auto" mode
        /// the menu is split into groups, each becoming its own toolbar item. Any other mode wraps
        /// the whole menu in one toolbar item.
        /// </summary>
        private async Task<TalleRia.Models.ClientContentModels.AlfaPresentationToolbarContentClientModel> ConvertActionToolbar(MenuModel toolbar,string containerId,string location,
            string locateInMenu)
        {
            var itemModels = new List<ToolbarItemBaseClientModel>();
            if(toolbar!=null)
            {
               
                if(locateInMenu=="auto")
                {
                    // Scratch menu reused to collect the current group. Clearing it after each
                    // flush starts the next group.
                    MenuModel tmpMenu=new MenuModel();
                    foreach (var itemModel in toolbar.Items)
                    {
                        // A separator or an item with subitems closes the current group and then
                        // opens the next one. For example, A, B, separator S, C, submenu M yields
                        // the groups [A,B], [S,C] and [M].
                        if (itemModel.IsSeparator || itemModel.Items.Count >0)
                        {
                            // Skips the flush when the group is empty, so a leading separator or
                            // submenu produces no empty toolbar item.
                            if (tmpMenu.Items.Count > 0)
                            {
                                ToolbarItemMenuClientModel menuToolbarItem = new ToolbarItemMenuClientModel();
                                menuToolbarItem.Location = location;
                                menuToolbarItem.LocateInMenu = locateInMenu;
                                menuToolbarItem.Options=await this._menuConverter.ConvertAsync(tmpMenu);
                                itemModels.Add(menuToolbarItem);
                                // The group has already been converted, so clearing only prepares
                                // the scratch menu for the next group.
                                tmpMenu.Items.Clear();
                            }
                            
                        }
                        tmpMenu.Items.Add(itemModel);
                    }
                    // Flushes the last group, which the loop leaves pending because a group is
                    // only closed when the next separator or submenu arrives.
                    if (tmpMenu.Items.Count > 0)
                    {
                        ToolbarItemMenuClientModel menuToolbarItem = new ToolbarItemMenuClientModel();
                        menuToolbarItem.Location = location;
                        menuToolbarItem.LocateInMenu = locateInMenu;
                        menuToolbarItem.Options = await this._menuConverter.ConvertAsync(tmpMenu);
                        itemModels.Add(menuToolbarItem);
                    }
                }
                else
                {
                    // Modes other than "auto" keep the menu intact as a single toolbar item.
                    ToolbarItemMenuClientModel menuToolbarItem = new ToolbarItemMenuClientModel();
                    menuToolbarItem.Location = location;
                    menuToolbarItem.LocateInMenu = locateInMenu;
                    menuToolbarItem.Options = await this._menuConverter.ConvertAsync(toolbar);
                    itemModels.Add(menuToolbarItem);
                }
                 
            }
            
            // Stays null when nothing was produced, which signals the caller that there is no
            // toolbar to show.
            AlfaPresentationToolbarContentClientModel result = null;
            if (itemModels.Count > 0)
            {
                var toolbarContent=new ToolbarClientModel()
                {
                    Items = itemModels,
                    ElementAttr=new Dictionary<string, string>()
                    {
                        ["class"] = "po_toolbar",
                    }
                };

                result = new AlfaPresentationToolbarContentClientModel()
                {
                    Content = toolbarContent,
                    ContainerId= containerId
                };
            }

            return result;
        }

        /// <summary>
        /// Only RemovePopupModel is handled; a null SenderId becomes an empty string in the
        /// "remove-popup" command.
        /// </summary>
        public ControlDataBaseClientModel ConvertCommandResponseModel(ResponseModelPart model)
        {
            switch(model)
            {
                case RemovePopupModel rpm:
                    {
                        return new EditDialogCommandResponseClientModel()
                        {
                            Sender = rpm.SenderId ?? string.Empty,
                            Command = "remove-popup"
                        };
                    }
                default:
                    // Any other type, including null, throws, with the type name or "(null)" in
                    // the message.
                    throw new InvalidOperationException("Unknown Editor Dialog Command response type: " + (model?.GetType().FullName ?? "(null)"));

            }
            
        }
    }
}
