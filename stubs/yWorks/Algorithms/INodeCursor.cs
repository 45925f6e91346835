// Stand-in for yFiles' yWorks.Algorithms.INodeCursor and IEdgeCursor (not served by NuGet): only the members this product calls.
using System.Collections.Generic;

namespace yWorks.Algorithms
{
    /// <summary>
    /// Both cursor interfaces here lack the Prev, ToLast and Current members of the yFiles cursors,
    /// so they can only be walked forward from the first item.
    /// </summary>
    public interface INodeCursor
    {
        bool Ok { get; }

        Node Node { get; }

        int Size { get; }

        void Next();

        void ToFirst();
    }

    public interface IEdgeCursor
    {
        bool Ok { get; }

        Edge Edge { get; }

        int Size { get; }

        void Next();

        void ToFirst();
    }

    internal sealed class NodeCursor : INodeCursor
    {
        private readonly IList<Node> items;
        private int position;

        public NodeCursor(IList<Node> items)
        {
            this.items = items;
        }

        public bool Ok => position >= 0 && position < items.Count;

        public Node Node => Ok ? items[position] : null;

        public int Size => items.Count;

        public void Next() => position++;

        public void ToFirst() => position = 0;
    }

    internal sealed class EdgeCursor : IEdgeCursor
    {
        private readonly IList<Edge> items;
        private int position;

        public EdgeCursor(IList<Edge> items)
        {
            this.items = items;
        }

        public bool Ok => position >= 0 && position < items.Count;

        public Edge Edge => Ok ? items[position] : null;

        public int Size => items.Count;

        public void Next() => position++;

        public void ToFirst() => position = 0;
    }
}
