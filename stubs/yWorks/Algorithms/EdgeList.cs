// Stand-in for yFiles' yWorks.Algorithms.EdgeList (not served by NuGet): only the members this product calls.
using System.Collections;
using System.Collections.Generic;

namespace yWorks.Algorithms
{
    public class EdgeList : IEnumerable<Edge>
    {
        private readonly List<Edge> items;

        public EdgeList(IEnumerable<Edge> edges)
        {
            items = new List<Edge>(edges);
        }

        public int Count => items.Count;

        public Edge this[int index] => items[index];

        public IEnumerator<Edge> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
