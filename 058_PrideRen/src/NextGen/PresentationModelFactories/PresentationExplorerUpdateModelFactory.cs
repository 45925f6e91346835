/*
 * Turns explorer tree nodes into update messages for one explorer, either a partial update of
 * given branches or a full replacement from the root. Both methods hand node conversion to the
 * injected tree factory and differ only in how the converted nodes are grouped into items.
 */
using PrideRen.Model;

using MibeNor.Model.Response;

using System.Collections.Generic;
using System.Linq;

namespace PrideRen.NextGen.PresentationModelFactories
{
    internal class PresentationExplorerUpdateModelFactory
    {
        private readonly ExplorerTreeModelFactory _treeFactory;

        public PresentationExplorerUpdateModelFactory(ExplorerTreeModelFactory treeFactory)
        {
            _treeFactory = treeFactory;
        }

        public ExplorerUpdateModel CreateExplorerUpdateModel(
            ICollection<AlfaExplNode> nodes,
            string presExplorerID)
        {
            // Each converted node becomes one item that names the parent by its Id (empty when
            // null) and carries that node's children as the new child list.
            ICollection<ExplorerNodeModel> nodeModels =
                _treeFactory.CreateNodeModels(nodes);
            return new ExplorerUpdateModel("partial")
            {
                Id = presExplorerID,
                Items = nodeModels.Select(node => new ExplorerUpdateModelItem()
                {
                    ParentNodeId = node.Id ?? string.Empty,
                    ExplorerNodes = node.Nodes,
                }).ToArray()
            };
        }

        public ExplorerUpdateModel CreateExplorerAllNodesUpdateModel(
            string presExplorerID,
            AlfaExplNode rootNode)
        {
            // Exactly one model exists, so one item results, with an empty parent id and the root
            // model itself as its node list.
            ExplorerNodeModel[] nodeModels = new[] { _treeFactory.CreateExplorerNodeModel(rootNode) };
            return new ExplorerUpdateModel("full")
            {
                Id = presExplorerID,
                Items = nodeModels.Select(node => new ExplorerUpdateModelItem()
                {
                    ParentNodeId = string.Empty,
                    ExplorerNodes = nodeModels
                }).ToArray()
            };
        }
    }
}
