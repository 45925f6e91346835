// Stand-in for yFiles' IGraph.ApplyLayout extension (not served by NuGet): copies the graph into a LayoutGraph, runs the layout and copies nodes, ports and bends back.
using System.Collections.Generic;
using System.Linq;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;
using yWorks.Geometry;
using yWorks.Graph;
using yWorks.Layout.Router;

namespace yWorks.Layout
{
    public static class LayoutExtensions
    {
        public static void ApplyLayout(this IGraph graph, ILayoutAlgorithm layout, LayoutData layoutData = null)
        {
            var lg = new DefaultLayoutGraph();
            var nodes = new Dictionary<INode, Node>();
            foreach (var n in graph.Nodes)
            {
                var ln = lg.CreateNode();
                var b = n.Layout;
                lg.SetSize(ln, b.Width, b.Height);
                lg.SetLocation(ln, b.X, b.Y);
                nodes[n] = ln;
            }
            var edges = new Dictionary<IEdge, Edge>();
            foreach (var e in graph.Edges)
            {
                var le = lg.CreateEdge(nodes[e.GetSourceNode()], nodes[e.GetTargetNode()]);
                edges[e] = le;
                var s = e.SourcePort.GetLocation();
                var t = e.TargetPort.GetLocation();
                lg.SetSourcePointAbs(le, new YPoint(s.X, s.Y));
                lg.SetTargetPointAbs(le, new YPoint(t.X, t.Y));
                foreach (var bend in e.Bends)
                {
                    lg.GetLayout(le).AddPoint(bend.Location.X, bend.Location.Y);
                }
            }
            // Only the BusRouterData edge descriptors and the abort handler are handed on to the
            // layout graph, and node and edge labels are not copied, whereas yFiles' ApplyLayout
            // applies all of the given layout data and exposes labels.
            if (layoutData is BusRouterData busData && busData.EdgeDescriptors != null)
            {
                var map = lg.CreateEdgeMap();
                foreach (var kv in edges)
                {
                    map.Set(kv.Value, busData.EdgeDescriptors.Get(kv.Key));
                }
                lg.AddDataProvider(BusRouter.EdgeDescriptorDpKey, map);
            }
            if (layoutData?.AbortHandler != null)
            {
                var handler = AbortHandler.CreateForGraph(lg);
                if (layoutData.AbortHandler.IsCancelled)
                {
                    handler.Cancel();
                }
                layoutData.AbortHandler.Linked = handler;
            }
            layout.ApplyLayout(lg);
            foreach (var kv in nodes)
            {
                var r = lg.GetRectangle(kv.Value);
                graph.SetNodeLayout(kv.Key, new RectD(r.X, r.Y, r.Width, r.Height));
            }
            foreach (var kv in edges)
            {
                var path = lg.GetPath(kv.Value);
                graph.ClearBends(kv.Key);
                foreach (var p in path.Skip(1).Take(path.Count - 2))
                {
                    graph.AddBend(kv.Key, new PointD(p.X, p.Y));
                }
                graph.SetPortLocation(kv.Key.SourcePort, new PointD(path[0].X, path[0].Y));
                graph.SetPortLocation(kv.Key.TargetPort, new PointD(path[path.Count - 1].X, path[path.Count - 1].Y));
            }
        }
    }
}
