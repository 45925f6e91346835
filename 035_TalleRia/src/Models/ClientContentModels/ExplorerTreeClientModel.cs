/*
 * Bundles the explorer tree settings on top of the shared control base. These cover tree list
 * options, the context menu, toolbar and search box, and CSS class names. They also hold the names
 * of the server and presentation events for node clicks, expanding and collapsing, searching,
 * opening in a new tab and adding to favourites. Most settings are nullable and stay unset until
 * assigned.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class ExplorerTreeClientModel : AlfaControlClientModelBase
    {
        public DxTreeList.DxTreeListOptionsClientModel? TreeListOptions { get; set; }
        public DxContextMenuClientModel? ContextMenu { get; set; }
        public string? ToolbarContainerId { get; set; }
        public ExplorerTreeSearchBoxClientModel? SearchBox { get; set; }

        public string ContextMenuButtonCssClass { get; set; }
        /// <summary>
        /// Fixed to "dx-row" and read-only, so callers cannot change the node content class.
        /// </summary>
        public string NodeContentCssClass { get { return "dx-row"; } }
        public string NodeContextMenuId { get; set; }
        public string? ContextMenuButtonTemplate { get; set; }

        public string? NodeClickServerEventName { get; set; }  // In .NET gefangen.

        public DxToolbar.ToolbarClientModel? Toolbar { get; set; }

        /// <summary>
        /// The expand-all and collapse-all class names have no default and start null.
        /// </summary>
        public string ExpandAllButtonCssClass { get; set; }
        public string CollapseAllButtonCssClass { get; set; }

        // In JS abgefangen. Der Toolbar-Button wird vom Server aus ausgetauscht. Quasi als Ausnahmebehandlung.
        public string? OpenInNewTabPresentationEventType { get; set; }  // OpenInNewTabRequested

        // New Orleans: ToolbarButtonFavoDynamicDataStorageRequested
        public string? AddToFavouritesPresentationEventType { get; set; }

        // Zur Nachbildung des Legacy-Codes.
        public string? ExpandNodePresentationEventType { get;set; }
        public string? CollapseNodePresentationEventType { get; set; }

        public string? ExpandAllNodesPresentationEventType { get; set; }
        public string? CollapseAllNodesPresentationEventType { get; set; }
        public string? SearchPresentationEventType { get; set; }

    }
}
