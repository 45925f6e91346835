/*
 * Turns a menu model into a horizontal client menu tree by mapping each item, recursively, to a
 * client item model. ConvertAsync starts the walk. The local functions FromMenuItemAsync and
 * GetMenusWithSubMenusAsync call each other for nested items and share two captured variables: one
 * separator object used as a marker, and a flag saying the next real item opens a group.
 * Separators are never emitted; they only set that flag, so items must be processed strictly in
 * order.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxMenu;
using TalleRia.Support;
using MibeNor.Model.Response;
using System;
using System.Buffers.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TalleRia.PresentationResponseConverters
{
    /// <summary>
    ///     модель представления-модель-элемента для меню
    /// </summary>
    public class MenuModelReponseConverter : IModelElementConverter<MenuModel, MenuClientModel>
    {
        /// <summary>
        /// сервис получения ссылки на иконку
        /// </summary>
        readonly IIconSourceUrlProvider _iconSourceUrlProvider;

        /// <summary>
        /// модель представления для получения стрингов в представлениях 
        /// </summary>
        readonly ViewToStringRenderer _viewRender;

        /// <summary>
        /// конструктор с сервисами
        /// </summary>
        /// <param name="iconSourceUrlProvider">сервис получения ссылки на иконку</param>
        /// <param name="viewRender">модель представления для получения стрингов в представлениях </param>
        public MenuModelReponseConverter(IIconSourceUrlProvider iconSourceUrlProvider, ViewToStringRenderer viewRender)
        {
            _iconSourceUrlProvider = iconSourceUrlProvider;
            _viewRender = viewRender;
        }
        /// <summary>
        /// выполнить преобразование модели представления для нативо клинет модел
        /// </summary>
        /// <param name="menuModel">модель меню</param>
        /// <returns></returns>
        public async Task<MenuClientModel> ConvertAsync( MenuModel menuModel)
        {
            // модел разделителя
            DxMenuItemClientModel separatorItemModel = new DxMenuItemClientModel();
            // начинать ли новую группу со следующего пункта
            bool startGroup = false;

            MenuClientModel result = new MenuClientModel()
            {
                Orientation = "horizontal",
                Items = menuModel.Items != null ? await GetMenusWithSubMenusAsync(menuModel.Items).ToArrayAsync() : null,
                Id = menuModel.Id,
                ElementAttr = menuModel.Items !=null && menuModel.Items.Any()? new Dictionary<string, string>() { { "data-id", menuModel.Items[0]?.CustomId  } } : null,
            };
            return await Task.FromResult(result);

            // построить модель для пункта меню
            async Task<DxMenuItemClientModel> FromMenuItemAsync(MenuItemModel item)
            {
                if (item.IsSeparator)
                {
                    startGroup = true;
                    return separatorItemModel;
                }
                // Overwrites the input item's ImageRelPath with the provider's URL, so the SVG
                // check and the rendered template below see the URL, not the relative path.
                item.ImageRelPath = _iconSourceUrlProvider.GetIconSourceUrl(item.ImageRelPath);
                var itemModel = new DxMenuItemClientModel
                {
                    BeginGroup = startGroup? true : null,
                    Caption = item.Caption,
                    Disabled = item.IsDisabled,
                    SenderId = item.OwnerId,
                    Icon = string.IsNullOrEmpty(item.ImageRelPath) ? (item.Icon?? "dlt") : item.ImageRelPath,
                    CloseMenuOnClick = null,
                    Id = item.Id,
                    SubmitView = item.IsSubmit ? true : null,
                    Tooltip = item.Tooltip,
                    CanDrag = item.CanDrag,
                    DragId = item.DragId,
                    DragRef = item.DragRef,
                    Command = item.Command,
                    Visible = item.Visible,
                    BriritorSelected = item.Selected,
                    
                };
                // Only an item that asks for SVG support and has an .svg path gets a template
                // rendered from the item itself; every other item has Icon set again, falling back
                // to its Icon name or an empty string.
                if (item.ShouldSupportSVG == true && !string.IsNullOrEmpty(item.ImageRelPath) && item.ImageRelPath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                    itemModel.Template = await _viewRender.RenderAsync("~/ControlViews/MenuItemSvgSupportTemplateView.cshtml", item);
                else
                    itemModel.Icon = string.IsNullOrEmpty(item.ImageRelPath) ? (item.Icon ?? "") : item.ImageRelPath;
                // Cleared before recursing so the first child does not inherit the group start.
                startGroup = false;
                var items = item.Items;
                if (items != null && items.Any())
                {
                    itemModel.Items = await GetMenusWithSubMenusAsync(items).ToArrayAsync();
                    // Cleared again because a separator at the end of the submenu would otherwise
                    // make the parent's next sibling start a group.
                    startGroup = false;
                }
                return itemModel;
            }

            // получить подпункты меню
            async IAsyncEnumerable<DxMenuItemClientModel> GetMenusWithSubMenusAsync(IEnumerable<MenuItemModel> menuItems)
            {
                foreach (var item in menuItems)
                {
                    var model = await FromMenuItemAsync(item);
                    if (model == separatorItemModel)
                    {
                        continue;
                    }
                    yield return model;
                }
            }
        }
    }
}
