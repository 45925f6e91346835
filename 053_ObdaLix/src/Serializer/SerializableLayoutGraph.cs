/*
 * Builds a plain, JSON-ready snapshot of a graph: each node's size, center, degrees and 1-based
 * index, and each edge's endpoints. It can start from a yFiles LayoutGraph or from an
 * ObdaLixObjectArray. For a LayoutGraph, the constructor fetches the grouping data providers and
 * ReverseGroupNodesMap indexes group nodes by id. Only then are nodes created, so each child can
 * resolve its parent's index. For the object array, nodes are numbered in array order, and each
 * connection becomes an edge that adds to its endpoints' degree counters.
 */
using System.Collections.Generic;
using System.Linq;
using yWorks.Algorithms;
using yWorks.Layout;
using yWorks.Layout.Grouping;
using yWorks.Layout.Grid;
using yWorks.Algorithms.Geometry;

namespace ObdaLix.Serializer;

public class SerializableLayoutGraph
{
    /// <summary>
    /// Maps nodes to booleans indicating whether or not they are group nodes.
    /// </summary>
    private readonly INodeMap groupNodesMap;

    /// <summary>
    /// Maps contained nodes to the identifier of their parent node.
    /// </summary>
    private readonly INodeMap parentNodeIdsMap;

    /// <summary>
    /// Maps nodes to identifiers.
    /// </summary>
    private readonly INodeMap nodeIdsMap;

    /// <summary>
    /// Maps group nodes to <see cref="Insets"/> instances.
    /// </summary>
    private readonly INodeMap groupInsetsMap;

    /// <summary>
    /// Maps group nodes to <see cref="PartitionGrid"/>s.
    /// </summary>
    private readonly INodeMap groupGridMap;

    /// <summary>
    /// Indicates whether or not grouping data providers are present.
    /// </summary>
    private readonly bool _probeForGrouping;

    private readonly LayoutGraph _graph;
    private readonly Dictionary<object, Node> _reverseGroupNodesMap;

    /// <summary>
    /// Every grouping lookup depends on node ids: the other maps are fetched only when the node-id
    /// provider exists. Grouping is probed only when the parent-id and group-flag maps exist as
    /// well; the insets and grid maps stay optional.
    /// </summary>
    private SerializableLayoutGraph(LayoutGraph g)
    {
        _graph = g;
        nodeIdsMap = g.GetDataProvider(GroupingKeys.NodeIdDpKey) as INodeMap;
        if (nodeIdsMap != null)
        {
            parentNodeIdsMap = g.GetDataProvider(GroupingKeys.ParentNodeIdDpKey) as INodeMap;
            groupNodesMap = g.GetDataProvider(GroupingKeys.GroupDpKey) as INodeMap;
            groupInsetsMap = g.GetDataProvider(GroupingKeys.GroupNodeInsetsDpKey) as INodeMap;
            groupGridMap = g.GetDataProvider(RecursiveGroupLayout.GroupNodePartitionGridDpKey) as INodeMap;
            _probeForGrouping = parentNodeIdsMap != null && groupNodesMap != null;
        }
        else
        {
            _probeForGrouping = false;
        }

        _reverseGroupNodesMap = new Dictionary<object, Node>();
    }

    /// <summary>
    /// This method creates a dictionary that maps node identifiers to their respective
    /// instance, as far as group nodes are concerned.
    /// </summary>
    private void ReverseGroupNodesMap()
    {
        if (!_probeForGrouping)
        {
            return;
        }

        // Clear makes a repeated call rebuild the map instead of accumulating, but Add still
        // throws ArgumentException when two group nodes share an id.
        _reverseGroupNodesMap.Clear();
        foreach (Node node in _graph.Nodes)
        {
            object o = groupNodesMap.Get(node);
            // A missing or false entry marks a non-group node; the entry is unboxed as bool, so a
            // non-bool value throws InvalidCastException.
            if (o != null && (bool) o)
            {
                object id = nodeIdsMap.Get(node);
                if (id != null)
                {
                    _reverseGroupNodesMap.Add(id, node);
                }
            }
        }
    }

