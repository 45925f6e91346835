/*
 * Routes connectors as buses: it converts the objects into a graph, lets BusRouterPlanner tag
 * nodes with bus ids, maps each edge to a bus descriptor from its end nodes' tags, runs the yFiles
 * BusRouter, optionally under a time limit, and writes the result back into the connections.
 */
#region Using directives

using yWorks.Geometry;
using yWorks.Graph;
using yWorks.Graph.Styles;
using yWorks.Layout;
using yWorks.Layout.Router;

#endregion

namespace ObdaLix
{
public static class ConnectorsBusRoutingLayout
  {
    public enum BusOrientation
    {
      Horizontal = 0,
      Vertical = 1
    }


    public static bool ApplyLayout(ObdaLixObjectArray aLayoutObjects, BusOrientation anOrientation,
      int aPreferredNumberOfBuses, int? maxLayoutCalcDuration)
    {
      // A negative count is rejected; zero requests no routing and returns true without touching
      // the connectors.
      if (aPreferredNumberOfBuses < 0)
      {
        throw new System.ArgumentException("Number of buses must be non-negative", nameof(aPreferredNumberOfBuses));
      }

      if (aPreferredNumberOfBuses == 0) { return true; }
      var graph = BusRoutingGraphAdapter.ConvertToGraph(aLayoutObjects);

      if (anOrientation == BusOrientation.Horizontal)
      {
        BusRouterPlanner.PlanHorizontalBuses(graph, aPreferredNumberOfBuses);
      }
      else
      {
        BusRouterPlanner.PlanVerticalBuses(graph, aPreferredNumberOfBuses);
      }

      // assign bus descriptors
      var busDescriptors = new ItemMapping<IEdge, BusDescriptor>
      {
        Delegate = edge => (edge.GetSourceNode().Tag ?? edge.GetTargetNode().Tag) is object id
          ? new BusDescriptor(id, 1, 1)
          : null
      };

      // prepare bus router layout
      var busRouterData = new BusRouterData
      {
        EdgeDescriptors = busDescriptors
      };

      var busRouter = new BusRouter
      {
        PreferredBackboneSegmentCount = 1,
        MinimumBusConnectionsCount = 1
      };

      if (!maxLayoutCalcDuration.HasValue)
      {
        // run bus routing layout
        graph.ApplyLayout(busRouter, busRouterData);
      }
      else
      {
        // The limit is in seconds; the router's abort handler is passed so the runner can cancel a
        // calculation that exceeds it.
        var maxDuration = System.TimeSpan.FromSeconds(maxLayoutCalcDuration.Value);
        var abortHandler = busRouterData.AbortHandler;
        var runner = new LayoutCalculationRunner();
        bool res = runner.RunLayoutCalculation(() => { graph.ApplyLayout(busRouter, busRouterData); },
          maxDuration, abortHandler);
        // Connectors are written back even when the run timed out, and the runner's result, false
        // on timeout, is returned.
        BusRoutingGraphAdapter.ApplyConnectorsLayout(graph);
        return res;
      }

      BusRoutingGraphAdapter.ApplyConnectorsLayout(graph);
      return true;
    }
  }
}
