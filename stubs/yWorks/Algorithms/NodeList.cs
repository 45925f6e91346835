// Stand-in for yFiles' yWorks.Algorithms.NodeList (not served by NuGet): only the members this product calls.
using System.Collections;
using System.Collections.Generic;

namespace yWorks.Algorithms
{
    public class NodeList : IEnumerable<Node>
    {
        private readonly List<Node> items;

        public NodeList()
        {
            items = new List<Node>();
        }

        public NodeList(IEnumerable<Node> nodes)
        {
            items = new List<Node>(nodes);
        }

        public int Count => items.Count;

        public Node this[int index] => items[index];

        public void Add(Node node) => items.Add(node);

        public Node[] ToNodeArray() => items.ToArray();

        public INodeCursor Nodes() => new NodeCursor(items);

        public IEnumerator<Node> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
