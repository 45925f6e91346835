/*
 * Converts server context menu models into client menu models. Convert attaches a target selector
 * and fills the data source according to the menu's kind. A fixed menu has its whole item tree
 * converted up front. A dynamic menu carries only the name of a server event.
 * ConvertDynamicContextMenuContentResponseModel turns item lists supplied for such menus into a
 * response tagged with the sender id. Every item at every depth gets its icon through the injected
 * IconSourceConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.ExplorerTree;
using TalleRia.Support;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.ContextMenu;

namespace TalleRia.PresentationResponseConverters
{
    public class ContextMenuConverter
    {
        /// <summary>
        /// Both ConvertMenuItems and GenerateItems use this converter. The constructor does not
        /// check it, so a null value fails only when the first item is converted.
        /// </summary>
        private readonly IconSourceConverter _sourceConverter;

        public ContextMenuConverter(IconSourceConverter sourceConverter)
        {
            _sourceConverter = sourceConverter;
        }

        /// <summary>
        /// Returns null when no model is given. Otherwise the selector is copied unchanged and may
        /// itself be null.
        /// </summary>
        public DxContextMenuClientModel Convert(ContextMenuModel? sourceModel, string? menuTargetSelector)
        {
            if (sourceModel == null)
                return null;
            var result = new DxContextMenuClientModel()
            {
                Target = menuTargetSelector
            };
            // Sets both DataSource and ItemsSourceType, which must always match the model's kind.
            CreateDataSource(sourceModel, result);
            return result;
        }
        
        public ExplorerConextMenuContentResponseClientModel ConvertDynamicContextMenuContentResponseModel(DynamicContextMenuContentModel src)
        {
            // A null Id becomes an empty Sender. ToArray runs the lazy item conversion at once,
            // and null Items give an empty array.
            var result = new ExplorerConextMenuContentResponseClientModel()
            {
                Sender = src.Id ?? string.Empty,
                Content = ConvertMenuItems(src.Items).ToArray()
            };
            return result;
        }

        private void CreateDataSource(ContextMenuModel sourceModel, DxContextMenuClientModel result)
        {
            switch (sourceModel)
            {
                case FixedContextMenuModel fixedModel:
                    result.DataSource = ConvertFixedModel(fixedModel);
                    result.ItemsSourceType = "Fixed";
                    break;
                case DynamicContextMenuModel dynamicModel:
                    result.DataSource = ConvertDynamicModel(dynamicModel);
                    result.ItemsSourceType = "Dynamic";
                    break;
                default:
                    // Any ContextMenuModel subtype other than fixed or dynamic ends up here.
                    throw new InvalidOperationException("Unknown context menu model type.");
            }
        }

        /// <summary>
        /// For a dynamic menu the data source is just the server event name string. It holds no
        /// items.
        /// </summary>
        private object? ConvertDynamicModel(DynamicContextMenuModel dynamicModel)
        {
            return dynamicModel.GetMenuItemsServerEventName;
        }

        private object? ConvertFixedModel(FixedContextMenuModel fixedModel)
        {
            var items = ConvertMenuItems(fixedModel.Items);
            // ToList materialises the lazy sequence so DataSource holds built items. A deferred
            // iterator would instead repeat the conversion on every enumeration.
            return items.ToList();
        }

        /// <summary>
        /// Converts the top level lazily with yield, and a null source gives an empty sequence.
        /// Nested levels are built eagerly by GenerateItems.
        /// </summary>
        private IEnumerable<DxMenuItemClientModel> ConvertMenuItems(IEnumerable<ContextMenuItemModel>? src)
        {
            if (src == null)
                yield break;

            foreach (var item in src)
            {
                // Items is never null here, because GenerateItems returns an empty list for an
                // item with no children.
                var clientItem = new DxMenuItemClientModel()
                {
                    BeginGroup = item.ShowSeparatorAbove,
                    Icon = _sourceConverter.Convert(item.Icon),
                    Text = item.Caption,
                    ServerEventType = item.ServerEventTypeName,
                    Visible = item.Visible,
                    Disabled = item.Disabled,
                    SupplementaryAttributes = item.SupplementaryAttributes != null
                        ? item.SupplementaryAttributes
                        : null,
                    Selectable = item.Selectable,
                    Selected = item.Selected,
                    Items = GenerateItems(item.Items)
                };
                yield return clientItem;
            }
        }

        /// <summary>
        /// Recurses once per nesting level and builds each level eagerly. It maps fields exactly as
        /// ConvertMenuItems does, so a change to one mapping must be copied to the other.
        /// </summary>
        private List<DxMenuItemClientModel> GenerateItems(IList<ContextMenuItemModel>? items)
        {
            List<DxMenuItemClientModel> clientMenuItems = new List<DxMenuItemClientModel>();
            if (items != null)
            {
                foreach (var item in items)
                {
                    var clientItem = new DxMenuItemClientModel()
                    {
                        BeginGroup = item.ShowSeparatorAbove,
                        Icon = _sourceConverter.Convert(item.Icon),
                        Text = item.Caption,
                        ServerEventType = item.ServerEventTypeName,
                        Visible = item.Visible,
                        Disabled = item.Disabled,
                        SupplementaryAttributes = item.SupplementaryAttributes != null
                            ? item.SupplementaryAttributes
                            : null,
                        Selectable = item.Selectable,
                        Selected = item.Selected,
                        Items = GenerateItems(item.Items)
                    };
                    clientMenuItems.Add(clientItem);
                }
            }

            return clientMenuItems;
        }
    }
}
