using System.Collections.Generic;
using QuanoLix;
using PrideRen.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    /// <summary>
    /// Builds the models of an explorer presentation object: the whole explorer (tree and right
    /// view), the hosting of its right view alone, and the result of a search in its tree.
    /// </summary>
    internal class PresentationExplorerModelFactory : AlfaPresObjectModelFactory
    {
        private readonly ExplorerTreeModelFactory _treeFactory;
        private readonly ViewHostingModelFactory _viewHostingFactory;

        public PresentationExplorerModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory,
            PresentationObjectCaptionbarModelFactory captionbarFactory, ExplorerTreeModelFactory treeFactory, ViewHostingModelFactory viewHostingFactory)
            : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
            _treeFactory = treeFactory;
            _viewHostingFactory = viewHostingFactory;
        }

        /// <summary>
        /// The explorer with its tree (a search toolbar when the search is visible) and, when a
        /// right view is open, that view hosted beside the tree.
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var explorer = (AlfaPresentationExplorer)aControl.PresentationObject;

            var model = new PresentationExplorerModel();
            SetCommonPresentationObjectProperties(model, aControl);

            model.ExplorerTreeViewContainerId = PresentationExplorerModel.GetExplorerTreeViewContainerId(explorer.Id);
            if (explorer.Explorer != null)
            {
                model.Tree = _treeFactory.Create(explorer.Explorer, explorer.Id + "_tree", explorer.GetSearchStatus(),
                    explorer.IsSearchManagerVisible, true, null);
            }
            if (explorer.ExplorerWidth > 0)
            {
                model.ExplorerWidth = explorer.ExplorerWidth;
            }
            model.ReserveSpaceForRightView = explorer.RightView != null;
            if (explorer.RightView != null)
            {
                model.RightViewHost = CreateRightPartHostingModel(explorer.RightView, PresentationExplorerModel.GetRightViewHostingId(explorer.Id));
            }
            return model;
        }

        /// <summary>
        /// The right view of an explorer hosted in the element aHostId; null when there is no view.
        /// </summary>
        public ViewHostingModel CreateRightPartHostingModel(AlfaView aView, string aHostId)
        {
            if (aView == null)
            {
                return null;
            }
            var hostingModel = _viewHostingFactory.Create(aView, ViewHostingLocation.ExplorerRightPart) as ViewHostingModel;
            if (hostingModel != null)
            {
                hostingModel.HostingElementId = aHostId;
            }
            return hostingModel;
        }

        /// <summary>
        /// The state of the tree after a search: the expanded nodes (so the client opens the path
        /// to the hit), the selected node and the search status ("n of m").
        /// </summary>
        public ExplorerSearchResultModel CreateExplorerSearchResultModel(AlfaPresentationExplorer anExplorer)
        {
            var expandedNodeIds = new List<string>();
            AlfaExplNode root = anExplorer.Explorer?.RootNode as AlfaExplNode;
            if (root != null)
            {
                var allNodes = new AlfaExplNodeArray();
                root.GetAllChildNodes(allNodes);
                foreach (AlfaExplNode node in allNodes)
                {
                    if (node.IsExpanded)
                    {
                        expandedNodeIds.Add(node.Id);
                    }
                }
            }
            return new ExplorerSearchResultModel
            {
                Id = anExplorer.Id,
                ExpandedNodeIDs = expandedNodeIds,
                SelectedNodeID = anExplorer.GetSelectedNodeId(),
                SearchStatus = anExplorer.GetSearchStatus(),
            };
        }
    }
}