    public IEnumerable<SerializableNode> Nodes { get; private set; }
    public IEnumerable<SerializableEdge> Edges { get; private set; }
    internal static SerializableLayoutGraph Create(LayoutGraph g)
    {
        var slg = new SerializableLayoutGraph(g);
        // This must run before the node projection below, because ProbeForGrouping resolves parent
        // indices through the reverse map.
        slg.ReverseGroupNodesMap();
        // ToArray runs the projection once here, so enumerating Nodes later does not rebuild the
        // nodes.
        slg.Nodes = g.Nodes.Select(n => SerializableNode.Create(n, slg)).ToArray();
        slg.Edges = g.Edges.Select(e => SerializableEdge.Create(e, g)).ToArray();
        return slg;
    }

    internal static SerializableLayoutGraph Create(ObdaLixObjectArray loa)
    {
        var nl = new List<SerializableNode>(loa.Count);
        var mapIndexById = new Dictionary<ObdaLixObject, int>();

        // A node's index is its position plus one, so the object at position 0 becomes node 1,
        // matching the +1 shift used for LayoutGraph nodes.
        for (var i = 0; i < loa.Count; ++i)
        {
            var nodeIndex = i + 1;
            var o = loa[i];
            var n = SerializableNode.Create(o, nodeIndex);
            nl.Add(n);
            mapIndexById.Add(o, nodeIndex);
        }

        var edgeIndex = 0;

        var el = new List<SerializableEdge>();
        // Edges are numbered 1, 2, 3… in the order the objects and then their connections are
        // visited. Each connection's ToObject must be in the array, or the lookup throws
        // KeyNotFoundException.
        for (var i = 0; i < loa.Count; ++i)
        {
            var ox = loa[i];
            foreach (ObdaLixConnection cx in ox.Connections)
            {
                ++edgeIndex;
                var e = SerializableEdge.Create(edgeIndex, mapIndexById[ox], mapIndexById[cx.ToObject], cx, loa, nl);
                el.Add(e);
            }
        }

        // The wrapper is built over an empty DefaultLayoutGraph, so no grouping data is found and
        // only the Nodes and Edges assigned here carry content.
        return new SerializableLayoutGraph(new DefaultLayoutGraph()) {Nodes = nl, Edges = el};
    }

    public class SerializableEdge
    {
        public int Index { get; private set; }
        public int SourceNodeIndex { get; private set; }
        public int TargetNodeIndex { get; private set; }
        public double SourcePointX { get; private set; }
        public double SourcePointY { get; private set; }
        public double TargetPointX { get; private set; }
        public double TargetPointY { get; private set; }
        /// <summary>
        /// Edge Index is the graph's 0-based edge index, while both node indices are shifted by one
        /// to match SerializableNode.Index.
        /// </summary>
        internal static SerializableEdge Create(Edge e, LayoutGraph g)
        {
            YPointPath path = g.GetPoints(e);
            // A path with fewer than two points has no segments, so both endpoints fall back to a
            // default-constructed YPoint.
            YPoint first = path.LineSegmentCount > 0 ? path.First : new YPoint();
            YPoint last = path.LineSegmentCount > 0 ? path.Last : new YPoint();
            return new SerializableEdge
            {
                Index = e.Index,
                SourceNodeIndex = e.Source.Index + 1,
                TargetNodeIndex = e.Target.Index + 1,
                SourcePointX = first.X,
                SourcePointY = first.Y,
                TargetPointX = last.X,
                TargetPointY = last.Y,
            };
        }

        /// <summary>
        /// The endpoint coordinates come from the first and last bend points. An edge without bend
        /// points keeps 0.0 for all four coordinates. The edge is also counted in the degree fields
        /// of both endpoint nodes.
        /// </summary>
        internal static SerializableEdge Create(int edgeIndex, int sourceNodeIndex, int targetNodeIndex, ObdaLixConnection conn,
            ObdaLixObjectArray lobjs,
            IList<SerializableNode> nodes)
        {
            ObdaLixBendPointsArray bendPoints = conn.BendPoints;

            var e = new SerializableEdge
            {
                Index = edgeIndex,
                SourceNodeIndex = sourceNodeIndex,
                TargetNodeIndex = targetNodeIndex,
            };

            // With exactly one bend point, the source and target coordinates are the same point.
            if (bendPoints != null && bendPoints.Count > 0)
            {
                PointD aj = bendPoints[0];
                e.SourcePointX = aj.X;
                e.SourcePointY = aj.Y;

                PointD bj = bendPoints[bendPoints.Count - 1];
                e.TargetPointX = bj.X;
                e.TargetPointY = bj.Y;
            }

            // Indices are 1-based, so node 3 is nodes[2]; this depends on nodes being in the order
            // the array overload of Create numbered them.
            SerializableNode source = nodes[sourceNodeIndex - 1];
            SerializableNode target = nodes[targetNodeIndex - 1];


            // For a connection from an object to itself, this node's Degree rises by 2 and its
            // InDegree and OutDegree by 1 each.
            source.AddOutgoingConnection();
            target.AddIncomingConnection();
            return e;
        }
    }

