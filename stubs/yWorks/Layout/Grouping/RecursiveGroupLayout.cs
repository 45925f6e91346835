// Stand-in for yFiles' yWorks.Layout.Grouping.RecursiveGroupLayout (not served by NuGet): lays out the content of each group with its own layout, sizes the group, then lays out the top level.
using System.Collections.Generic;
using System.Linq;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;
using yWorks.Layout.Grid;

namespace yWorks.Layout.Grouping
{
    public class RecursiveGroupLayout : LayoutStageBase
    {
        public static readonly object GroupNodeLayoutDpKey = "yWorks.Layout.Grouping.RecursiveGroupLayout.GroupNodeLayoutDpKey";

        public static readonly object GroupNodePartitionGridDpKey = "yWorks.Layout.Grouping.RecursiveGroupLayout.GroupNodePartitionGridDpKey";

        public RecursiveGroupLayout()
        {
        }

        public RecursiveGroupLayout(ILayoutAlgorithm coreLayout) : base(coreLayout)
        {
        }

        /// <summary>
        /// This stub never reads the flag, so a group without content is always skipped and keeps
        /// its bounds, unlike yFiles, where true makes empty groups get their bounds from the group
        /// bounds calculator.
        /// </summary>
        public bool ConsiderEmptyGroups { get; set; } = true;

        public bool AutoAssignPortCandidates { get; set; }

        public IGroupBoundsCalculator GroupBoundsCalculator { get; set; } = new MinimumSizeGroupBoundsCalculator();

        public override void ApplyLayout(LayoutGraph graph)
        {
            var isGroup = graph.GetDataProvider(GroupingKeys.GroupDpKey);
            var ids = graph.GetDataProvider(GroupingKeys.NodeIdDpKey);
            var parents = graph.GetDataProvider(GroupingKeys.ParentNodeIdDpKey);
            var byId = new Dictionary<object, Node>();
            if (isGroup != null && ids != null)
            {
                foreach (var n in graph.Nodes.Where(n => isGroup.GetBool(n) && ids.Get(n) != null))
                {
                    byId[ids.Get(n)] = n;
                }
            }
            Node parentOf(Node n)
            {
                var pid = parents?.Get(n);
                return pid != null && byId.TryGetValue(pid, out var p) && p != n ? p : null;
            }
            var children = graph.Nodes.GroupBy(parentOf).ToDictionary(g => g.Key ?? (object)this, g => g.ToList());
            int depth(Node n)
            {
                int d = 0;
                for (var p = parentOf(n); p != null && d < 100; p = parentOf(p))
                {
                    d++;
                }
                return d;
            }
            foreach (var group in byId.Values.OrderByDescending(depth))
            {
                if (!children.TryGetValue(group, out var content) || content.Count == 0)
                {
                    continue;
                }
                var layout = graph.GetDataProvider(GroupNodeLayoutDpKey)?.Get(group) as ILayoutAlgorithm ?? CoreLayout;
                var grid = graph.GetDataProvider(GroupNodePartitionGridDpKey)?.Get(group) as PartitionGrid;
                var before = graph.GetBoundingBox(new NodeCursor(content), null);
                RunOnSubgraph(graph, content, layout, grid, children);
                var groupBox = graph.GetRectangle(group);
                var insets = graph.GetDataProvider(GroupingKeys.GroupNodeInsetsDpKey)?.Get(group) as Insets ?? new Insets(0, 0, 0, 0);
                var after = graph.GetBoundingBox(new NodeCursor(content), null);
                MoveWithContent(graph, content, children, groupBox.X + insets.Left - after.X, groupBox.Y + insets.Top - after.Y);
                var bounds = GroupBoundsCalculator.CalculateBounds(graph, group, new NodeList(content));
                graph.SetLocation(group, bounds.X, bounds.Y);
                graph.SetSize(group, bounds.Width, bounds.Height);
            }
            if (children.TryGetValue(this, out var top))
            {
                RunOnSubgraph(graph, top, CoreLayout, null, children);
            }
        }

