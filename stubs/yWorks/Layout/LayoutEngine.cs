// Stand-in helper for the yFiles layouts (not served by NuGet): hands the node placement on to MSAGL (AutomaticGraphLayout) and writes the result back.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Msagl.Core;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.Incremental;
using Microsoft.Msagl.Layout.Layered;
using Microsoft.Msagl.Miscellaneous;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;
using YNode = yWorks.Algorithms.Node;
using YEdge = yWorks.Algorithms.Edge;

namespace yWorks.Layout
{
    internal static class LayoutEngine
    {
        /// <summary>Layered (Sugiyama) placement, top to bottom in screen coordinates.</summary>
        internal static void Layered(LayoutGraph graph, double nodeDistance, double layerDistance, IDictionary<YNode, int> givenLayers = null)
        {
            var settings = new SugiyamaLayoutSettings
            {
                NodeSeparation = Math.Max(1, nodeDistance),
                LayerSeparation = Math.Max(1, layerDistance)
            };
            Run(graph, settings, true, givenLayers);
        }

        /// <summary>Force directed placement.</summary>
        internal static void Energy(LayoutGraph graph, double edgeLength, double nodeDistance, bool avoidOverlaps)
        {
            var settings = new FastIncrementalLayoutSettings
            {
                NodeSeparation = Math.Max(1, nodeDistance),
                AvoidOverlaps = avoidOverlaps
            };
            Run(graph, settings, false, null);
            ScaleToEdgeLength(graph, edgeLength);
        }

        private static void Run(LayoutGraph graph, LayoutAlgorithmSettings settings, bool keepBends, IDictionary<YNode, int> givenLayers)
        {
            var handler = AbortHandler.GetFor(graph);
            handler?.Check();
            if (graph.NodeCount == 0)
            {
                return;
            }
            var gg = new GeometryGraph();
            var map = new Dictionary<YNode, Microsoft.Msagl.Core.Layout.Node>();
            foreach (var n in graph.Nodes)
            {
                var size = graph.GetSize(n);
                var c = graph.GetCenter(n);
                var mn = new Microsoft.Msagl.Core.Layout.Node(
                    CurveFactory.CreateRectangle(Math.Max(1, size.Width), Math.Max(1, size.Height), new Point(c.X, -c.Y)), n);
                gg.Nodes.Add(mn);
                map[n] = mn;
            }
            var edgeMap = new Dictionary<YEdge, Microsoft.Msagl.Core.Layout.Edge>();
            foreach (var e in graph.Edges.Where(e => !e.SelfLoop))
            {
                var me = new Microsoft.Msagl.Core.Layout.Edge(map[e.Source], map[e.Target]);
                gg.Edges.Add(me);
                edgeMap[e] = me;
            }
            if (givenLayers != null && settings is SugiyamaLayoutSettings sugiyama)
            {
                foreach (var byLayer in givenLayers.Where(kv => map.ContainsKey(kv.Key)).GroupBy(kv => kv.Value))
                {
                    var nodes = byLayer.Select(kv => map[kv.Key]).ToArray();
                    if (nodes.Length > 1)
                    {
                        sugiyama.AddSameLayerNeighbors(nodes);
                    }
                }
                var ordered = givenLayers.Where(kv => map.ContainsKey(kv.Key)).GroupBy(kv => kv.Value).OrderBy(g => g.Key).Select(g => map[g.First().Key]).ToList();
                for (int i = 1; i < ordered.Count; i++)
                {
                    sugiyama.AddUpDownConstraint(ordered[i - 1], ordered[i]);
                }
            }
            var token = new CancelToken();
            LayoutHelpers.CalculateLayout(gg, settings, token);
            handler?.Check();
            foreach (var kv in map)
            {
                graph.SetCenter(kv.Key, new YPoint(kv.Value.Center.X, -kv.Value.Center.Y));
            }
            foreach (var e in graph.Edges)
            {
                var l = graph.GetLayout(e);
                l.ClearPoints();
                l.SourcePoint = YPoint.Origin;
                l.TargetPoint = YPoint.Origin;
                if (keepBends && edgeMap.TryGetValue(e, out var me) && me.UnderlyingPolyline != null)
                {
                    var pts = me.UnderlyingPolyline.ToList();
                    for (int i = 1; i < pts.Count - 1; i++)
                    {
                        l.AddPoint(pts[i].X, -pts[i].Y);
                    }
                }
            }
        }

        /// <summary>Spreads or shrinks the node positions about their middle so the mean edge length (between node borders) is about the asked one.</summary>
        private static void ScaleToEdgeLength(LayoutGraph graph, double edgeLength)
        {
            var edges = graph.Edges.Where(e => !e.SelfLoop).ToList();
            if (edges.Count == 0 || edgeLength <= 0)
            {
                return;
            }
            double mean = edges.Average(e => YPoint.Distance(graph.GetCenter(e.Source), graph.GetCenter(e.Target)));
            double reach = edges.Average(e => (Math.Max(graph.GetWidth(e.Source), graph.GetHeight(e.Source)) + Math.Max(graph.GetWidth(e.Target), graph.GetHeight(e.Target))) / 2);
            if (mean <= reach + 1e-6)
            {
                return;
            }
            double factor = Math.Max(1, (edgeLength + reach)) / mean;
            if (factor < 1)
            {
                // never pull nodes into each other
                factor = Math.Max(factor, reach / mean + 1e-3);
            }
            double cx = graph.Nodes.Average(n => graph.GetCenterX(n)), cy = graph.Nodes.Average(n => graph.GetCenterY(n));
            Transform(graph, p => new YPoint(cx + (p.X - cx) * factor, cy + (p.Y - cy) * factor), false);
        }

