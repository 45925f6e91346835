// Stand-in for yFiles' yWorks.Layout.Router.OrganicEdgeRouter (not served by NuGet): straight edges, or the existing bends kept.
namespace yWorks.Layout.Router
{
    public class OrganicEdgeRouter : LayoutStageBase
    {
        public OrganicEdgeRouter()
        {
        }

        public OrganicEdgeRouter(ILayoutAlgorithm coreLayout) : base(coreLayout)
        {
        }

        public bool EdgeNodeOverlapAllowed { get; set; }

        public bool RouteAllEdges { get; set; } = true;

        public double MinimumDistance { get; set; } = 10;

        public bool KeepExistingBends { get; set; }

        /// <summary>
        /// EdgeNodeOverlapAllowed and MinimumDistance are never read in this stub; yFiles routes
        /// organic edges around nodes with them.
        /// </summary>
        public override void ApplyLayout(LayoutGraph graph)
        {
            ApplyLayoutCore(graph);
            if (RouteAllEdges && !KeepExistingBends)
            {
                LayoutEngine.StraightEdges(graph);
            }
        }
    }
}
