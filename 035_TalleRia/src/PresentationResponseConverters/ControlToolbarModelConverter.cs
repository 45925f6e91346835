/*
 * Turns a toolbar presentation model into one client toolbar model. Each item is matched by its
 * runtime type: checkbox items become checkbox client items, and menu items without sub-items
 * become button items. Any other item is dropped without error. Positions are mapped to location
 * strings through the static `_posToLocation` table. Once the item list is built, `SetCommonProps`
 * copies the shared properties, and the single result is yielded; the method awaits nothing.
 */
using MibeNor.Model.Response.AlfaControlModels.ControlToolbar;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Support;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace TalleRia.PresentationResponseConverters
{
    public class ControlToolbarModelConverter
        : IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaControlModels.ControlToolbar.ControlToolbarModel>
    {
        /// <summary>
        /// Used only when a button item has an icon.
        /// </summary>
        private readonly IconSourceConverter _iconSourceConverter;

        public ControlToolbarModelConverter(IconSourceConverter iconSourceConverter)
        {
            _iconSourceConverter = iconSourceConverter;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(ControlToolbarModel presModel)
        {
            var resItems = new List<ToolbarItemBaseClientModel>();
            // A null `Items` collection is treated as empty, which yields a toolbar with no items.
            foreach (var item in presModel.Items ?? [])
            {
                switch (item)
                {
                    case CheckboxControlToolbarItem cbItem:
                        // The `Position` lookup throws `KeyNotFoundException` for any value other
                        // than the three keys in `_posToLocation`. `Value` maps `Checked` to true
                        // and `Unchecked` to false; any other enum value becomes null.
                        var checkBoxItem = new ToolbarItemCheckboxClientModel()
                        {
                            Name = cbItem.ID,
                            Location = _posToLocation[cbItem.Position],
                            Options = new DxCheckBoxClientModel()
                            {
                                Id = cbItem.ID,
                                Value = cbItem.Value switch
                                {
                                    CheckboxControlToolbarItem.CheckboxValue.Checked => true,
                                    CheckboxControlToolbarItem.CheckboxValue.Unchecked => false,
                                    _ => null
                                },
                                Text = cbItem.Caption
                            },
                            Visible = cbItem.IsVisible,
                        };
                        resItems.Add(checkBoxItem);
                        break;
                    // The pattern matches only when `MenuItem` is non-null. A menu item whose
                    // `MenuItem` is null matches no case and is left out of the toolbar.
                    case MenuControlToolbarItem menuItem when menuItem.MenuItem is { } menuItemInfo:
                        //We can make server toolbar disaplay only single-level menus
                        if (menuItemInfo.Items is null || menuItemInfo.Items.Count == 0)
                        {
                            // Only a menu with null or empty `Items` becomes a button; a menu with
                            // sub-items produces nothing. `ShowText` is false when `Caption` is
                            // null or empty. The icon is converted only if `Icon` is non-null, and
                            // `Enum.Parse` then requires `IconType` to name an `IconSourceTypes`
                            // member, or it throws. The disabled flag is set on both the outer
                            // item and its `Options`.
                            var buttonItem = new ToolbarItemButtonClientModel()
                            {
                                Name = menuItem.ID,
                                Location = _posToLocation[menuItem.Position],
                                ShowText = string.IsNullOrEmpty(menuItemInfo.Caption) ? false : true,
                                Options = new DxButtonClientModel()
                                {
                                    Id = menuItem.ID,
                                    ServerSidePresentationEventTypeName = menuItemInfo.EventType,
                                    Command = menuItemInfo.Command,
                                    Icon = menuItemInfo.Icon is null ? null : _iconSourceConverter.Convert(new() { IconSource = menuItemInfo.Icon, IconSourceType = System.Enum.Parse<MibeNor.Model.Response.IconModel.IconSourceTypes>(menuItemInfo.IconType) }),
                                    Text = menuItemInfo.Caption,
                                    Disabled = menuItemInfo.IsDisabled,
                                },
                                Visible = menuItem.IsVisible,
                                Disabled = menuItemInfo.IsDisabled
                            };
                            resItems.Add(buttonItem);
                        }
                        break;

                }
            }
            // Items keep the order of `presModel.Items`, minus any skipped entries.
            var result = new ToolbarClientModel()
            {
                OwnerID = presModel.OwnerID,
                Items = resItems,
            };
            // Common properties are applied to the finished model just before it is yielded.
            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);

            yield return result;
        }

        /// <summary>
        /// Left maps to "before", Right to "after" and Center to "center".
        /// </summary>
        private static readonly Dictionary<ControlToolbarItemPosition, string> _posToLocation = new Dictionary<ControlToolbarItemPosition, string>()
        {
            {ControlToolbarItemPosition.Left, "before" },
            {ControlToolbarItemPosition.Right, "after"},
            {ControlToolbarItemPosition.Center, "center"}
        };
    }
}