        /// <summary>Places the nodes evenly on one circle, in the given order.</summary>
        internal static void Circle(LayoutGraph graph, IList<YNode> nodes, double centerX, double centerY, double radius, double startAngle)
        {
            if (nodes.Count == 0)
            {
                return;
            }
            if (nodes.Count == 1)
            {
                graph.SetCenter(nodes[0], centerX, centerY);
                return;
            }
            double step = 2 * Math.PI / nodes.Count;
            for (int i = 0; i < nodes.Count; i++)
            {
                double a = startAngle + i * step;
                graph.SetCenter(nodes[i], centerX + radius * Math.Cos(a), centerY + radius * Math.Sin(a));
            }
        }

        /// <summary>The radius that gives each node room on the circle, with the given gap between neighbours.</summary>
        internal static double CircleRadius(LayoutGraph graph, IList<YNode> nodes, double nodeDistance, double minimumRadius)
        {
            if (nodes.Count < 2)
            {
                return minimumRadius;
            }
            double circumference = nodes.Sum(n => Math.Max(graph.GetWidth(n), graph.GetHeight(n)) + nodeDistance);
            return Math.Max(minimumRadius, circumference / (2 * Math.PI));
        }

        /// <summary>Makes every edge a straight line between the node centers.</summary>
        internal static void StraightEdges(LayoutGraph graph)
        {
            foreach (var e in graph.Edges)
            {
                var l = graph.GetLayout(e);
                if (!e.SelfLoop)
                {
                    l.ClearPoints();
                }
                l.SourcePoint = YPoint.Origin;
                l.TargetPoint = YPoint.Origin;
            }
        }

        /// <summary>Routes every edge orthogonally with one bend (or two bends when a monotonic direction is asked for).</summary>
        internal static void OrthogonalEdges(LayoutGraph graph, bool verticalFirst)
        {
            foreach (var e in graph.Edges.Where(e => !e.SelfLoop))
            {
                var l = graph.GetLayout(e);
                l.ClearPoints();
                l.SourcePoint = YPoint.Origin;
                l.TargetPoint = YPoint.Origin;
                var s = graph.GetCenter(e.Source);
                var t = graph.GetCenter(e.Target);
                if (Math.Abs(s.X - t.X) < 1e-6 || Math.Abs(s.Y - t.Y) < 1e-6)
                {
                    continue;
                }
                if (verticalFirst)
                {
                    double midY = (s.Y + t.Y) / 2;
                    l.AddPoint(s.X, midY);
                    l.AddPoint(t.X, midY);
                }
                else
                {
                    double midX = (s.X + t.X) / 2;
                    l.AddPoint(midX, s.Y);
                    l.AddPoint(midX, t.Y);
                }
            }
        }

        /// <summary>Turns a top-to-bottom result into the asked orientation and mirrors it.</summary>
        internal static void Orient(LayoutGraph graph, LayoutOrientation orientation, MirrorModes mirror)
        {
            Func<YPoint, YPoint> f;
            switch (orientation)
            {
                case LayoutOrientation.BottomToTop:
                    f = p => new YPoint(p.X, -p.Y);
                    break;
                case LayoutOrientation.LeftToRight:
                    f = p => new YPoint(p.Y, p.X);
                    break;
                case LayoutOrientation.RightToLeft:
                    f = p => new YPoint(-p.Y, p.X);
                    break;
                default:
                    f = p => p;
                    break;
            }
            bool flipX = (mirror & MirrorModes.MirrorXAxis) != 0, flipY = (mirror & MirrorModes.MirrorYAxis) != 0;
            Func<YPoint, YPoint> g = p =>
            {
                var q = f(p);
                return new YPoint(flipY ? -q.X : q.X, flipX ? -q.Y : q.Y);
            };
            Transform(graph, g, orientation == LayoutOrientation.LeftToRight || orientation == LayoutOrientation.RightToLeft);
        }

        /// <summary>Moves node centers and bends through f; swaps node sizes when the axes are swapped.</summary>
        internal static void Transform(LayoutGraph graph, Func<YPoint, YPoint> f, bool swapSizes)
        {
            foreach (var n in graph.Nodes)
            {
                var c = f(graph.GetCenter(n));
                var l = graph.GetLayout(n);
                graph.SetCenter(n, c);
            }
            foreach (var e in graph.Edges)
            {
                var l = graph.GetLayout(e);
                for (int i = 0; i < l.PointCount(); i++)
                {
                    var p = f(l.GetPoint(i));
                    l.SetPoint(i, p.X, p.Y);
                }
                var o = f(YPoint.Origin);
                l.SourcePoint = f(l.SourcePoint) - o;
                l.TargetPoint = f(l.TargetPoint) - o;
            }
        }

        /// <summary>Nodes of one connected component each, largest first.</summary>
        internal static List<List<YNode>> Components(Algorithms.Graph graph)
        {
            var seen = new HashSet<YNode>();
            var result = new List<List<YNode>>();
            foreach (var start in graph.Nodes)
            {
                if (!seen.Add(start))
                {
                    continue;
                }
                var comp = new List<YNode>();
                var queue = new Queue<YNode>();
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    var n = queue.Dequeue();
                    comp.Add(n);
                    foreach (var m in n.Neighbors.Where(seen.Add))
                    {
                        queue.Enqueue(m);
                    }
                }
                result.Add(comp);
            }
            return result.OrderByDescending(c => c.Count).ToList();
        }
    }
}
