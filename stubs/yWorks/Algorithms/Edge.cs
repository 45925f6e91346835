// Stand-in for yFiles' yWorks.Algorithms.Edge (not served by NuGet): only the members this product calls.
namespace yWorks.Algorithms
{
    public class Edge
    {
        internal Edge(Graph graph, Node source, Node target, int index)
        {
            Graph = graph;
            Source = source;
            Target = target;
            Index = index;
        }

        public Graph Graph { get; internal set; }

        public Node Source { get; internal set; }

        public Node Target { get; internal set; }

        public int Index { get; internal set; }

        public bool SelfLoop => Source == Target;

        public Node Opposite(Node node) => node == Source ? Target : Source;

        public override string ToString() => "Edge " + Index + " (" + Source.Index + "->" + Target.Index + ")";
    }
}
