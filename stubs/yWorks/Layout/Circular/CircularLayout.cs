// Stand-in for yFiles' yWorks.Layout.Circular.CircularLayout (not served by NuGet): each connected component on a circle, the components side by side.
using System.Linq;
using yWorks.Layout.Tree;

namespace yWorks.Layout.Circular
{
    public class CircularLayout : MultiStageLayout
    {
        public LayoutStyle LayoutStyle { get; set; } = LayoutStyle.BccCompact;

        public double MaximumDeviationAngle { get; set; } = 90;

        public bool PlaceChildrenOnCommonRadius { get; set; } = true;

        public PartitionStyle PartitionStyle { get; set; } = PartitionStyle.Cycle;

        public BalloonLayout BalloonLayout { get; } = new BalloonLayout();

        public SingleCycleLayout SingleCycleLayout { get; } = new SingleCycleLayout();

        public EdgeBundling EdgeBundling { get; } = new EdgeBundling();

        /// <summary>
        /// Only the SingleCycle style is read here. PartitionStyle, MaximumDeviationAngle,
        /// PlaceChildrenOnCommonRadius and BalloonLayout are ignored, so every other style gives
        /// one circle per component, whereas yFiles lays biconnected components out on their own
        /// circles.
        /// </summary>
        public override void ApplyLayoutCore(LayoutGraph graph)
        {
            var cycle = SingleCycleLayout;
            if (LayoutStyle == LayoutStyle.SingleCycle && !ComponentLayoutEnabled)
            {
                var nodes = graph.Nodes.ToList();
                double radius = cycle.AutomaticRadius ? LayoutEngine.CircleRadius(graph, nodes, cycle.MinimumNodeDistance, cycle.MinimumRadius) : cycle.FixedRadius;
                LayoutEngine.Circle(graph, nodes, 0, 0, radius, cycle.InitialAngle * System.Math.PI / 180);
            }
            else
            {
                foreach (var component in LayoutEngine.Components(graph))
                {
                    double radius = LayoutEngine.CircleRadius(graph, component, cycle.MinimumNodeDistance, cycle.MinimumRadius);
                    LayoutEngine.Circle(graph, component, 0, 0, radius, 0);
                }
                new ComponentLayout().Arrange(graph);
            }
            EdgeBundlingStage.Bundle(graph, EdgeBundling);
        }
    }
}
