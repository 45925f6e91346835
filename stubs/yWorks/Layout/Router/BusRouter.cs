// Stand-in for yFiles' yWorks.Layout.Router.BusRouter (not served by NuGet): routes the edges of one bus through one shared straight backbone.
using System;
using System.Linq;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout.Router
{
    public class BusRouter : ILayoutAlgorithm
    {
        public static readonly object EdgeDescriptorDpKey = "yWorks.Layout.Router.BusRouter.EdgeDescriptorDpKey";

        /// <summary>
        /// PreferredBackboneSegmentCount, MinimumDistanceToNode and the descriptors' Fixed flag are
        /// never read in this stub, which gives each bus one straight backbone through the average
        /// end center; yFiles' BusRouter uses them for its orthogonal bus routes.
        /// </summary>
        public int PreferredBackboneSegmentCount { get; set; } = 1;

        public int MinimumBusConnectionsCount { get; set; } = 6;

        public double MinimumDistanceToNode { get; set; } = 10;

        public void ApplyLayout(LayoutGraph graph)
        {
            var handler = AbortHandler.GetFor(graph);
            var descriptors = graph.GetDataProvider(EdgeDescriptorDpKey);
            if (descriptors == null)
            {
                return;
            }
            var buses = graph.Edges.Where(e => !e.SelfLoop)
                .Select(e => (Edge: e, Descriptor: descriptors.Get(e) as BusDescriptor))
                .Where(x => x.Descriptor != null && x.Descriptor.BusId != null)
                .GroupBy(x => x.Descriptor.BusId);
            foreach (var bus in buses)
            {
                handler?.Check();
                var edges = bus.Select(x => x.Edge).ToList();
                if (edges.Count < MinimumBusConnectionsCount)
                {
                    continue;
                }
                var ends = edges.SelectMany(e => new[] { e.Source, e.Target }).Distinct().ToList();
                double spreadX = ends.Max(n => graph.GetCenterX(n)) - ends.Min(n => graph.GetCenterX(n));
                double spreadY = ends.Max(n => graph.GetCenterY(n)) - ends.Min(n => graph.GetCenterY(n));
                bool horizontal = spreadX >= spreadY;
                double backbone = horizontal ? ends.Average(n => graph.GetCenterY(n)) : ends.Average(n => graph.GetCenterX(n));
                foreach (var e in edges)
                {
                    var l = graph.GetLayout(e);
                    l.ClearPoints();
                    var s = graph.GetRectangle(e.Source);
                    var t = graph.GetRectangle(e.Target);
                    if (horizontal)
                    {
                        double sy = backbone < s.Center.Y ? -s.Height / 2 : s.Height / 2;
                        double ty = backbone < t.Center.Y ? -t.Height / 2 : t.Height / 2;
                        l.SourcePoint = new YPoint(0, sy);
                        l.TargetPoint = new YPoint(0, ty);
                        l.AddPoint(s.Center.X, backbone);
                        l.AddPoint(t.Center.X, backbone);
                    }
                    else
                    {
                        double sx = backbone < s.Center.X ? -s.Width / 2 : s.Width / 2;
                        double tx = backbone < t.Center.X ? -t.Width / 2 : t.Width / 2;
                        l.SourcePoint = new YPoint(sx, 0);
                        l.TargetPoint = new YPoint(tx, 0);
                        l.AddPoint(backbone, s.Center.Y);
                        l.AddPoint(backbone, t.Center.Y);
                    }
                }
            }
        }
    }
}
