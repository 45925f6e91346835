/*
 * Builds the context-menu models that an explorer view sends to the client. Create picks between
 * two menus. One is a fixed menu with a single "open in new tab" entry. The other is a dynamic
 * placeholder that only names the server event the client raises to fetch its items.
 * CreateDynamicMenuItems and GenerateSubItems turn WebDesignerMenuItem trees into
 * ContextMenuItemModel trees, recursing through nested items. Each converted item raises
 * Explorer_MenuCmd and carries its command as a supplementary attribute. Picture icons are
 * resolved to gallery URLs through the shared runtime path manager.
 */
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Expand;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.ContextMenu;
using System.Collections.Generic;
using System.Drawing;

namespace PrideRen.NextGen.PresentationModelFactories
{
    /// <summary>
    /// Factory create context menu model(from server to client) 
    /// </summary>
    internal class ExplorerContextMenuFactory
    {
        /// <summary>
        /// Resolves gallery picture names and picture types to virtual URLs for menu item icons.
        /// </summary>
        private readonly IRuntimePathManager _runtimePathManager;
        public ExplorerContextMenuFactory(IRuntimePathManager runtimePathManager)
        {
            _runtimePathManager = runtimePathManager;
        }
        /// <summary>
        /// False gives a dynamic model whose items come later from a server round trip; true gives
        /// the fixed single-item menu.
        /// </summary>
        public MibeNor.Model.Response.AlfaControlModels.ContextMenuModel Create(bool bStandardMenu)
        {
            if (!bStandardMenu)
            {
                return CreateDynamicMenuModel();
            }
            else
            {
                return CreateStandardMenuModel();
            }

        }
        /// <summary>
        /// Items are yielded lazily, so conversion and path lookups run only when the caller
        /// enumerates the result.
        /// </summary>
        public IEnumerable<ContextMenuItemModel> CreateDynamicMenuItems(IEnumerable<WebDesignerMenuItem> src)
        {
            // Separator entries are never emitted themselves; this flag marks the next real item
            // instead. For example, [A, separator, separator, B] yields A and B, with only B
            // flagged, and a trailing separator is dropped.
            bool isSeparator = false;
            foreach(WebDesignerMenuItem item in src)
            {
                if(item.Separator)
                {
                    isSeparator = true;
                    continue;
                }
                // Only non-empty command and user string values are added; an empty dictionary is
                // sent as null rather than as an empty object.
                Dictionary<string, string> supplementaryAttributes = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(item.Command))
                {
                    supplementaryAttributes.Add("command", item.Command);
                }
                if (!string.IsNullOrEmpty(item.UserString))
                {
                    supplementaryAttributes.Add("userString", item.UserString);
                }
                // Optional flags are set to true or left null, never false. The icon comes from
                // Icon as a stock font class first, else from Picture as a gallery URL, else it is
                // null.
                yield return new ContextMenuItemModel()
                {
                    ShowSeparatorAbove = isSeparator ? true : null,
                    Caption = item.Caption,
                    Disabled = item.Enabled ? null : true,
                    Selectable = true,
                    Selected = item.Selected ? true : null,
                    SupplementaryAttributes = supplementaryAttributes.Count > 0 ? supplementaryAttributes : null,
                    ServerEventTypeName = PresentationEventType.Explorer_MenuCmd.ToString(),
                    Items = GenerateSubItems(item.Items),
                    Icon = !string.IsNullOrWhiteSpace(item.Icon) ?
                        new IconModel()
                        {
                            IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                            IconSource = item.Icon
                        } :
                        !string.IsNullOrWhiteSpace(item.Picture) ?
                        new IconModel()
                        {
                            IconSourceType = IconModel.IconSourceTypes.Url,
                            IconSource = _runtimePathManager.GetGalleryIconVirtualPath(
                                item.Picture,
                                item.PictureType)
                        } : null,
                };
                // Reset so that only the first item after a run of separators gets
                // ShowSeparatorAbove.
                isSeparator = false;
            }
        }

        /// <summary>
        /// A null list gives null and an empty list gives an empty list. Here separator entries
        /// stay as items with ShowSeparatorAbove set, icons come only from Picture, and the command
        /// attribute is always added, even when it is null.
        /// </summary>
        public List<ContextMenuItemModel> GenerateSubItems(List<WebDesignerMenuItem> items)
        {
            List<ContextMenuItemModel> ret = null;
            if (items != null)
            {
                ret = new List<ContextMenuItemModel>();
                if (items != null && items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        var ti = new ContextMenuItemModel()
                        {
                            ShowSeparatorAbove = item.Separator ? true : null,
                            Caption = item.Caption,
                            Disabled = item.Enabled ? null : true,
                            Icon = !string.IsNullOrEmpty(item.Picture) ?
                                new IconModel()
                                {
                                    IconSourceType = IconModel.IconSourceTypes.Url,
                                    IconSource = _runtimePathManager.GetGalleryIconVirtualPath(
                                        item.Picture,
                                        item.PictureType)
                                } : null,
                            Selectable = true,
                            Selected = item.Selected ? true : null,
                            ServerEventTypeName = PresentationEventType.Explorer_MenuCmd.ToString(),
                            SupplementaryAttributes = new Dictionary<string, string>()
                                {
                                    { "command", item.Command }
                                },
                            Items = GenerateSubItems(item.Items)
                        };
                        ret.Add(ti);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// One entry with a stock font icon that raises Explorer_OpenNodeObjectInNewTab; it carries
        /// no command attributes.
        /// </summary>
        private FixedContextMenuModel CreateStandardMenuModel()
        {
            return new FixedContextMenuModel()
            {
                Items = new[]
                {
                    new ContextMenuItemModel()
                    {
                        Caption = Tr.Translate("Open in new tab"),
                        Icon = new IconModel(){ IconSourceType = IconModel.IconSourceTypes.StockFontIcon, IconSource = "alfa alfa-icon-new-tab"},

                        ServerEventTypeName = PresentationEventType.Explorer_OpenNodeObjectInNewTab.ToString()
                    }
                }
            };
        }
        /// <summary>
        /// Carries no items, only the event name the client calls to request them.
        /// </summary>
        private DynamicContextMenuModel CreateDynamicMenuModel()
        {
            return new DynamicContextMenuModel()
            {
                GetMenuItemsServerEventName = PresentationEventType.Explorer_GetCntxMenu.ToString()
            };
        }
    }
}
