// Stand-in for yFiles' yWorks.Algorithms.Node (yWorks is not served by NuGet): only the members this product calls.
using System.Collections.Generic;
using System.Linq;

namespace yWorks.Algorithms
{
    public class Node
    {
        internal readonly List<Edge> outEdges = new List<Edge>();
        internal readonly List<Edge> inEdges = new List<Edge>();

        internal Node(Graph graph, int index)
        {
            Graph = graph;
            Index = index;
        }

        public Graph Graph { get; internal set; }

        public int Index { get; internal set; }

        public IEnumerable<Edge> Edges => outEdges.Concat(inEdges.Where(e => e.Source != e.Target)).ToList();

        public IEnumerable<Edge> InEdges => inEdges.ToList();

        public IEnumerable<Edge> OutEdges => outEdges.ToList();

        public int InDegree => inEdges.Count;

        public int OutDegree => outEdges.Count;

        public int Degree => inEdges.Count + outEdges.Count;

        public IEnumerable<Node> Neighbors => outEdges.Select(e => e.Target).Concat(inEdges.Select(e => e.Source)).ToList();

        public override string ToString() => "Node " + Index;
    }
}
