/*
 * Explorer tree view state: root nodes, toolbar, selection, icon size, event names and context
 * menu. Several members are derived rather than stored: the context menu ID comes from Id, and the
 * context menu icon and indicator class both use the same CSS class constant.
 */
using MibeNor.Model.Response.AlfaControlModels;
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class ExplorerTreeModel : ResponseModelPart
    {
        const string ContextMenuButtonCssClass = "dlt-icon-more-menu";

        public List<ExplorerNodeModel> Nodes { get; set; }

        public ExplorerTreeToolbarModel Toolbar { get; set; }

        /// <summary>
        /// Computed on each read, e.g. Id "tree1" gives "tree1_node_context_menu".
        /// </summary>
        public string NodeContextMenuID => Id + "_node_context_menu";

        /// <summary>
        /// One static instance shared by every tree; changing its properties through
        /// ContextMenuIcon changes it for all trees.
        /// </summary>
        private static IconModel DefaultContextMenuIconModel = new IconModel
        {
            IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
            IconSource = ContextMenuButtonCssClass
        };

        public IconModel ContextMenuIcon => DefaultContextMenuIconModel;

        /// <summary>
        /// Same constant as the shared icon's source, so the indicator class and the icon stay in
        /// step.
        /// </summary>
        public string ContextMenuIndicatorCssClass => ContextMenuButtonCssClass;
        public const string ExpandAllButtonCssClass = "explorer-button-expand-all";

        public const string CollapseAllButtonCssClass = "explorer-button-collapse-all";

        public int? IconSize { get; set; }

        public string SelectedNodeID { get; set; }

        public bool? IsMultiSelect { get; set; }

        public string NodeClickServerEventName { get; set; }

        public string ExpandNodePresentationEventType { get; set; }

        public string CollapseNodePresentationEventType { get; set; }

        public string ExpandAllNodesPresentationEventType { get; set; }

        public string CollapseAllNodesPresentationEventType { get; set; }

        public string SearchPresentationEventType { get; set; }

        public ContextMenuModel ContextMenu { get; set; }
    }
}