        private static void MoveWithContent(LayoutGraph graph, IEnumerable<Node> nodes, Dictionary<object, List<Node>> children, double dx, double dy)
        {
            foreach (var n in nodes)
            {
                graph.MoveNode(n, dx, dy);
                if (children.TryGetValue(n, out var inner))
                {
                    MoveWithContent(graph, inner, children, dx, dy);
                }
            }
        }

        /// <summary>Copies the nodes and the edges between them into a graph of their own, runs the layout there and brings the result back.</summary>
        private static void RunOnSubgraph(LayoutGraph graph, List<Node> nodes, ILayoutAlgorithm layout, PartitionGrid grid, Dictionary<object, List<Node>> children)
        {
            if (layout == null)
            {
                return;
            }
            var sub = new DefaultLayoutGraph();
            var toSub = new Dictionary<Node, Node>();
            var toMain = new Dictionary<object, object>();
            foreach (var n in nodes)
            {
                var s = sub.CreateNode();
                var r = graph.GetRectangle(n);
                sub.SetSize(s, r.Width, r.Height);
                sub.SetLocation(s, r.X, r.Y);
                toSub[n] = s;
                toMain[s] = n;
            }
            var edges = new Dictionary<Edge, Edge>();
            foreach (var e in graph.Edges.Where(e => toSub.ContainsKey(e.Source) && toSub.ContainsKey(e.Target)))
            {
                var se = sub.CreateEdge(toSub[e.Source], toSub[e.Target]);
                edges[e] = se;
                toMain[se] = e;
            }
            foreach (var key in graph.DataProviderKeys)
            {
                sub.AddDataProvider(key, new TranslatingProvider(graph.GetDataProvider(key), toMain));
            }
            if (grid != null)
            {
                sub.AddDataProvider(PartitionGrid.PartitionGridDpKey, new ConstantProvider(grid));
            }
            var handler = AbortHandler.GetFor(graph);
            if (handler != null)
            {
                var subHandler = AbortHandler.CreateForGraph(sub);
                if (handler.IsCancelled)
                {
                    subHandler.Cancel();
                }
            }
            layout.ApplyLayout(sub);
            foreach (var kv in toSub)
            {
                var old = graph.GetLocation(kv.Key);
                var now = sub.GetLocation(kv.Value);
                graph.SetSize(kv.Key, sub.GetSize(kv.Value));
                MoveWithContent(graph, new[] { kv.Key }, children, now.X - old.X, now.Y - old.Y);
            }
            foreach (var kv in edges)
            {
                var l = graph.GetLayout(kv.Key);
                var sl = sub.GetLayout(kv.Value);
                l.ClearPoints();
                for (int i = 0; i < sl.PointCount(); i++)
                {
                    var p = sl.GetPoint(i);
                    l.AddPoint(p.X, p.Y);
                }
                l.SourcePoint = sl.SourcePoint;
                l.TargetPoint = sl.TargetPoint;
            }
        }

        private sealed class TranslatingProvider : IDataProvider
        {
            private readonly IDataProvider inner;
            private readonly Dictionary<object, object> toMain;

            public TranslatingProvider(IDataProvider inner, Dictionary<object, object> toMain)
            {
                this.inner = inner;
                this.toMain = toMain;
            }

            private object Map(object key) => key != null && toMain.TryGetValue(key, out var m) ? m : key;

            public object Get(object dataHolder) => inner.Get(Map(dataHolder));

            public int GetInt(object dataHolder) => inner.GetInt(Map(dataHolder));

            public double GetDouble(object dataHolder) => inner.GetDouble(Map(dataHolder));

            public bool GetBool(object dataHolder) => inner.GetBool(Map(dataHolder));
        }

        private sealed class ConstantProvider : IDataProvider
        {
            private readonly object value;

            public ConstantProvider(object value)
            {
                this.value = value;
            }

            public object Get(object dataHolder) => value;

            public int GetInt(object dataHolder) => 0;

            public double GetDouble(object dataHolder) => 0;

            public bool GetBool(object dataHolder) => false;
        }
    }
}
