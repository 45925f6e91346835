// Stand-in for yFiles' yWorks.Graph.DefaultGraph (not served by NuGet): a plain in-memory graph of nodes with boxes and edges with bends.
using System.Collections.Generic;
using yWorks.Geometry;
using yWorks.Graph.Styles;

namespace yWorks.Graph
{
    public class DefaultGraph : IGraph
    {
        private readonly List<INode> nodes = new List<INode>();
        private readonly List<IEdge> edges = new List<IEdge>();

        public IReadOnlyCollection<INode> Nodes => nodes.AsReadOnly();

        public IReadOnlyCollection<IEdge> Edges => edges.AsReadOnly();

        /// <summary>
        /// The style argument is dropped and never stored, unlike yFiles' DefaultGraph, which keeps
        /// the style given here for drawing the node.
        /// </summary>
        public INode CreateNode(RectD layout, INodeStyle style, object tag)
        {
            var node = new SimpleNode { Box = new MutableRectangle(layout), Tag = tag };
            nodes.Add(node);
            return node;
        }

        /// <summary>
        /// The style argument is dropped here too, while yFiles keeps it as the edge's style.
        /// </summary>
        public IEdge CreateEdge(INode source, INode target, IEdgeStyle style, object tag)
        {
            var edge = new SimpleEdge(new SimplePort(source), new SimplePort(target)) { Tag = tag };
            edges.Add(edge);
            return edge;
        }

        public void SetNodeLayout(INode node, RectD layout) => ((SimpleNode)node).Box = new MutableRectangle(layout);

        public void ClearBends(IEdge edge) => ((SimpleEdge)edge).BendList.Clear();

        public void AddBend(IEdge edge, PointD location) => ((SimpleEdge)edge).BendList.Add(new SimpleBend(location));

        public void SetPortLocation(IPort port, PointD location) => ((SimplePort)port).Location = location;

        private sealed class MutableRectangle : IRectangle
        {
            public MutableRectangle(RectD r)
            {
                X = r.X;
                Y = r.Y;
                Width = r.Width;
                Height = r.Height;
            }

            public double X { get; }

            public double Y { get; }

            public double Width { get; }

            public double Height { get; }
        }

        private sealed class SimpleNode : INode
        {
            public IRectangle Box;

            public IRectangle Layout => Box;

            public object Tag { get; set; }
        }

        private sealed class SimplePort : IPort
        {
            public SimplePort(INode owner)
            {
                Owner = owner;
            }

            public INode Owner { get; }

            public PointD? Location;

            public PointD GetLocation()
            {
                if (Location.HasValue)
                {
                    return Location.Value;
                }
                var b = Owner.Layout;
                return new PointD(b.X + b.Width / 2, b.Y + b.Height / 2);
            }
        }

        private sealed class SimpleBend : IBend
        {
            public SimpleBend(PointD location)
            {
                Location = location;
            }

            public IPoint Location { get; }
        }

        private sealed class SimpleEdge : IEdge
        {
            public readonly List<IBend> BendList = new List<IBend>();

            public SimpleEdge(IPort source, IPort target)
            {
                SourcePort = source;
                TargetPort = target;
            }

            public IPort SourcePort { get; }

            public IPort TargetPort { get; }

            public IReadOnlyList<IBend> Bends => BendList.AsReadOnly();

            public object Tag { get; set; }
        }
    }
}
