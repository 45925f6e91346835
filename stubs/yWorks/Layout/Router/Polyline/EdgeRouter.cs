// Stand-in for yFiles' yWorks.Layout.Router.Polyline.EdgeRouter (not served by NuGet): orthogonal or octilinear paths between the node centers, straight ones for the polyline style.
using System;
using System.Linq;

namespace yWorks.Layout.Router.Polyline
{
    public class EdgeRouter : LayoutStageBase
    {
        public EdgeRouter()
        {
        }

        public EdgeRouter(ILayoutAlgorithm coreLayout) : base(coreLayout)
        {
        }

        public EdgeLayoutDescriptor DefaultEdgeLayoutDescriptor { get; set; } = new EdgeLayoutDescriptor();

        /// <summary>
        /// Only RoutingStyle, a Vertical MonotonicPathRestriction and MaximumOctilinearSegmentRatio
        /// are read in this stub; segment lengths and edge distances are ignored, and no path
        /// avoids nodes, unlike yFiles' EdgeRouter.
        /// </summary>
        public override void ApplyLayout(LayoutGraph graph)
        {
            ApplyLayoutCore(graph);
            var d = DefaultEdgeLayoutDescriptor ?? new EdgeLayoutDescriptor();
            switch (d.RoutingStyle)
            {
                case EdgeRoutingStyle.Polyline:
                    LayoutEngine.StraightEdges(graph);
                    break;
                case EdgeRoutingStyle.Orthogonal:
                    LayoutEngine.OrthogonalEdges(graph, d.MonotonicPathRestriction == MonotonicPathRestriction.Vertical);
                    break;
                default:
                    LayoutEngine.OrthogonalEdges(graph, d.MonotonicPathRestriction == MonotonicPathRestriction.Vertical);
                    CutCorners(graph, d.MaximumOctilinearSegmentRatio);
                    break;
            }
        }

        /// <summary>Replaces each right-angle bend by two bends joined by a 45 degree segment.</summary>
        private static void CutCorners(LayoutGraph graph, double ratio)
        {
            foreach (var e in graph.Edges.Where(e => !e.SelfLoop))
            {
                var path = graph.GetPath(e);
                if (path.Count < 3)
                {
                    continue;
                }
                var l = graph.GetLayout(e);
                l.ClearPoints();
                for (int i = 1; i < path.Count - 1; i++)
                {
                    var a = path[i - 1];
                    var b = path[i];
                    var c = path[i + 1];
                    double cut = Math.Max(0, ratio) * Math.Min(Algorithms.Geometry.YPoint.Distance(a, b), Algorithms.Geometry.YPoint.Distance(b, c)) / 2;
                    double d1 = Algorithms.Geometry.YPoint.Distance(a, b), d2 = Algorithms.Geometry.YPoint.Distance(b, c);
                    if (cut <= 0 || d1 < 1e-9 || d2 < 1e-9)
                    {
                        l.AddPoint(b.X, b.Y);
                        continue;
                    }
                    l.AddPoint(b.X + (a.X - b.X) * cut / d1, b.Y + (a.Y - b.Y) * cut / d1);
                    l.AddPoint(b.X + (c.X - b.X) * cut / d2, b.Y + (c.Y - b.Y) * cut / d2);
                }
            }
        }
    }
}
