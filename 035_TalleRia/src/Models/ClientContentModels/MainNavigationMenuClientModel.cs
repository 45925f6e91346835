/*
 * Configures the main navigation menu: its items, event names for saving and loading client state,
 * resizing, a collapse icon, the product logo and tree view options.
 */
using System;

namespace TalleRia.Models.ClientContentModels
{
    public class MainNavigationMenuClientModel : AlfaControlClientModelBase
    {
        /// <summary>
        /// Always "ContentDiv"; read-only and computed on each access.
        /// </summary>
        public string ContentContainerId => "ContentDiv";

        public MainNavigationMenuItemClientModel[] Items { get; set; }

        public MainNavigationMenuClientModel()
        {
            // Fixes the inherited Type to "mainnavigationmenu" when the menu is created.
            Type = "mainnavigationmenu";
        }

        public string? SaveClientStateEventName { get; set; }
        public string? GetClientStateEventName { get; set; }

        public SimpleControlModels.AlfaResizableControlClientModel? Resizable { get; set; }

        public string? LeftNavCollapseIconPath { get; set; }

        public AlfaProductLogoClientModel? ProductLogoOptions { get; set; }

        public DxTreeViewClientModel? TreeViewOptions { get; set; }
    }
}
