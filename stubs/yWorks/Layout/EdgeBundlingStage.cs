// Stand-in for yFiles' yWorks.Layout.EdgeBundlingStage (not served by NuGet): bends bundled edges toward the middle of the drawing, more so with a higher strength.
using System.Linq;

namespace yWorks.Layout
{
    public class EdgeBundlingStage : LayoutStageBase
    {
        public EdgeBundlingStage()
        {
        }

        public EdgeBundlingStage(ILayoutAlgorithm coreLayout) : base(coreLayout)
        {
        }

        public EdgeBundling EdgeBundling { get; set; } = new EdgeBundling();

        public override void ApplyLayout(LayoutGraph graph)
        {
            ApplyLayoutCore(graph);
            Bundle(graph, EdgeBundling);
        }

        /// <summary>
        /// Each edge gets one bend pulled toward the node centroid, and BundlingQuality is ignored.
        /// yFiles instead bends bundled edges into curves that run together.
        /// </summary>
        internal static void Bundle(LayoutGraph graph, EdgeBundling bundling)
        {
            LayoutEngine.StraightEdges(graph);
            if (bundling == null || !bundling.DefaultBundleDescriptor.Bundled || graph.NodeCount == 0)
            {
                return;
            }
            double cx = graph.Nodes.Average(n => graph.GetCenterX(n));
            double cy = graph.Nodes.Average(n => graph.GetCenterY(n));
            double pull = 0.5 * bundling.BundlingStrength;
            foreach (var e in graph.Edges.Where(e => !e.SelfLoop))
            {
                var s = graph.GetCenter(e.Source);
                var t = graph.GetCenter(e.Target);
                double mx = (s.X + t.X) / 2, my = (s.Y + t.Y) / 2;
                graph.GetLayout(e).AddPoint(mx + (cx - mx) * pull, my + (cy - my) * pull);
            }
        }
    }
}
