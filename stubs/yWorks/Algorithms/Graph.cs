// Stand-in for yFiles' yWorks.Algorithms.Graph (not served by NuGet): a plain directed graph with data providers, only the members this product calls.
using System.Collections.Generic;
using System.Linq;

namespace yWorks.Algorithms
{
    public class Graph
    {
        private readonly List<Node> nodes = new List<Node>();
        private readonly List<Edge> edges = new List<Edge>();
        private readonly Dictionary<object, IDataProvider> dataProviders = new Dictionary<object, IDataProvider>();

        public NodeList Nodes => new NodeList(nodes);

        public EdgeList Edges => new EdgeList(edges);

        public int NodeCount => nodes.Count;

        public int EdgeCount => edges.Count;

        public bool Empty => nodes.Count == 0;

        public virtual Node CreateNode()
        {
            var node = new Node(this, nodes.Count);
            nodes.Add(node);
            OnNodeCreated(node);
            return node;
        }

        public virtual Edge CreateEdge(Node source, Node target)
        {
            var edge = new Edge(this, source, target, edges.Count);
            edges.Add(edge);
            source.outEdges.Add(edge);
            target.inEdges.Add(edge);
            OnEdgeCreated(edge);
            return edge;
        }

        public virtual void RemoveNode(Node node)
        {
            foreach (var e in node.Edges.ToList())
            {
                RemoveEdge(e);
            }
            nodes.Remove(node);
            Reindex();
        }

        public virtual void RemoveEdge(Edge edge)
        {
            edge.Source.outEdges.Remove(edge);
            edge.Target.inEdges.Remove(edge);
            edges.Remove(edge);
            Reindex();
        }

        public bool Contains(Node node) => node != null && nodes.Contains(node);

        public bool Contains(Edge edge) => edge != null && edges.Contains(edge);

        public INodeCursor GetNodeCursor() => new NodeCursor(nodes.ToList());

        public IEdgeCursor GetEdgeCursor() => new EdgeCursor(edges.ToList());

        public Node[] GetNodeArray() => nodes.ToArray();

        public Edge[] GetEdgeArray() => edges.ToArray();

        public INodeMap CreateNodeMap() => new DataMap();

        public IEdgeMap CreateEdgeMap() => new DataMap();

        /// <summary>
        /// Does nothing in this stub, whereas yFiles uses this call to release the resources the
        /// map holds.
        /// </summary>
        public void DisposeNodeMap(INodeMap map)
        {
        }

        /// <summary>
        /// Does nothing in this stub, unlike the yFiles call.
        /// </summary>
        public void DisposeEdgeMap(IEdgeMap map)
        {
        }

        public void AddDataProvider(object key, IDataProvider provider) => dataProviders[key] = provider;

        public IDataProvider GetDataProvider(object key) => key != null && dataProviders.TryGetValue(key, out var dp) ? dp : null;

        public void RemoveDataProvider(object key)
        {
            if (key == null)
            {
                return;
            }
            if (!dataProviders.Remove(key))
            {
                // callers also pass the provider itself: remove every registration of it
                foreach (var k in dataProviders.Where(kv => ReferenceEquals(kv.Value, key)).Select(kv => kv.Key).ToList())
                {
                    dataProviders.Remove(k);
                }
            }
        }

        public object[] DataProviderKeys => dataProviders.Keys.ToArray();

        protected virtual void OnNodeCreated(Node node)
        {
        }

        protected virtual void OnEdgeCreated(Edge edge)
        {
        }

        private void Reindex()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].Index = i;
            }
            for (int i = 0; i < edges.Count; i++)
            {
                edges[i].Index = i;
            }
        }
    }
}
