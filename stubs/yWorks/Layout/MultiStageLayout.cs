// Stand-in for yFiles' yWorks.Layout.MultiStageLayout (not served by NuGet): runs the core layout, then the enabled stages (orientation, self loops, parallel edges, components).
using yWorks.Algorithms;

namespace yWorks.Layout
{
    public abstract class MultiStageLayout : ILayoutAlgorithm
    {
        private readonly OrientationLayout orientationLayout = new OrientationLayout();

        public bool ComponentLayoutEnabled { get; set; } = true;

        public bool OrientationLayoutEnabled { get; set; } = true;

        public bool ParallelEdgeRouterEnabled { get; set; } = true;

        public bool SelfLoopRouterEnabled { get; set; } = true;

        public bool SubgraphLayoutEnabled { get; set; }

        public bool LabelingEnabled { get; set; }

        /// <summary>Milliseconds; the callers stop a run that takes longer through the abort handler.</summary>
        public long MaximumDuration { get; set; } = long.MaxValue;

        public LayoutOrientation LayoutOrientation
        {
            get => orientationLayout.Orientation;
            set => orientationLayout.Orientation = value;
        }

        public ILayoutStage ComponentLayout { get; set; } = new ComponentLayout();

        public ILayoutStage OrientationLayout => orientationLayout;

        public ILayoutStage ParallelEdgeRouter { get; set; } = new ParallelEdgeRouter();

        public ILayoutStage SelfLoopRouter { get; set; } = new SelfLoopRouter();

        public abstract void ApplyLayoutCore(LayoutGraph graph);

        /// <summary>
        /// LabelingEnabled and SubgraphLayoutEnabled are never read in this stub, whereas yFiles
        /// runs its labeling and subgraph stages when they are set; components are only arranged
        /// after the core layout has placed the whole graph.
        /// </summary>
        public virtual void ApplyLayout(LayoutGraph graph)
        {
            AbortHandler.GetFor(graph)?.Check();
            ApplyLayoutCore(graph);
            if (OrientationLayoutEnabled)
            {
                var stage = OrientationLayout as OrientationLayout;
                LayoutEngine.Orient(graph, LayoutOrientation, stage?.MirrorMode ?? MirrorModes.None);
            }
            if (ComponentLayoutEnabled && ComponentLayout is ComponentLayout components && components.ComponentArrangement)
            {
                components.Arrange(graph);
            }
            if (SelfLoopRouterEnabled && SelfLoopRouter is SelfLoopRouter loops)
            {
                loops.RouteSelfLoops(graph);
            }
            if (ParallelEdgeRouterEnabled && ParallelEdgeRouter is ParallelEdgeRouter parallel)
            {
                parallel.RouteParallelEdges(graph);
            }
        }
    }
}
