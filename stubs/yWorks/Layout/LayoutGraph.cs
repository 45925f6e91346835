// Stand-in for yFiles' yWorks.Layout.LayoutGraph (not served by NuGet): a graph with node boxes, edge paths and node labels; only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    public abstract class LayoutGraph : Algorithms.Graph
    {
        public abstract INodeLayout GetLayout(Node node);

        public abstract IEdgeLayout GetLayout(Edge edge);

        public abstract INodeLabelLayout[] GetLabelLayout(Node node);

        internal abstract void SetLabelLayouts(Node node, INodeLabelLayout[] labels);

        public YPoint GetLocation(Node node)
        {
            var l = GetLayout(node);
            return new YPoint(l.X, l.Y);
        }

        public void SetLocation(Node node, double x, double y) => GetLayout(node).SetLocation(x, y);

        public void SetLocation(Node node, YPoint location) => GetLayout(node).SetLocation(location.X, location.Y);

        public YDimension GetSize(Node node)
        {
            var l = GetLayout(node);
            return new YDimension(l.Width, l.Height);
        }

        public void SetSize(Node node, double width, double height) => GetLayout(node).SetSize(width, height);

        public void SetSize(Node node, YDimension size) => GetLayout(node).SetSize(size.Width, size.Height);

        public YPoint GetCenter(Node node)
        {
            var l = GetLayout(node);
            return new YPoint(l.X + l.Width / 2, l.Y + l.Height / 2);
        }

        public double GetCenterX(Node node) => GetCenter(node).X;

        public double GetCenterY(Node node) => GetCenter(node).Y;

        public void SetCenter(Node node, double x, double y) => GetLayout(node).SetCenter(x, y);

        public void SetCenter(Node node, YPoint center) => GetLayout(node).SetCenter(center.X, center.Y);

        public double GetX(Node node) => GetLayout(node).X;

        public double GetY(Node node) => GetLayout(node).Y;

        public double GetWidth(Node node) => GetLayout(node).Width;

        public double GetHeight(Node node) => GetLayout(node).Height;

        public YRectangle GetRectangle(Node node)
        {
            var l = GetLayout(node);
            return new YRectangle(l.X, l.Y, l.Width, l.Height);
        }

        public void SetSourcePointRel(Edge edge, YPoint point) => GetLayout(edge).SourcePoint = point;

        public void SetTargetPointRel(Edge edge, YPoint point) => GetLayout(edge).TargetPoint = point;

        public YPoint GetSourcePointRel(Edge edge) => GetLayout(edge).SourcePoint;

        public YPoint GetTargetPointRel(Edge edge) => GetLayout(edge).TargetPoint;

        public YPoint GetSourcePointAbs(Edge edge) => GetCenter(edge.Source) + GetLayout(edge).SourcePoint;

        public YPoint GetTargetPointAbs(Edge edge) => GetCenter(edge.Target) + GetLayout(edge).TargetPoint;

        public void SetSourcePointAbs(Edge edge, YPoint point) => GetLayout(edge).SourcePoint = point - GetCenter(edge.Source);

        public void SetTargetPointAbs(Edge edge, YPoint point) => GetLayout(edge).TargetPoint = point - GetCenter(edge.Target);

        /// <summary>The bends (control points) of the edge.</summary>
        public YPointPath GetPoints(Edge edge) => new YPointPath(GetPointList(edge));

        /// <summary>The bends (control points) of the edge, as a new list.</summary>
        public IList<YPoint> GetPointList(Edge edge)
        {
            var l = GetLayout(edge);
            var result = new List<YPoint>();
            for (int i = 0; i < l.PointCount(); i++)
            {
                result.Add(l.GetPoint(i));
            }
            return result;
        }

        public void SetPoints(Edge edge, IEnumerable<YPoint> points)
        {
            var l = GetLayout(edge);
            l.ClearPoints();
            foreach (var p in points)
            {
                l.AddPoint(p.X, p.Y);
            }
        }

        /// <summary>The whole path: source port, bends, target port, in absolute coordinates.</summary>
        public IList<YPoint> GetPath(Edge edge)
        {
            var path = new List<YPoint> { GetSourcePointAbs(edge) };
            path.AddRange(GetPoints(edge));
            path.Add(GetTargetPointAbs(edge));
            return path;
        }

        public void MoveNode(Node node, double dx, double dy)
        {
            var l = GetLayout(node);
            l.SetLocation(l.X + dx, l.Y + dy);
        }

        public void MoveSubgraph(INodeCursor nodes, double dx, double dy)
        {
            var set = new HashSet<Node>();
            for (nodes.ToFirst(); nodes.Ok; nodes.Next())
            {
                set.Add(nodes.Node);
                MoveNode(nodes.Node, dx, dy);
            }
            foreach (var e in Edges.Where(e => set.Contains(e.Source) && set.Contains(e.Target)))
            {
                var l = GetLayout(e);
                for (int i = 0; i < l.PointCount(); i++)
                {
                    var p = l.GetPoint(i);
                    l.SetPoint(i, p.X + dx, p.Y + dy);
                }
            }
        }

        public Rectangle2D GetBoundingBox(INodeCursor nodes, IEdgeCursor edges)
        {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            void add(double x, double y)
            {
                minX = Math.Min(minX, x);
                minY = Math.Min(minY, y);
                maxX = Math.Max(maxX, x);
                maxY = Math.Max(maxY, y);
            }
            if (nodes != null)
            {
                for (nodes.ToFirst(); nodes.Ok; nodes.Next())
                {
                    var l = GetLayout(nodes.Node);
                    add(l.X, l.Y);
                    add(l.X + l.Width, l.Y + l.Height);
                }
            }
            if (edges != null)
            {
                for (edges.ToFirst(); edges.Ok; edges.Next())
                {
                    foreach (var p in GetPath(edges.Edge))
                    {
                        add(p.X, p.Y);
                    }
                }
            }
            if (minX > maxX)
            {
                return new Rectangle2D(0, 0, -1, -1);
            }
            return new Rectangle2D(minX, minY, maxX - minX, maxY - minY);
        }

        public ILabelLayoutFactory GetLabelFactory() => new LabelLayoutFactory(this);
    }
}
