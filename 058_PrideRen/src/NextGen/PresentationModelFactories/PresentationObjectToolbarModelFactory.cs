/*
 * Builds the client toolbar for a presentation object: a menu of main-toolbar buttons, an optional
 * overflow menu, and a separate state model with each button's disabled, visible and checked flags
 * keyed by menu path. DoCreate and CreateToolbarState both start from GetButtonGroups, which
 * filters the left-menu buttons and sorts them by location. CreateMenuItem converts each button
 * recursively, resolves its icon and applies state through the nested MenuItemStateCreator, which
 * derives every element id from the presentation object id. CreateMenuItem also writes Picture,
 * Hint and Visible back onto some buttons, so the state built afterwards reads those updated
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore.Infrastructure;
using MibeNor.Model.Configuration;
using PrideRen.Infrastructure;
using QuanoLix;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using AlfaCore;
using PrideRen.DataWorkbench;
using Microsoft.Extensions.Options;

namespace PrideRen.NextGen.PresentationModelFactories
{
    public class PresentationObjectToolbarModelFactory : BasePresentationFactory
    {
        private readonly IRuntimePathManager _pathManager;
        /// <summary>
        /// True only in Development runtime mode; DoCreate then emits a design id for the toolbar.
        /// </summary>
        private readonly bool _createDesignTimeElements;

        private AlfaIconType _buttonIconType;

        public PresentationObjectToolbarModelFactory(IRuntimePathManager pathManager, IOptions<BriritorRuntimeOptions> runtimeOptions, IAlfaPresentationManagerAccessor pmAccessor) : base(pmAccessor)
        {
            _pathManager = pathManager;
            _createDesignTimeElements = runtimeOptions.Value.ApplicationRuntimeMode == RuntimeMode.Development;
        }

        /// <summary>
        /// Returns null when the object has no toolbar. The main-toolbar items go into
        /// RightSideMenu, and that menu model is created even when its item list is null. A
        /// hamburger menu exists only when at least one overflow item remains after filtering.
        /// </summary>
        public PresentationObjectToolbarModel? DoCreate(AlfaPresentationObject presentationObject, AlfaIconType iconType = AlfaIconType.AlfaicD8, bool bWithoutView = false)
       {
            if (!presentationObject.HasToolBar)
            {
                return null;
            }

            _buttonIconType = iconType;
            MenuItemStateCreator stateCreator = new(_pathManager, presentationObject);

            MenuModel? leftSideMenuModel = null;
            MenuModel? hamburgerMenuModel = null;
            var (leftSideItems, dotsSideItems) = GetButtonGroups(presentationObject, stateCreator);
            
            leftSideMenuModel = new MenuModel
            {
                Items = leftSideItems,
                Id = stateCreator.LeftMenuId
            };

            if (dotsSideItems != null)
            {
                hamburgerMenuModel = new MenuModel
                {
                    Items = dotsSideItems,
                    Id = stateCreator.HamburgerMenuId
                };
            }

            return new PresentationObjectToolbarModel
            {
                Caption = presentationObject.ToolbarCaption,
                PresentationObjectDesignId = _createDesignTimeElements && !bWithoutView ? $"[{presentationObject.Name.CleanInvalidXmlChars()}]" : null,
                Id = stateCreator.ToolbarId,
                RightSideMenu = leftSideMenuModel,
                HamburgerMenu = hamburgerMenuModel,
                ParentViewId = presentationObject.View.Id,
                PresentationObjectId = presentationObject.Id,
                WithoutView = bWithoutView
            };
        }

        /// <summary>
        /// Create and CreateForContentItem differ only in bWithoutView, which drops the design id
        /// and sets WithoutView on the model.
        /// </summary>
        public PresentationObjectToolbarModel? Create(AlfaPresentationObject presentationObject, AlfaIconType iconType = AlfaIconType.AlfaicD8) =>
          DoCreate(presentationObject, iconType, false);

        public PresentationObjectToolbarModel? CreateForContentItem(AlfaPresentationObject presentationObject, AlfaIconType iconType = AlfaIconType.AlfaicD8) =>
          DoCreate(presentationObject, iconType, true);

        /// <summary>
        /// Converts the given buttons without the location split or the top-level visibility
        /// filter; CreateMenuItem still drops hidden sub-buttons.
        /// </summary>
        public IList<MenuItemModel> CreateItemsModels(AlfaPresentationObject po, List<AlfaButton> buttons, AlfaIconType iconType = AlfaIconType.AlfaicD8)
        {
            _buttonIconType = iconType;
            MenuItemStateCreator stateCreator = new(_pathManager, po);

            var menuItems = buttons.Select(b => CreateMenuItem(b, stateCreator, po)).ToArray();
            return menuItems;
        }

        private (IList<MenuItemModel> LeftSide, IList<MenuItemModel>? DotsSide) GetButtonGroups(AlfaPresentationObject po, MenuItemStateCreator stateCreator)
        {
            var leftSideButtons = AlfaPresentationObject.GetLeftMenuButtons(po);
            // Hidden buttons are dropped, but a ShowGlobalFilter button stays even when it is not
            // visible.
            leftSideButtons.RemoveAll(btn => !btn.Visible && btn.Operation != ButtonOperation.ShowGlobalFilter);

            IList<MenuItemModel>? leftSideItems = null;
            IList<MenuItemModel>? dotsSideItems = null;

            if (leftSideButtons.Count > 0)
            {
                // Buttons with location Both or MainToolbar become main items and MoreGroup
                // buttons become overflow items; a button with any other location lands in neither
                // group.
                leftSideItems = leftSideButtons
                   .Where(b => b.Location == ButtonLocation.Both || b.Location == ButtonLocation.MainToolbar)
                   .Select(b => CreateMenuItem(b, stateCreator, po))
                   .ToArray();

                dotsSideItems = leftSideButtons
                    .Where(b => b.Location == ButtonLocation.MoreGroup)
                    .Select(b => CreateMenuItem(b, stateCreator, po))
                    .ToArray();

                // When the view is embedded in a content area, main items lose their captions so
                // only their icons show.
                var hostingInContentArea = po.View.HostingContentArea != null && po.View.HostingContentAreaItemType != AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                // An empty group becomes null, so callers test for null rather than for count; for
                // instance, if every button is MoreGroup, the main group is null and the overflow
                // group holds them all.
                if (leftSideItems.Count == 0)
                {
                    leftSideItems = null;
                }
                else if (hostingInContentArea)
                {
                    leftSideItems.DoForEach(item => item.Caption = string.Empty);
                }

                if (dotsSideItems.Count == 0)
                {
                    dotsSideItems = null;
                }
            }

            return new(leftSideItems, dotsSideItems);
        }

        /// <summary>
        /// A null right-button list yields an empty sequence.
        /// </summary>
        private IEnumerable<AlfaButton> GetRightMenuButtons(AlfaPresentationObject po) =>
            po.ToolbarRightButtos?.AsEnumerable()
            ?? Enumerable.Empty<AlfaButton>();

        /// <summary>
        /// Without a toolbar, returns only the view and presentation object ids, with no toolbar id
        /// or menu state.
        /// </summary>
        public PresentationObjectToolbarStateModel CreateToolbarState(
          AlfaPresentationObject presentationObject)
        {
            if (!presentationObject.HasToolBar)
            {
                return new PresentationObjectToolbarStateModel
                {
                    ParentViewId = presentationObject.View.Id,
                    PresentationObjectId = presentationObject.Id
                };
            }

            MenuItemStateCreator stateCreator = new(_pathManager, presentationObject);
            // The groups are rebuilt only to learn which buttons ended up in the overflow menu.
            var (_, dotsSide) = GetButtonGroups(presentationObject, stateCreator);
            IList<MenuItemModel>? threeDotItems = dotsSide;
            
            // This walks the unfiltered left-menu buttons, so hidden ones still get a state entry.
            // A button is rooted at the hamburger id when its id matches a top-level overflow item
            // or any nested item; otherwise it is rooted at the left menu id.
            IList<MenuItemStateModel> menuState =
                [
                    .. AlfaPresentationObject.GetLeftMenuButtons(presentationObject).SelectMany(b =>
                    {
                        bool found = false;
                        if (threeDotItems != null)
                            foreach (var it in threeDotItems)
                            {
                                if (b.Id.Equals(it.Id))
                                {
                                    found = true;
                                    break;
                                }
                                if (it.Items != null && FindInMenuItem(it.Items, b.Id) != null)
                                    found = true;
                            }

                        if (found)
                            return GetMenuItemState([stateCreator.HamburgerMenuId], b);
                        return GetMenuItemState([stateCreator.LeftMenuId], b);
                    }),
                    .. GetRightMenuButtons(presentationObject).SelectMany(b => GetMenuItemState([stateCreator.RightMenuId], b)),
                ];

            // The drill-through button's Picture was set by CreateMenuItem to the applied or plain
            // filter icon, and it is copied onto the matching state entry, matched by id ignoring
            // case.
            var anDWBFilterButton = presentationObject.Buttons.Find(item => item.Operation == ButtonOperation.AnalyticalDrillThrough);

            if (anDWBFilterButton != null)
            {
                var menuItem = menuState.First(item => string.Equals(item.Id, anDWBFilterButton.Id, StringComparison.OrdinalIgnoreCase));
                if (menuItem != null)
                {
                    menuItem.Icon = anDWBFilterButton.Picture;
                }
            }

            return new PresentationObjectToolbarStateModel
            {
                ParentViewId = presentationObject.View.Id,
                PresentationObjectId = presentationObject.Id,
                PresentationToolbarId = stateCreator.ToolbarId,
                MenuState = menuState
            };


            // Yields the button's own state first, then its sub-buttons depth-first. For example,
            // button B with child C under the left menu of object X gives paths [X_ptb_left, B]
            // and then [X_ptb_left, B, C]. Unlike CreateMenuItem, it does not skip hidden
            // children.
            IEnumerable<MenuItemStateModel> GetMenuItemState(string[] currentPath, AlfaButton currentButton)
            {
                yield return new MenuItemStateModel { Path = [.. currentPath, currentButton.Id] }.Return(model => stateCreator.SetMenuItemState(model, currentButton));
                if (currentButton.MenuItems != null)
                {
                    string[] newPath = [.. currentPath, currentButton.Id];
                    foreach (MenuItemStateModel itemState in currentButton.MenuItems.Cast<AlfaButton>().SelectMany(b => GetMenuItemState(newPath, b)))
                    {
                        yield return itemState;
                    }
                }
            }
        }

        private MenuItemModel CreateMenuItem(AlfaButton button, MenuItemStateCreator stateCreator, AlfaPresentationObject presentationObject)
        {
            // A caption of "-" yields a bare separator with no id, icon or state.
            if (button.Caption == "-")
            {
                return new MenuItemModel { IsSeparator = true };
            }

            if (button.Operation == ButtonOperation.ShowViewFilter)
            {
                // Refreshes the filter summary, then copies its text and icon onto the button.
                presentationObject.View.GetFilterSummaryForCockpitEmbeddedView(presentationObject.CockpitEmbeddedViewFilterSummary);
                button.Hint = presentationObject.CockpitEmbeddedViewFilterSummary.Summary;
                button.Picture = presentationObject.CockpitEmbeddedViewFilterSummary.GetFilterIconName();
            } 
            else if (button.Operation == ButtonOperation.AnalyticalDrillThrough)
            {
                // The drill-through button is forced visible, and its icon shows whether the
                // owning data workbench currently has a filter.
                button.Visible = true;

                DataWorkbench.AlfaDataWorkbench? dataWorkBench = presentationObject.View.ViewDef.OwnerTag as PrideRen.DataWorkbench.AlfaDataWorkbench;
                if (dataWorkBench != null && dataWorkBench.IsFiltered())
                    button.Picture = "alfa alfa-icon-filter-lines-applied"; 
                else
                    button.Picture = "alfa alfa-icon-filter-lines";
            }
            else if (button.Operation == ButtonOperation.ShowGlobalFilter)
            {
                button.Picture = presentationObject.View.ObjectViewForContenArea.GetShowGlobalFilterButtonIcon();
            }

            string icon = button.Picture;
            string iconUrl = string.Empty;
            if (!string.IsNullOrWhiteSpace(icon))
            {
                // Picture may be "Type:name". With "AlfaicD8:save", the prefix parses as an icon
                // type, so the type becomes AlfaicD8 and the icon becomes "save". If the prefix is
                // not an enum name, TryParse has reset the out value, so the type is looked up
                // again from the whole string.
                AlfaIconType iconType = pm.ModelSource.IconManager.GetIconType(icon);
                AlfaStrArray iconData = new(button.Picture, ":");
                if (iconData.Count > 1)
                {
                    if (Enum.TryParse<AlfaIconType>(iconData[0], out iconType))
                    {
                        icon = iconData[1];
                    }
                    else
                    {
                        iconType = pm.ModelSource.IconManager.GetIconType(icon);
                    }
                }

                // An AlfaicU8 type or an empty name produces no URL, and the icon name is then
                // passed through as Icon.
                if (!string.IsNullOrEmpty(icon) && iconType != AlfaIconType.AlfaicU8)
                {
                    iconUrl = _pathManager.GetGalleryIconVirtualPath(icon, iconType);
                }
            }

            var alfaButtons = button.MenuItems;
            // Only visible sub-buttons are converted, recursively, so nested hidden items are left
            // out of the model.
            var subItems = (alfaButtons != null && alfaButtons.Count > 0)
                ? alfaButtons.Cast<AlfaButton>().Where(b => b.Visible).Select(b => CreateMenuItem(b, stateCreator, presentationObject)).ToArray()
                : Array.Empty<MenuItemModel>();

            // Visible is null for visible buttons and false only for hidden ones. Command is null
            // for operation None, and OwnerId prefers a delegating presentation object's id.
            return new MenuItemModel
            {
                Caption = button.Caption.TranslateMM().Trim(),
                IsSubmit = button.ActionDefs.Count > 0,
                EventType = PresentationEventType.Action.ToString(),
                Tooltip = button.Hint.TranslateMM(),
                OwnerId = button.DelegatingOwner is AlfaPresentationObject ownerPresentationObject ? ownerPresentationObject.Id : presentationObject.Id,
                Command = button.Operation != ButtonOperation.None ? button.Operation.ToString() : null,
                Visible = button.Visible ? null : false,
                Items = subItems,
                ShouldSupportSVG = true
            }.Return(item =>
            {
                // An image URL takes precedence; otherwise the raw icon name is sent.
                if (!string.IsNullOrEmpty(iconUrl))
                {
                    item.ImageRelPath = iconUrl;
                }
                else
                {
                    item.Icon = icon;
                }

                // Sets the id, disabled, visible and possibly checked state on the item itself,
                // which gives the item the same id that CreateToolbarState matches against.
                stateCreator.SetMenuItemState(item, button);
            });
        }

        /// <summary>
        /// Searches depth-first and returns the first item whose id equals the given one with a
        /// case-sensitive match, or null if none does.
        /// </summary>
        internal static MenuItemModel? FindInMenuItem(IList<MenuItemModel> items, string id)
        {
            foreach (var it in items)
            {
                if (id.Equals(it.Id))
                {
                    return it;
                }

                if (it.Items != null)
                {
                    var nested = FindInMenuItem(it.Items, id);
                    if (nested != null)
                        return nested;
                }
            }
            return null;
        }

        /// <summary>
        /// Holds the id scheme and state rules shared by model and state creation for one
        /// presentation object.
        /// </summary>
        private class MenuItemStateCreator(IRuntimePathManager pathManager, AlfaPresentationObject presentationObject)
        {
            private readonly IRuntimePathManager _pathManager = pathManager;
            /// <summary>
            /// Any test mode on the view disables buttons globally; a null view means no global
            /// disabling.
            /// </summary>
            private readonly bool _globallyDisabled = presentationObject.View != null && presentationObject.View.TestMode != AlfaViewTestMode.None;
            private readonly AlfaPresentationObject _presentationObject = presentationObject;

            /// <summary>
            /// For object id "PO1", these ids are "PO1_ptb", "PO1_ptb_left", "PO1_ptb_hamb" and
            /// "PO1_ptb_right".
            /// </summary>
            internal string ToolbarId { get { return _presentationObject.Id + "_ptb"; } }
            internal string LeftMenuId { get { return ToolbarId + "_left"; } }
            internal string HamburgerMenuId { get { return ToolbarId + "_hamb"; } }
            internal string RightMenuId { get { return ToolbarId + "_right"; } }

            internal void SetMenuItemState(MenuItemStateModel model, AlfaButton button)
            {
                model.Id = button.Id;
                // A button is disabled when the view is globally disabled, unless its ApplyTo is
                // "DesignTime", or when the presentation object reports it as not enabled.
                var isDisabled = (_globallyDisabled && button.ApplyTo != "DesignTime") || !_presentationObject.IsButtonEnabled(button);
                model.IsDisabled = isDisabled;
                model.Visible = button.Visible;

                // Only buttons without a picture show check state: a checked button gets the
                // system check-on icon, and an unchecked one gets an empty path.
                if (string.IsNullOrEmpty(button.Picture))
                {
                    var imageRelPath = button.Checked ? _pathManager.GetSystemIconVirtualPath("check-on.png") : string.Empty;

                    model.Checked = button.Checked;
                    model.ImageRelPath = imageRelPath;
                }
            }
        }
    }
}
