// Stand-in for the label factory of yFiles' LayoutGraph (not served by NuGet).
using System.Linq;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    internal sealed class LabelLayoutFactory : ILabelLayoutFactory
    {
        private readonly LayoutGraph graph;

        public LabelLayoutFactory(LayoutGraph graph)
        {
            this.graph = graph;
        }

        public INodeLabelLayout CreateLabelLayout(Node node, YOrientedRectangle orientedBox, INodeLabelLayoutModel model) =>
            new NodeLabelLayout(graph, node, orientedBox, model);

        public void AddLabelLayout(Node node, INodeLabelLayout labelLayout) =>
            graph.SetLabelLayouts(node, graph.GetLabelLayout(node).Concat(new[] { labelLayout }).ToArray());
    }
}
