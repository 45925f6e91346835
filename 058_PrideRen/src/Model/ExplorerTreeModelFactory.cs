/*
 * Turns an explorer into its client tree model. Create sets the id, selected node, the names of
 * the server events the client raises, a context menu and an optional toolbar, then builds the
 * node tree from the root. CreateExplorerNodeModel recurses through sub-nodes, and
 * CreateNodeModels maps a batch of nodes through that same method. Node images are gallery paths
 * chosen with the icon type reported for each node's picture.
 */
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Request;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class ExplorerTreeModelFactory : BasePresentationFactory
    {
        /// <summary>
        /// Assigned as IconSize on every tree model that Create returns.
        /// </summary>
        private const int DefaultIconSize = 18;

        private readonly IRuntimePathManager _pathManager;
        private readonly ExplorerContextMenuFactory _explorerContextMenuFactory;

        public ExplorerTreeModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager pathManager, ExplorerContextMenuFactory explorerContextMenuFactory) : base(aPmAccessor)
        {
            _pathManager = pathManager;
            _explorerContextMenuFactory = explorerContextMenuFactory;
        }

        /// <summary>
        /// isMultiSelect is passed through unchanged, null included.
        /// </summary>
        public  ExplorerTreeModel Create(
            AlfaExplorer anExplorer, 
            string id, 
            string searchStatus, 
            bool bHasToolbar, 
            bool bCreateStandardContextMenu, 
            bool? isMultiSelect)
        {
            // Event names are enum member names produced by ToString, for example
            // "Explorer_SelectNode" for node clicks.
            ExplorerTreeModel explorerModel = new ExplorerTreeModel
            {
                Id = id,
                IconSize = DefaultIconSize,
                IsMultiSelect = isMultiSelect,
                SelectedNodeID = anExplorer.SelectedNode?.Id,
                NodeClickServerEventName = PresentationEventType.Explorer_SelectNode.ToString(),
                ExpandNodePresentationEventType = PresentationEventType.Explorer_ExpandNodeInfo.ToString(),
                CollapseNodePresentationEventType = PresentationEventType.Explorer_CollapseNodeInfo.ToString(),
                ExpandAllNodesPresentationEventType = PresentationEventType.Explorer_ExpandAllNodes.ToString(),
                CollapseAllNodesPresentationEventType = PresentationEventType.Explorer_CollapseAllNodes.ToString(),
                SearchPresentationEventType = PresentationEventType.Explorer_PrepareSearch.ToString(),
                ContextMenu = _explorerContextMenuFactory.Create(bCreateStandardContextMenu),
            };
            if (bHasToolbar)
            {
                // The toolbar id is derived from the tree id, so "tree1" gives "tree1_tb";
                // searchStatus prefills the search box.
                explorerModel.Toolbar = new ExplorerTreeToolbarModel
                {
                    Id = id + "_tb",
                    SearchPlaceholder = Tr.Translate("Search in explorer..."),
                    SearchTooltip = Tr.Translate("Enter search criteria"),
                    SearchText = searchStatus,
                    ExpandAllText = Tr.Translate("Expand All"),
                    CollapseAllText = Tr.Translate("Collapse All"),
                    SearchIcon = "torlafen torlafen-icon-search",
                };
            }

            // Only the root is added directly, with descendants nested inside it by the recursive
            // builder; with no root, Nodes is left unset.
            if (anExplorer.RootNode != null)
            {
                explorerModel.Nodes = new List<ExplorerNodeModel>();
                // The cast throws InvalidCastException if the root is not an AlfaExplNode.
                explorerModel.Nodes.Add(CreateExplorerNodeModel((AlfaExplNode)anExplorer.RootNode));
            }
            return explorerModel;
        }

        public ICollection<ExplorerNodeModel> CreateNodeModels(ICollection<AlfaExplNode> aNodes)
        {
            // ToArray evaluates eagerly, so each node's whole subtree is built before returning.
            return aNodes.Select(CreateExplorerNodeModel).ToArray();
        }

        public ExplorerNodeModel CreateExplorerNodeModel(AlfaExplNode aNode)
        {
            // Children are built only when Nodes is non-null and HasSubNodes is true; otherwise
            // the model's Nodes is null even if the collection holds entries. Recursion depth
            // equals tree depth.
            var nodes = aNode.Nodes != null && aNode.HasSubNodes ? aNode.Nodes.Select(en =>
            {
                return CreateExplorerNodeModel(en);
            }).ToArray() : null;

            return new ExplorerNodeModel
            {
                Id = aNode.Id,
                RelativeImagePath = GetNodeImagePath(aNode),
                Icon = aNode.Icon,
                Ref = aNode.Reference.ToString(),
                IsBuilt = aNode.IsBuild,
                CanHaveNodes = aNode.CanHaveNodes,
                Expanded = aNode.IsExpanded,
                Caption = string.IsNullOrEmpty(aNode.Comment) ? aNode.Text : aNode.Comment,
                Nodes = nodes,
                HasNodes = aNode.HasSubNodes,
                CanHaveContextMenu = aNode.CanHaveContextMenu,
                HasRightView = aNode.HasRightView,
            };
        }

        private string GetNodeImagePath(AlfaExplNode aNode)
        {
            // The icon type is looked up for the same picture name, so the gallery path matches
            // how that picture is classified.
            return _pathManager.GetGalleryIconVirtualPath(aNode.Picture, pm.ModelSource.IconManager.GetIconType(aNode.Picture));
        }
    }
}
