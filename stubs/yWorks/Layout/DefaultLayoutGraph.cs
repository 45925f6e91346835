// Stand-in for yFiles' yWorks.Layout.DefaultLayoutGraph (not served by NuGet): keeps the layouts in dictionaries.
using System.Collections.Generic;
using yWorks.Algorithms;

namespace yWorks.Layout
{
    public class DefaultLayoutGraph : LayoutGraph
    {
        private readonly Dictionary<Node, NodeLayout> nodeLayouts = new Dictionary<Node, NodeLayout>();
        private readonly Dictionary<Edge, EdgeLayout> edgeLayouts = new Dictionary<Edge, EdgeLayout>();
        private readonly Dictionary<Node, INodeLabelLayout[]> nodeLabels = new Dictionary<Node, INodeLabelLayout[]>();

        public override INodeLayout GetLayout(Node node)
        {
            if (!nodeLayouts.TryGetValue(node, out var l))
            {
                l = new NodeLayout();
                nodeLayouts[node] = l;
            }
            return l;
        }

        public override IEdgeLayout GetLayout(Edge edge)
        {
            if (!edgeLayouts.TryGetValue(edge, out var l))
            {
                l = new EdgeLayout();
                edgeLayouts[edge] = l;
            }
            return l;
        }

        public override INodeLabelLayout[] GetLabelLayout(Node node) =>
            nodeLabels.TryGetValue(node, out var labels) ? labels : new INodeLabelLayout[0];

        internal override void SetLabelLayouts(Node node, INodeLabelLayout[] labels) => nodeLabels[node] = labels;

        public override void RemoveNode(Node node)
        {
            base.RemoveNode(node);
            nodeLayouts.Remove(node);
            nodeLabels.Remove(node);
        }

        public override void RemoveEdge(Edge edge)
        {
            base.RemoveEdge(edge);
            edgeLayouts.Remove(edge);
        }
    }
}
