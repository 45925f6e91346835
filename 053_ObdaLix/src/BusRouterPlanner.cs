/*
 * Sorts the graph's nodes into bus bands by position: each planner splits the nodes' overall
 * extent along one axis into aNumberOfBuses equal bands, walks them from low to high, and writes a
 * bus index into the Tag of each node whose near or far edge falls in the band. Indices count only
 * bands that received nodes, so they run 0, 1, 2 without gaps.
 */
using System.Collections.Generic;
using System.Linq;
using yWorks.Graph;

namespace ObdaLix
{
  static class BusRouterPlanner
  {
    private const double _tolerance = 0.1;

    internal static void PlanHorizontalBuses(IGraph aGraph, int aNumberOfBuses)
    {
      if (aGraph.Nodes.Count == 0)
      {
        return;
      }

      // The extent runs from the smallest top edge to the largest bottom edge (Y plus Height), so
      // tall nodes widen it.
      var lowestYCoordinate = double.MaxValue;
      var largestYCoordinate = double.MinValue;
      foreach (var logicalLocation in aGraph.Nodes.Select(n => n.Layout))
      {
        var groupLevelY = logicalLocation.Y;
        if (lowestYCoordinate > groupLevelY)
        {
          lowestYCoordinate = groupLevelY;
        }

        groupLevelY += logicalLocation.Height;
        if (largestYCoordinate < groupLevelY)
        {
          largestYCoordinate = groupLevelY;
        }
      }

      // Example: nodes spanning Y 0 to 300 with 3 buses give a range of 100, so the bands start at
      // 0, 100 and 200.
      var busCoordinateRange = (largestYCoordinate - lowestYCoordinate) / aNumberOfBuses;
      if (busCoordinateRange < _tolerance)
      {
        // A band narrower than the tolerance is doubled once before the walk.
        busCoordinateRange += busCoordinateRange;
      }
      var busToAssign = 0;
      var numOfNodesAssignedToTheBus = 0;
      // Nodes already tagged are collected here and skipped by later bands, so each node keeps the
      // first band it touches.
      ISet<INode> usedNodes = new HashSet<INode>();
      var y = lowestYCoordinate;

      do
      {
        var idx = y + busCoordinateRange;
        foreach (var node in aGraph.Nodes.Where(nd => !usedNodes.Contains(nd)))
        {
          var rectangle = node.Layout;
          // Band limits are inclusive, so a node whose top lies exactly on a shared limit, say
          // 100, joins the lower-indexed band.
          if (rectangle.Y >= y && rectangle.Y <= idx)
          {
            node.Tag = busToAssign;
            usedNodes.Add(node);
            numOfNodesAssignedToTheBus += 1;
            continue; // skip other checks
          }
          var lowerBound = rectangle.Y + rectangle.Height;
          if (lowerBound >= y && lowerBound <= idx)
          {
            node.Tag = busToAssign;
            usedNodes.Add(node);
            numOfNodesAssignedToTheBus += 1;
          }
        }
        // The index advances only when this band got a node, so empty bands consume no bus id.
        if (numOfNodesAssignedToTheBus > 0)
        {
          numOfNodesAssignedToTheBus = 0;
          ++busToAssign;
        }

      } while ((y += busCoordinateRange) < largestYCoordinate);
    }

    /// <summary>
    /// Same banding as PlanHorizontalBuses, but along X using left and right edges (X plus Width).
    /// </summary>
    internal static void PlanVerticalBuses(IGraph aGraph, int aNumberOfBuses)
    {
      if (aGraph.Nodes.Count == 0)
      {
        return;
      }
      var lowestXCoordinate = double.MaxValue;
      var largestXCoordinate = double.MinValue;
      foreach (var logicalLocation in aGraph.Nodes.Select(n => n.Layout))
      {
        var groupLevelX = logicalLocation.X;
        if (lowestXCoordinate > groupLevelX)
        {
          lowestXCoordinate = groupLevelX;
        }

        groupLevelX += logicalLocation.Width;
        if (largestXCoordinate < groupLevelX)
        {
          largestXCoordinate = groupLevelX;
        }
      }

      var busCoordinateRange = (largestXCoordinate - lowestXCoordinate) / aNumberOfBuses;
      if (busCoordinateRange < _tolerance)
      {
        busCoordinateRange += busCoordinateRange;
      }
      var busToAssign = 0;
      var numOfNodesAssignedToTheBus = 0;
      ISet<INode> usedNodes = new HashSet<INode>();
      var x = lowestXCoordinate;

      do
      {
        var idx = x + busCoordinateRange;
        foreach (var node in aGraph.Nodes.Where(nd => !usedNodes.Contains(nd)))
        {
          // map rectangle to each bus
          var rectangle = node.Layout;
          if (rectangle.X >= x && rectangle.X <= idx)
          {
            node.Tag = busToAssign;
            usedNodes.Add(node);
            numOfNodesAssignedToTheBus += 1;
            continue;
          }
          var rightBound = rectangle.X + rectangle.Width;

          if (rightBound >= x && rightBound <= idx)
          {
            node.Tag = busToAssign;
            usedNodes.Add(node);
            numOfNodesAssignedToTheBus += 1;
          }
        }
        if (numOfNodesAssignedToTheBus > 0)
        {
          numOfNodesAssignedToTheBus = 0;
          ++busToAssign;
        }        

      } while ((x += busCoordinateRange) < largestXCoordinate);
    }
  }
}
