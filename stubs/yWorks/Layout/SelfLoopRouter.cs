// Stand-in for yFiles' yWorks.Layout.SelfLoopRouter (not served by NuGet): gives each self loop a path around the node's upper right corner.
using System.Linq;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    public class SelfLoopRouter : LayoutStageBase
    {
        public SelfLoopRouter()
        {
        }

        public SelfLoopRouter(ILayoutAlgorithm coreLayout) : base(coreLayout)
        {
        }

        public SelfLoopStyle LayoutStyle { get; set; } = SelfLoopStyle.Orthogonal;

        public double LineDistance { get; set; } = 5;

        /// <summary>
        /// SmartSelfLoopPlacement and CornerApproximationPointsCount are never read in this stub;
        /// loops always go around the upper right corner with one diagonal point when rounded.
        /// yFiles picks a free corner and approximates round corners with that many points.
        /// </summary>
        public bool SmartSelfLoopPlacement { get; set; } = true;

        public int CornerApproximationPointsCount { get; set; } = 3;

        public override void ApplyLayout(LayoutGraph graph)
        {
            ApplyLayoutCore(graph);
            RouteSelfLoops(graph);
        }

        internal void RouteSelfLoops(LayoutGraph graph)
        {
            foreach (var node in graph.Nodes)
            {
                var loops = node.OutEdges.Where(e => e.SelfLoop).ToList();
                var r = graph.GetRectangle(node);
                for (int i = 0; i < loops.Count; i++)
                {
                    double d = LineDistance * (i + 2);
                    var l = graph.GetLayout(loops[i]);
                    l.ClearPoints();
                    double sx = r.Width / 4 - i * LineDistance / 2, sy = r.Height / 4 - i * LineDistance / 2;
                    l.SourcePoint = new YPoint(sx, -r.Height / 2);
                    l.TargetPoint = new YPoint(r.Width / 2, -sy);
                    double cx = r.Center.X, cy = r.Center.Y;
                    if (LayoutStyle == SelfLoopStyle.Rounded)
                    {
                        l.AddPoint(cx + sx, r.Y - d);
                        l.AddPoint(r.MaxX + d * 0.7, r.Y - d * 0.7);
                        l.AddPoint(r.MaxX + d, cy - sy);
                    }
                    else
                    {
                        l.AddPoint(cx + sx, r.Y - d);
                        l.AddPoint(r.MaxX + d, r.Y - d);
                        l.AddPoint(r.MaxX + d, cy - sy);
                    }
                }
            }
        }
    }
}
