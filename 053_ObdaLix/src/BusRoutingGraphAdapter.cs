/*
 * Bridges layout objects and a yFiles graph: ConvertToGraph builds one node per object and one
 * edge per connection, tagging each edge with its ObdaLixConnection, and ApplyConnectorsLayout
 * later copies the routed ports and bends back into those connections.
 */
using System.Collections.Generic;
using System.Linq;
using yWorks.Geometry;
using yWorks.Graph;
using yWorks.Graph.Styles;
using yWorks.Layout;
using yWorks.Layout.Router;

namespace ObdaLix
{
  static class BusRoutingGraphAdapter
  {
    internal static IGraph ConvertToGraph(ObdaLixObjectArray aLayoutObjects)
    {
      IGraph graph = new DefaultGraph();
      Dictionary<string, INode> converted = new Dictionary<string, INode>();

      foreach (ObdaLixObject layoutObject in aLayoutObjects)
      {
        // Objects of zero or negative size become 1 unit wide or high, the frame is centered on
        // the object's center, and each node starts with tag 1.
        var width = layoutObject.Width > 0 ? layoutObject.Width : 1;
        var height = layoutObject.Height > 0 ? layoutObject.Height : 1;
        var frame = new RectD(layoutObject.CenterX - width / 2, layoutObject.CenterY - height / 2, width, height);
        var node = graph.CreateNode(frame, (INodeStyle)null, 1);
        // Dictionary.Add throws on a repeated ObjGuid.
        converted.Add(layoutObject.ObjGuid, node);
      }

      foreach (ObdaLixObject layoutObject in aLayoutObjects)
      {
        var node = converted[layoutObject.ObjGuid];
        foreach (ObdaLixConnection connection in layoutObject.Connections)
        {
          // Connections to objects outside the array have no node and are left out of the graph.
          if (converted.TryGetValue(connection.ToObject.ObjGuid, out var connected))
          {
            graph.CreateEdge(node, connected, (IEdgeStyle)null, connection);
          }
        }
      }

      return graph;
    }

    private static PointD YPointToAlfaPointD(IPoint aLocation)
    {
      return new PointD(aLocation.X, aLocation.Y);
    }

    internal static void ApplyConnectorsLayout(IGraph g)
    {
      foreach (var edge in g.Edges)
      {
        var connector = (ObdaLixConnection)edge.Tag;
        if (connector != null)
        {
          connector.SourceAnchor = YPointToAlfaPointD(edge.SourcePort.GetLocation());
          connector.TargetAnchor = YPointToAlfaPointD(edge.TargetPort.GetLocation());
          var alfaBendPoints = connector.BendPoints;
          // Old bends are cleared so the connector holds only the newly routed points, in the
          // edge's bend order.
          alfaBendPoints.Clear();
          foreach (var pnt in edge.Bends.Select(b => YPointToAlfaPointD(b.Location)))
          {
            alfaBendPoints.Add(pnt);
          }
        }
      }
    }
  }
}
