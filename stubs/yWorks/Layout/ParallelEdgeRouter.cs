// Stand-in for yFiles' yWorks.Layout.ParallelEdgeRouter (not served by NuGet): spreads edges between the same two nodes apart by the line distance.
using System;
using System.Linq;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    public class ParallelEdgeRouter : LayoutStageBase
    {
        public ParallelEdgeRouter()
        {
        }

        public ParallelEdgeRouter(ILayoutAlgorithm coreLayout) : base(coreLayout)
        {
        }

        public double AbsJoinEndDistance { get; set; } = 20;

        public bool AdaptiveLineDistances { get; set; } = true;

        public bool AdjustLeadingEdge { get; set; } = true;

        public bool DirectedMode { get; set; }

        public bool JoinEnds { get; set; }

        public double LineDistance { get; set; } = 10;

        public double RelJoinEndDistance { get; set; } = 0.1;

        public override void ApplyLayout(LayoutGraph graph)
        {
            // Unlike yFiles' ParallelEdgeRouter, this stub lets the core layout see and route
            // every parallel edge and only reroutes them afterwards, whereas yFiles hides all but
            // one edge of each parallel group before calling the core layout.
            ApplyLayoutCore(graph);
            RouteParallelEdges(graph);
        }

        internal void RouteParallelEdges(LayoutGraph graph)
        {
            var groups = graph.Edges.Where(e => !e.SelfLoop)
                .GroupBy(e => DirectedMode || e.Source.Index < e.Target.Index ? (e.Source, e.Target) : (e.Target, e.Source))
                .Where(g => g.Count() > 1);
            foreach (var group in groups)
            {
                var edges = group.ToList();
                // The leading edge is just the first edge of the group in edge order, unlike
                // yFiles, which also lets a data provider choose it.
                var leading = edges[0];
                var path = graph.GetPath(leading);
                var s = path[0];
                var t = path[path.Count - 1];
                double dx = t.X - s.X, dy = t.Y - s.Y, len = Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9)
                {
                    continue;
                }
                double nx = -dy / len, ny = dx / len;
                double distance = LineDistance;
                if (AdaptiveLineDistances)
                {
                    distance = Math.Min(LineDistance, len / (2 * edges.Count));
                }
                for (int i = 0; i < edges.Count; i++)
                {
                    if (i == 0 && !AdjustLeadingEdge)
                    {
                        continue;
                    }
                    double off = (i - (edges.Count - 1) / 2.0) * distance;
                    var e = edges[i];
                    var l = graph.GetLayout(e);
                    var points = graph.GetPoints(leading).ToList();
                    bool reversed = e.Source != leading.Source;
                    if (reversed)
                    {
                        points.Reverse();
                    }
                    l.ClearPoints();
                    if (JoinEnds)
                    {
                        double join = Math.Max(AbsJoinEndDistance, RelJoinEndDistance * len);
                        var a = reversed ? t : s;
                        var b = reversed ? s : t;
                        double ux = (b.X - a.X) / len, uy = (b.Y - a.Y) / len;
                        l.AddPoint(a.X + ux * join + nx * off, a.Y + uy * join + ny * off);
                        foreach (var p in points)
                        {
                            l.AddPoint(p.X + nx * off, p.Y + ny * off);
                        }
                        l.AddPoint(b.X - ux * join + nx * off, b.Y - uy * join + ny * off);
                        l.SourcePoint = YPoint.Origin;
                        l.TargetPoint = YPoint.Origin;
                    }
                    else
                    {
                        foreach (var p in points)
                        {
                            l.AddPoint(p.X + nx * off, p.Y + ny * off);
                        }
                        l.SourcePoint = new YPoint(nx * off, ny * off);
                        l.TargetPoint = new YPoint(nx * off, ny * off);
                    }
                }
            }
        }
    }
}
