// Stand-in for yFiles' yWorks.Layout.LayoutGraphUtilities (not served by NuGet): only the members this product calls.
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    public static class LayoutGraphUtilities
    {
        public static ILabelLayoutFactory GetLabelFactory(LayoutGraph graph) => graph.GetLabelFactory();

        public static Rectangle2D GetBoundingBox(LayoutGraph graph, INodeCursor nodes) => graph.GetBoundingBox(nodes, null);

        public static Rectangle2D GetBoundingBox(LayoutGraph graph, INodeCursor nodes, IEdgeCursor edges) => graph.GetBoundingBox(nodes, edges);
    }
}
