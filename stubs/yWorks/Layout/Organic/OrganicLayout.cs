// Stand-in for yFiles' yWorks.Layout.Organic.OrganicLayout (not served by NuGet): the force directed placement is done by MSAGL.
using yWorks.Layout.Transformer;

namespace yWorks.Layout.Organic
{
    public class OrganicLayout : MultiStageLayout
    {
        public double CompactnessFactor { get; set; } = 0.5;

        public bool Deterministic { get; set; } = true;

        public double MinimumNodeDistance { get; set; } = 10;

        public bool NodeEdgeOverlapAvoided { get; set; }

        public bool NodeOverlapsAllowed { get; set; }

        public bool ConsiderNodeSizes { get; set; } = true;

        public double PreferredEdgeLength { get; set; } = 40;

        public double PreferredMinimumNodeToEdgeDistance { get; set; } = 10;

        public OutputRestriction OutputRestriction { get; set; } = OutputRestriction.None;

        /// <summary>
        /// Deterministic, ConsiderNodeSizes, NodeEdgeOverlapAvoided and
        /// PreferredMinimumNodeToEdgeDistance are never read by this stub, unlike yFiles'
        /// OrganicLayout.
        /// </summary>
        public override void ApplyLayoutCore(LayoutGraph graph)
        {
            LayoutEngine.Energy(graph, PreferredEdgeLength * (1.5 - CompactnessFactor), MinimumNodeDistance, !NodeOverlapsAllowed);
            LayoutEngine.StraightEdges(graph);
            var cage = OutputRestriction?.Cage;
            if (cage != null && cage.Width > 0 && cage.Height > 0)
            {
                var box = graph.GetBoundingBox(graph.GetNodeCursor(), graph.GetEdgeCursor());
                if (box.Width > cage.Width || box.Height > cage.Height)
                {
                    GraphTransformer.SetMaximalBounds(graph, cage.X, cage.Y, cage.Width, cage.Height);
                }
            }
        }
    }
}
