/*
 * Builds a yWorks layout graph from ObdaLix objects arranged as node-in-node groups, runs a
 * grouping layout over it, and copies the resulting geometry back onto the objects. MakeLayout
 * calls CreateLayoutGraph, which fills node maps for the group flag, id, parent id, insets,
 * per-group layout and partition grid. It uses RectangleContainerPacker to size each group and its
 * children according to the group's resize model, then adds edges for connections between objects
 * that got nodes. The graph goes to ObdaLixMaker together with a factory for a
 * RecursiveGroupLayout, and UpdateLayoutObjectsFromGraph reads the node and edge id maps to write
 * positions, sizes, anchors and bend points back.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;

using yWorks.Layout;
using yWorks.Layout.Grid;
using yWorks.Layout.Grouping;
using yWorks.Layout.Tabular;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;

using static QuanoLix.LogHelper;

namespace ObdaLix.NodeInNodeRendering;

static public class InNodeModeLayoutMaker
  {
  /// <summary>
  /// The objects in aLayoutObjects are changed in place; the returned collection holds only those
  /// that received a node in the graph, and Success is whatever the layout maker reported.
  /// </summary>
  static public (bool Success, ICollection<ObdaLixObject> UpdatedLayoutObjects) MakeLayout(
    ObdaLixObjectArray aLayoutObjects,
    ObdaLixDescr? aDescr,
    RectangleD aBounds,
    int? maxDuration
    )
    {
    try
      {
      var layoutMaker = new ObdaLixMaker(maxDuration);

      LayoutGraph gr = CreateLayoutGraph(aLayoutObjects);

      var layoutSucceeded = true;

      // The descriptor is dropped here (null is passed) and the factory ignores the algorithm it
      // is given, so the layout is always a single condensed circle spanning aBounds, wrapped in
      // the grouping layout.
      if(aDescr != null && aDescr.SpecialType == "DefaultDiagramLayout" && aDescr.Layouter is CircularLayouterDef)
        {
        // specific handling for "default diagram layout" using a circular layouter definition that should create a star-shaped spaced diagram
        layoutSucceeded = layoutMaker.MakeLayout(gr, null, aBounds, _ => CreateCondensedGroupingLayout(aBounds), true);
        }
      else
        {
        // Passed as a method group, so the maker decides the base algorithm that
        // CreateGroupingLayout wraps.
        layoutSucceeded = layoutMaker.MakeLayout(gr, aDescr, aBounds, CreateGroupingLayout);
        }

      // Geometry is written back even when layoutSucceeded is false, so callers get whatever
      // positions the graph holds.
      var updatedLayoutObjects = UpdateLayoutObjectsFromGraph(gr);

      return (Success: layoutSucceeded, UpdatedLayoutObjects: updatedLayoutObjects);
      }
    catch(Exception ex)
      {
      WriteDebug(LogSubjects.Model, ex.Message, ex);
      // The exception is rethrown unchanged after logging, so the caller still sees the failure.
      throw;
      }
    }

  static private ILayoutAlgorithm CreateCondensedGroupingLayout(RectangleD aBounds)
    {
    // Unlike CreateSequentialPlacementAlgorithm, the area keeps the X and Y offset of aBounds.
    var condensedCircularLayout = new SingleCircleCondensedLayout() { Area = new YRectangle(aBounds.X, aBounds.Y, aBounds.Width, aBounds.Height) };
    var groupLayout = CreateGroupingLayout(condensedCircularLayout);

    return groupLayout;
    }

  static private ILayoutAlgorithm CreateGroupingLayout(ILayoutAlgorithm aBaseAlgorithm)
    {
    // The recursive layout lays out each group's content separately; groups with an entry in
    // GroupNodeLayoutDpKey (set in CreateLayoutGraph) use that layout instead of aBaseAlgorithm.
    var groupLayout = new RecursiveGroupLayout(aBaseAlgorithm)
      {
      AutoAssignPortCandidates = true,
      ConsiderEmptyGroups = false,
      GroupBoundsCalculator = new LeaveGroupNodeSizeGroupBoundsCalculator()
      };

    return groupLayout;
    }

  static private ILayoutAlgorithm CreateSequentialPlacementAlgorithm(RectangleD aBounds, double aNodeSpacing)
    {
    // The area is anchored at the origin and uses only the width and height of aBounds.
    var layout = new SideBySideFillAreaLayout()
      {
      Area = new YRectangle(0, 0, aBounds.Width, aBounds.Height),
      Spacing = aNodeSpacing
      };
    return layout;
    }

  static private LayoutGraph CreateLayoutGraph(
    ObdaLixObjectArray aLayoutObjects
    )
    {

    var gr = new DefaultLayoutGraph();

    // These maps are registered below under the grouping and recursive-layout keys, which is how
    // the layout algorithms learn group membership, ids, insets, per-group layouts and grids.
    var groupNodesMap = gr.CreateNodeMap();
    var nodeIdsMap = gr.CreateNodeMap();

    var parentNodesMap = gr.CreateNodeMap();
    var groupNodeInsetsMap = gr.CreateNodeMap();

    var groupNodeLayoutMap = gr.CreateNodeMap();
    var groupNodePartitionGridMap = gr.CreateNodeMap();

    // Links each object to its node. It stops group nodes from being created twice and lets
    // connections find their target nodes later. Dictionary.Add throws if an object is registered
    // twice.
    var nodesHash = new Dictionary<ObdaLixObject, Node>();

    gr.AddDataProvider(GroupingKeys.GroupDpKey, groupNodesMap);
    gr.AddDataProvider(GroupingKeys.NodeIdDpKey, nodeIdsMap);
    gr.AddDataProvider(GroupingKeys.ParentNodeIdDpKey, parentNodesMap);

    gr.AddDataProvider(GroupingKeys.GroupNodeInsetsDpKey, groupNodeInsetsMap);
    gr.AddDataProvider(RecursiveGroupLayout.GroupNodeLayoutDpKey, groupNodeLayoutMap);
    gr.AddDataProvider(RecursiveGroupLayout.GroupNodePartitionGridDpKey, groupNodePartitionGridMap);

    // Every node created here is flagged as a group, including the loose top-level objects created
    // at 173.
    Node createGroup(
      ObdaLixObject groupItem
      )
      {
      Node group = gr.CreateNode();

      nodesHash.Add(groupItem, group); // register created group node in hash

      // set a data tag marking the node id of the node
      nodeIdsMap.Set(group, groupItem);

      // set a data tag marking the node as group node
      groupNodesMap.Set(group, true);

      return group;
      }

    void setupNodeSize(
      Node aNode,
      double width,
      double height
      )
      {
      gr.SetSize(aNode, width, height);
      }

    // Applies the same padding to every row and every column as cell insets, so each cell carries
    // the child padding on all four sides.
    void setupGrid(
      PartitionGrid grd,
      AlfaDRect aPadding
      )
      {
      foreach(var row in grd.Rows)
        {
        row.TopInset = aPadding.Top;
        row.BottomInset = aPadding.Bottom;
        }

      foreach(var col in grd.Columns)
        {
        col.LeftInset = aPadding.Left;
        col.RightInset = aPadding.Right;
        }
      }

    // A single TabularLayout instance is shared by every group node that gets children.
    var layoutGroupNodes = new TabularLayout()
      {
      LayoutPolicy = LayoutPolicy.FixedSize,
      };

    // Objects are bucketed by their container; objects without one fall into the null-key bucket.
    foreach(var loGroup in aLayoutObjects.GroupBy(obj => obj.NodeInNodeGroupObject))
      {
      ObdaLixObject? groupLO = loGroup.Key;

      // Loose objects already created as containers of another bucket are skipped, so the order of
      // buckets does not matter.
      if(groupLO == null)
        {
        // a null key is used by grouping to denote the top level group grouping loose child nodes
        foreach(var item in loGroup.Where(lo => !nodesHash.ContainsKey(lo)))
          {
          var itemNode = createGroup(item);
          setupNodeSize(itemNode, item.Width, item.Height);
          }
        continue;
        }

      // If the container also appeared as a loose object in an earlier null bucket, its existing
      // node is reused.
      if(!nodesHash.TryGetValue(groupLO, out Node? groupNode))
        {
        groupNode = createGroup(groupLO);
        }

      // Tells the recursive layout to arrange this group's children with the shared tabular
      // layout.
      groupNodeLayoutMap.Set(groupNode, layoutGroupNodes);

      var groupInsets = groupLO.NodeInNodeInsets;

      var loItems = loGroup.ToArray();
      var itemCount = loItems.Length;

      // Example: a group 200 wide with left and right insets of 10 has 180 free width for
      // children.
      var availableFreeSpaceWidth = groupLO.Width - (groupInsets.Left + groupInsets.Right);
      var availableFreeSpaceHeight = groupLO.Height - (groupInsets.Top + groupInsets.Bottom);

      // With no children or no interior space, the group keeps its size and no child nodes are
      // created. Those children are then neither updated nor connected.
      if(itemCount == 0 || availableFreeSpaceWidth <= 0 || availableFreeSpaceHeight <= 0)
        {
        setupNodeSize(groupNode, groupLO.Width, groupLO.Height);
        }
      else
        {
        // calculate max width and height of the contained group items
        var (maxItemWidth, maxItemHeight) = loItems.Aggregate(Tuple.Create(0.0, 0.0),
                                                              getMaxItemSize);

        // Values not listed here create no child nodes, and the group node keeps the default size
        // given by the graph.
        switch(groupLO.NodeInNodeResizing)
          {
          // The cell is the largest child plus padding on both sides. The packer grows the free
          // area while keeping its aspect ratio, limited by the maximum child count and maximum
          // container size.
          case AlfaDiagramNodeInNodeResizeModel.KeepChildNodeSize:
            {
            (var containerSize, var containerColumns, var containerRows, var countedItems) = RectangleContainerPacker.PackItemsInflatingContainer(new AlfaDSize(maxItemWidth + groupLO.NodeInNodeChildNodePadding + groupLO.NodeInNodeChildNodePadding, maxItemHeight + groupLO.NodeInNodeChildNodePadding + groupLO.NodeInNodeChildNodePadding),
                                                                                                                                                  itemCount,
                                                                                                                                                  new AlfaDSize(availableFreeSpaceWidth, availableFreeSpaceHeight),
                                                                                                                                                  groupLO.NodeInNodeMaximalNumberOfChildNodes,
                                                                                                                                                  groupLO.NodeInNodeMaximalContainterNodeSize
                                                                                                                                                  );

            // A zero grid dimension means nothing was packed, so the group keeps its own size
            // without children.
            if(containerColumns == 0 || containerRows == 0)
              {
              setupNodeSize(groupNode, groupLO.Width, groupLO.Height);
              break;
              }
            // The insets grow in proportion to the container. Example: free width 180 inflated to
            // 360 gives a ratio of 2, so a left inset of 10 becomes 20. The width ratio is also
            // used for the top and bottom insets.
            var sizeRatio = containerSize.Width / availableFreeSpaceWidth;

            var ciLeftPadding = groupInsets.Left * sizeRatio;
            var ciRightPadding = groupInsets.Right * sizeRatio;
            var ciTopPadding = groupInsets.Top * sizeRatio;
            var ciBottomPadding = groupInsets.Bottom * sizeRatio;

            // The group becomes the inflated container plus the scaled insets, e.g. 360 + 20 + 20
            // = 400 wide.
            setupNodeSize(groupNode,
                          containerSize.Width + ciLeftPadding + ciRightPadding,
                          containerSize.Height + ciTopPadding + ciBottomPadding);

            var grid = new PartitionGrid(containerColumns, containerRows);

            var gridPadding = AlfaDRect.FromLTRB(groupLO.NodeInNodeChildNodePadding,
                                                 groupLO.NodeInNodeChildNodePadding,
                                                 groupLO.NodeInNodeChildNodePadding,
                                                 groupLO.NodeInNodeChildNodePadding);
            setupGrid(grid, gridPadding);

            groupNodePartitionGridMap.Set(groupNode, grid);

            // Insets takes its values in the order top, left, bottom, right.
            groupNodeInsetsMap.Set(groupNode, new Insets(ciTopPadding,
                                                         ciLeftPadding,
                                                         ciBottomPadding,
                                                         ciRightPadding));

            // Only the children the packer counted get nodes. The rest stay out of the graph, so
            // they are not updated and their connections are dropped.
            foreach(var item in loItems.Take(countedItems))
              {
              var itemNode = gr.CreateNode();

              gr.SetSize(itemNode, item.Width, item.Height);

              // set a data tag marking the node id of the node
              nodeIdsMap.Set(itemNode, item);
              // The parent id is the container object itself, matching the id stored for the group
              // node.
              parentNodesMap.Set(itemNode, groupLO);
              nodesHash.Add(item, itemNode);
              }

            break;
            }
          case AlfaDiagramNodeInNodeResizeModel.KeepGroupNodeSize:
            {
            // The minimum child size is capped at the largest child, so the minimum never exceeds
            // the real size.
            var minimumItemWidth = Math.Min(groupLO.NodeInNodeMinimalChildNodeSize, maxItemWidth);
            var minimumItemHeight = Math.Min(groupLO.NodeInNodeMinimalChildNodeSize, maxItemHeight);
            // A positive configured limit caps the count, otherwise all children count. Example:
            // 10 children with a limit of 4 gives 4; with a limit of 0 it gives 10.
            var nodeInNodeMaxItems = Math.Min(itemCount, groupLO.NodeInNodeMaximalNumberOfChildNodes > 0 ? groupLO.NodeInNodeMaximalNumberOfChildNodes : itemCount);
            (var containerSize, var containerColumns, var containerRows, var countedItems) = RectangleContainerPacker.PackShrinkingItems(new AlfaDSize(maxItemWidth + groupLO.NodeInNodeChildNodePadding + groupLO.NodeInNodeChildNodePadding, maxItemHeight + groupLO.NodeInNodeChildNodePadding + groupLO.NodeInNodeChildNodePadding),
                                                                                                                                         itemCount,
                                                                                                                                         new AlfaDSize(availableFreeSpaceWidth, availableFreeSpaceHeight),
                                                                                                                                         new AlfaDSize(minimumItemWidth + groupLO.NodeInNodeChildNodePadding + groupLO.NodeInNodeChildNodePadding, minimumItemHeight + groupLO.NodeInNodeChildNodePadding + groupLO.NodeInNodeChildNodePadding),
                                                                                                                                         nodeInNodeMaxItems
                                                                                                                                         );
            // In this mode the group keeps its size and the children are shrunk to fit instead.
            setupNodeSize(groupNode, groupLO.Width, groupLO.Height);

            // Children are only created when the packer returned a non-empty size, counted items
            // and both grid dimensions.
            if(!((System.Drawing.Size)containerSize).IsEmpty && countedItems != 0 && containerColumns != 0 && containerRows != 0)
              {
              var grid = new PartitionGrid(containerColumns, containerRows);

              var gridPadding = AlfaDRect.FromLTRB(groupLO.NodeInNodeChildNodePadding,
                                                   groupLO.NodeInNodeChildNodePadding,
                                                   groupLO.NodeInNodeChildNodePadding,
                                                   groupLO.NodeInNodeChildNodePadding);
              setupGrid(grid, gridPadding);

              groupNodePartitionGridMap.Set(groupNode, grid);

              // The original insets are kept because the group is not resized in this mode.
              groupNodeInsetsMap.Set(groupNode, new Insets(groupInsets.Top,
                                                           groupInsets.Left,
                                                           groupInsets.Bottom,
                                                           groupInsets.Right));
              // Here containerSize is the scaled cell size, so removing the padding gives the
              // child size. Example: a cell of 50x40 with padding 5 gives children of 40x30, and
              // every child gets the same size.
              var itemWidth = containerSize.Width - gridPadding.Left - gridPadding.Right;
              var itemHeight = containerSize.Height - gridPadding.Top - gridPadding.Bottom;

              foreach(var item in loItems.Take(countedItems))
                {
                var itemNode = gr.CreateNode();

                gr.SetSize(itemNode, itemWidth, itemHeight);

                // set a data tag marking the node id of the node
                nodeIdsMap.Set(itemNode, item);
                parentNodesMap.Set(itemNode, groupLO);
                nodesHash.Add(item, itemNode);
                }
              }
            break;
            }
          // Neither group nor children are resized. The packer only counts how many padded cells
          // fit into the free area, and the remaining children are left out.
          case AlfaDiagramNodeInNodeResizeModel.KeepAllNodesSize:
            {
            (var fittingCount, var containerColumns, var containerRows) = RectangleContainerPacker.CountItemsFittingIntoContainer(new AlfaDSize(maxItemWidth + groupLO.NodeInNodeChildNodePadding + groupLO.NodeInNodeChildNodePadding, maxItemHeight + groupLO.NodeInNodeChildNodePadding + groupLO.NodeInNodeChildNodePadding),
                                                                                                                                  itemCount,
                                                                                                                                  new AlfaDSize(availableFreeSpaceWidth, availableFreeSpaceHeight)
                                                                                                                                  );

            setupNodeSize(groupNode, groupLO.Width, groupLO.Height);

            var grid = new PartitionGrid(containerColumns, containerRows);

            var gridPadding = AlfaDRect.FromLTRB(groupLO.NodeInNodeChildNodePadding,
                                                 groupLO.NodeInNodeChildNodePadding,
                                                 groupLO.NodeInNodeChildNodePadding,
                                                 groupLO.NodeInNodeChildNodePadding);
            setupGrid(grid, gridPadding);

            groupNodePartitionGridMap.Set(groupNode, grid);

            groupNodeInsetsMap.Set(groupNode, new Insets(groupInsets.Top,
                                                         groupInsets.Left,
                                                         groupInsets.Bottom,
                                                         groupInsets.Right));

            // Children beyond the number that fit get no node and keep their old geometry.
            foreach(var item in loItems.Take(fittingCount))
              {
              var itemNode = gr.CreateNode();

              gr.SetSize(itemNode, item.Width, item.Height);

              // set a data tag marking the node id of the node
              nodeIdsMap.Set(itemNode, item);
              parentNodesMap.Set(itemNode, groupLO);
              nodesHash.Add(item, itemNode);
              }
            break;
            }
          }
        }
      }

    // Seeded with (0, 0) in the Aggregate call, so it yields the largest width and the largest
    // height across all children, possibly taken from different children.
    Tuple<double, double> getMaxItemSize(Tuple<double, double> aPrevMax, ObdaLixObject anItem)
      {
      var itmWidth = anItem.Width;
      var itmHeight = anItem.Height;

      return Tuple.Create(Math.Max(aPrevMax.Item1, itmWidth),
                          Math.Max(aPrevMax.Item2, itmHeight));
      }

    // add edge registrations:
    var edgeIdMap = gr.CreateEdgeMap();
    // Edge ids map graph edges back to ObdaLixConnection objects for the write-back step.
    var sourcePortCandidatCollectionMap = gr.CreateEdgeMap();
    var sourcePortConstraintdMap = gr.CreateEdgeMap();
    var targetPortConstraintdMap = gr.CreateEdgeMap();

    gr.AddDataProvider(LayoutKeys.EdgeIdDpKey, edgeIdMap);
    gr.AddDataProvider(PortCandidate.SourcePortCandidateCollectionDpKey, sourcePortCandidatCollectionMap);
    // The candidate map is registered under both the source and target keys, so each edge gets the
    // same candidate set at both ends.
    gr.AddDataProvider(PortCandidate.TargetPortCandidateCollectionDpKey, sourcePortCandidatCollectionMap);
    gr.AddDataProvider(PortConstraintKeys.SourcePortConstraintDpKey, sourcePortConstraintdMap);
    gr.AddDataProvider(PortConstraintKeys.TargetPortConstraintDpKey, targetPortConstraintdMap);

    // One candidate that permits every direction, so ports may sit on any side; the constraint
    // likewise allows any side.
    var candidates = new[] { PortCandidate.CreateCandidate(PortDirections.North | PortDirections.East | PortDirections.South | PortDirections.West |
                                                           PortDirections.WithTheFlow | PortDirections.AgainstTheFlow | PortDirections.LeftInFlow | PortDirections.RightInFlow) };
    var constraint = PortConstraint.Create(PortSide.Any, true);

    // Group and child nodes alike are scanned. Connections whose target object got no node are
    // skipped, so no edge points outside the graph.
    foreach(var nh in nodesHash)
      {
      var fromObj = nh.Key;
      var fromNode = nh.Value;

      if(fromObj.Connections != null && fromObj.Connections.Count != 0)
        {
        foreach(ObdaLixConnection connObj in fromObj.Connections)
          {
          if(connObj.ToObject != null && nodesHash.TryGetValue(connObj.ToObject, out Node? toNode))
            {
            var edge = gr.CreateEdge(fromNode, toNode);

            edgeIdMap.Set(edge, connObj);
            sourcePortCandidatCollectionMap.Set(edge, candidates);
            sourcePortConstraintdMap.Set(edge, constraint);
            targetPortConstraintdMap.Set(edge, constraint);
            }
          }
        }
      }

    return gr;
    }

  /// <summary>
  /// Relies on the id maps registered by CreateLayoutGraph. A graph without them returns an empty
  /// set, and the HashSet keeps each object once.
  /// </summary>
  static public ICollection<ObdaLixObject> UpdateLayoutObjectsFromGraph(LayoutGraph aGraph)
    {
    // retrieve the dp key which allows access to the LayoutObject identifiers from nodes,
    // ie. the graph's nodes and edges to LayoutObjects mapping
    var nodeIdMap = aGraph.GetDataProvider(GroupingKeys.NodeIdDpKey) as INodeMap;
    var edgeIdMap = aGraph.GetDataProvider(LayoutKeys.EdgeIdDpKey) as IEdgeMap;

    var results = new HashSet<ObdaLixObject>();

    if(nodeIdMap == null || edgeIdMap == null)
      {
      return results;
      }

    // iterate over all nodes and copy the center coordinates and size to the ObdaLixObject
    foreach(var node in aGraph.Nodes)
      {
      if(nodeIdMap.Get(node) is ObdaLixObject lo)
        {
        // The layout result is read from the graph as center and size; the object's geometry is
        // overwritten with both.
        var centerPt = aGraph.GetCenter(node);

        lo.CenterX = centerPt.X;
        lo.CenterY = centerPt.Y;

        var nodeSize = aGraph.GetSize(node);
        lo.Width = nodeSize.Width;
        lo.Height = nodeSize.Height;

        results.Add(lo);
        }
      }

    // iterate over all edges and copy the anchors and bendpoints to the ObdaLixConnection
    foreach(var edge in aGraph.Edges)
      {
      if(edgeIdMap.Get(edge) is ObdaLixConnection connObj)
        {
        // Existing bend points are discarded and rebuilt from the edge's control points.
        var bendPts = connObj.BendPoints;
        bendPts.Clear();

        // Absolute source and target points are used, so anchors are in graph coordinates rather
        // than relative to the node centers.
        connObj.SourceAnchor = ToPointD(aGraph.GetSourcePointAbs(edge));

        connObj.TargetAnchor = ToPointD(aGraph.GetTargetPointAbs(edge));

        foreach(YPoint pt in aGraph.GetPointList(edge))
          {
          bendPts.Add(ToPointD(pt));
          }
        }
      }

    return results;
    }

  static internal PointD ToPointD(YPoint pt)
    {
    return new PointD(pt.X, pt.Y);
    }

  /// <summary>
  /// Takes the group position from a minimum-size calculation but keeps the group node's current
  /// size, so the sizes chosen in CreateLayoutGraph survive the layout.
  /// </summary>
  sealed class LeaveGroupNodeSizeGroupBoundsCalculator : IGroupBoundsCalculator
    {
    public Rectangle2D CalculateBounds(LayoutGraph graph, Node groupNode, NodeList children)
      {
      var gSize = graph.GetSize(groupNode);
      var gRect = _baseCalculator.CalculateBounds(graph, groupNode, children);

      return new Rectangle2D(gRect.X, gRect.Y, gSize.Width, gSize.Height);
      }

    readonly IGroupBoundsCalculator _baseCalculator = new MinimumSizeGroupBoundsCalculator();
    }
  }