    /// <summary>
    /// A serializable Node instance.
    /// </summary>
    public class SerializableNode
    {
        /// <summary>
        /// For LayoutGraph nodes these come from the graph; for array nodes they start at 0 and are
        /// counted as edges are created.
        /// </summary>
        public int Degree { get; private set; }
        public int InDegree { get; private set; }
        public int OutDegree { get; private set; }
        public int Index { get; private set; }
        public double CenterX { get; private set; }
        public double CenterY { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }

        /// <summary>
        /// ParentIndex stays 0 when no parent is found; since real indices start at 1, 0 means no
        /// parent. Insets stays null and the table counts stay 0 for nodes without that data.
        /// </summary>
        public int ParentIndex { get; private set; }
        public double[] Insets { get; private set; }
        public int TableRows { get; private set; }
        public int TableColumns { get; private set; }

        private SerializableNode()
        {
        }

        /// <summary>
        /// Size comes from GetSize and position from GetCenter; the index is shifted by one, so
        /// graph node 0 becomes 1.
        /// </summary>
        internal static SerializableNode Create(Node n, LayoutGraph g)
        {
            YDimension bb = g.GetSize(n);
            YPoint c = g.GetCenter(n);

            return new SerializableNode()
            {
                Degree = n.Degree,
                InDegree = n.InDegree,
                OutDegree = n.OutDegree,
                Index = n.Index + 1,
                Width = bb.Width,
                Height = bb.Height,
                CenterX = c.X,
                CenterY = c.Y
            };
        }

        internal static SerializableNode Create(Node n, SerializableLayoutGraph sg)
        {
            SerializableNode sn = Create(n, sg._graph);
            ProbeForGrouping(n, sg, sn);
            return sn;
        }

        /// <summary>
        /// Group nodes get insets and grid dimensions; other nodes get a parent index. A group node
        /// without insets returns early, so its TableRows and TableColumns stay 0 even if a grid
        /// exists.
        /// </summary>
        private static void ProbeForGrouping(Node n, SerializableLayoutGraph sg, SerializableNode sn)
        {
            if (!sg._probeForGrouping)
            {
                return;
            }

            object o = sg.groupNodesMap.Get(n);
            if (o != null && (bool) o)
            {
                var i = sg.groupInsetsMap?.Get(n) as Insets;
                if (i == null)
                {
                    return;
                }
                sn.Insets = new[] {i.left, i.top, i.right, i.bottom};

                if (sg.groupGridMap != null)
                {
                    PartitionGrid grid = sg.groupGridMap.Get(n) as PartitionGrid;
                    if (grid != null)
                    {
                        sn.TableRows = grid.Rows.Count();
                        sn.TableColumns = grid.Columns.Count();
                    }
                }
            }
            else
            {
                // The parent id is resolved through the reverse map, which holds only flagged
                // group nodes, so a parent that is not flagged as a group is not recorded.
                object id = sg.parentNodeIdsMap.Get(n);
                if (id != null)
                {
                    Node grp;
                    if (sg._reverseGroupNodesMap.TryGetValue(id, out grp))
                    {
                        sn.ParentIndex = grp.Index + 1;
                    }
                }
            }
        }

        internal void AddIncomingConnection()
        {
            ++Degree;
            ++InDegree;
        }

        internal void AddOutgoingConnection()
        {
            ++Degree;
            ++OutDegree;
        }

        /// <summary>
        /// Degree fields start at 0 here and are filled in by the edge factory as connections are
        /// processed.
        /// </summary>
        internal static SerializableNode Create(ObdaLixObject n, int index)
        {
            return new SerializableNode()
            {
                Index = index,
                CenterX = n.CenterX,
                CenterY = n.CenterY,
                Width = n.Width,
                Height = n.Height,
            };
        }
    }
}
