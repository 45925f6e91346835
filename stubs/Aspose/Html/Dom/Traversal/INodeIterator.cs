// Stand-in for Aspose.Html.Dom.Traversal.INodeIterator (paid licence, not to use): walks the subtree in document order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Html.Dom.Traversal
{
    public interface INodeIterator : IDisposable
    {
        Node NextNode();

        Node PreviousNode();
    }

    internal sealed class NodeIterator : INodeIterator
    {
        private readonly List<Node> nodes;
        private int position = -1;

        public NodeIterator(Node root, long whatToShow, Filters.NodeFilter filter)
        {
            var all = new[] { root.Inner }.Concat(Descendants(root.Inner));
            // The nodes and the filter results are fixed once, here; a DOM node iterator such as
            // Aspose's filters while it steps and follows later changes to the tree.
            nodes = all.Where(n => Shown(n, whatToShow)).Select(Node.Wrap)
                .Where(n => filter == null || filter.AcceptNode(n) == Filters.NodeFilter.FILTER_ACCEPT).ToList();
        }

        private static IEnumerable<AngleSharp.Dom.INode> Descendants(AngleSharp.Dom.INode node)
        {
            foreach (var child in node.ChildNodes)
            {
                yield return child;
                foreach (var d in Descendants(child))
                {
                    yield return d;
                }
            }
        }

        private static bool Shown(AngleSharp.Dom.INode n, long whatToShow)
        {
            int type = (int)n.NodeType;
            return type >= 1 && type <= 32 && (whatToShow & (1L << (type - 1))) != 0;
        }

        public Node NextNode() => ++position < nodes.Count ? nodes[position] : null;

        public Node PreviousNode() => --position >= 0 && position < nodes.Count ? nodes[position] : null;

        public void Dispose()
        {
        }
    }
}
