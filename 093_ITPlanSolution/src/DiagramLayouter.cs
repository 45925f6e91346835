/*
 * Copies a diagram's nodes and links into ObdaLix layout objects and connections, runs a layout
 * engine on them, and writes the resulting positions and link routes back into the diagram. The
 * entry points store the diagram in the shared field dia, and some also reset the other shared
 * fields, before any helper reads them, so one instance should not run two layouts at once.
 * MakeLayout lays out a copy of the objects and merges the geometry back. MakeBoxInBoxLayout maps
 * nested containers and shows or hides nodes depending on which objects the engine processed.
 * MakeBusRouting rewrites only the link point lists. A time limit comes from the solution options,
 * and when an engine reports failure the presentation object gets an error message and a caption
 * bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix.Utilities;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using ObdaLix.NodeInNodeRendering;
using PrideRen;
using System.Drawing;

namespace ITPlanSolution
{
    public class DiagramLayouter
    {
        /// <summary>
        /// Diagram being laid out; each layout entry point assigns it first because
        /// GetLayoutObjects, DiagramLinksToLayoutConnections and the fitting helpers read it
        /// without a parameter.
        /// </summary>
        AlfaDiagram dia;
        /// <summary>
        /// Layout objects without connections, produced by FromDiaToObjects; FitInBounds and
        /// MakeLayoutForNotConnected read it, so FromDiaToObjects must run before them.
        /// </summary>
        ObdaLixObjectArray notConnected;
        /// <summary>
        /// Layout objects with at least one connection, produced by FromDiaToObjects alongside
        /// notConnected.
        /// </summary>
        ObdaLixObjectArray connected;
        /// <summary>
        /// All layout objects, including the zero-size virtual objects that FromDiaToObjects adds
        /// for repeated links; FitInBounds replaces it with the concatenation of connected and
        /// notConnected.
        /// </summary>
        ObdaLixObjectArray objs;
        /// <summary>
        /// Context used to look up named layout definitions and to read the solution options for
        /// the time limit.
        /// </summary>
        IAlfaContext cntx;
        Hashtable prallelLinks;                 // records between the pairs of linked objects
        /// <summary>
        /// Filled by FromDiaToObjects with links whose From equals To; FromRealObjectToDia removes
        /// each entry once it has shifted that link with its node.
        /// </summary>
        AlfaDiagramLinkArray loopLinks;         // loops - virtual elements are not placed for these links

        /// <summary>
        /// Translated once when the instance is created; reported whenever a layout engine returns
        /// false.
        /// </summary>
        private string LayoutCalculationTimeExceededMessage =
            Tr.Translate(
                "The maximum allotted time for layout calculation has been surpassed. " +
                "Consequently, the visualization process has been terminated. " +
                "To proceed, please decrease the quantity of objects intended for visualization.");

        /// <summary>
        /// Compared against width times height, so this is an area; zooming by the square root of
        /// maxSize over the area brings the area down to maxSize, e.g. an area of 4,000,000 gives a
        /// factor of 0.5 per side.
        /// </summary>
        double maxSize = 1000000;              // maximum calculation area
        double spaceBetweenElements = 10;	  // minimum distance between elements
        double borderDistance = 10;			  // minimum distance from borders to elements
        /// <summary>
        /// In bounded fitting, a group whose left or top edge lies beyond these values is shifted
        /// back to them; a group at or before them is not moved.
        /// </summary>
        double xOffset = 2, yOffset = 2;

        public DiagramLayouter(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        /// <summary>
        /// Runs its check only when an expand manager exists and reports developer mode.
        /// </summary>
        public static void OpenLayouterManagerDialog(AlfaPresentationObject anObject, string anInitialDef)
        {
            // make dialog available only in developer mode
            if (anObject.ModelSource.ExpandManager != null && anObject.ModelSource.ExpandManager.IsDeveloper)
            {
            }
        }

        /// <summary>
        /// Area limit used by FitInBounds when no bounds are given.
        /// </summary>
        public double MaxSize
        {
            get => maxSize;
            set => maxSize = value;
        }

        /// <summary>
        /// Passes an all-zero rectangle as the bounds and uses the given layout description
        /// directly.
        /// </summary>
        public void MakeLayout(AlfaDiagram aDia, ObdaLixDescr aDescr, AlfaPresentationObject objectForInfo)
        {
            var aBounds = new RectangleD(0, 0, 0, 0);
            MakeLayout(aDia, aDescr, aBounds, objectForInfo);
        }

        /// <summary>
        /// The name "Condensed" uses the built-in default description without asking the manager;
        /// any other name is looked up, and an unknown name falls back to a new default
        /// ObdaLixDescr.
        /// </summary>
        public void MakeLayout(AlfaDiagram aDia, string aLayoutName, RectangleD aBounds, AlfaPresentationObject objectForInfo)
        {
            var aDescr = aLayoutName == "Condensed"
                ? ObdaLixDescr.GetDefaultDiagramLayoutDescr()
                : cntx.ModelSource.Solution.DiagramLayouterManager.GetLayoutDef(aLayoutName) ?? new ObdaLixDescr();
            MakeLayout(aDia, aDescr, aBounds, objectForInfo);
        }

        /// <summary>
        /// Looks up the named definition without the "Condensed" shortcut; edgeBundlingDescriptor
        /// is read only for the circular layouter type, so other types never touch it.
        /// </summary>
        public void MakeLayout(AlfaDiagram aDia, string aLayoutName, RectangleD aBounds, EdgeBundlingDescriptor edgeBundlingDescriptor, AlfaPresentationObject objectForInfo)
        {
            var aDescr = cntx.ModelSource.Solution.DiagramLayouterManager.GetLayoutDef(aLayoutName);
            if (aDescr == null)
                aDescr = new ObdaLixDescr();

            if (aDescr.LayouterType == CoreLayouterType.CircularLayouter)
            {
                // The cast relies on a circular layouter type always carrying a
                // CircularLayouterDef; any other object here throws InvalidCastException.
                var circularLayouterDef = (CircularLayouterDef)aDescr.Layouter;
                circularLayouterDef.EdgeBundling = edgeBundlingDescriptor.EdgeBundlingEnabled;
                circularLayouterDef.EdgeBundlingQuality = edgeBundlingDescriptor.EdgeBundlingQuality;
                circularLayouterDef.EdgeBundlingStrength = edgeBundlingDescriptor.EdgeBundlingStrength;
            }

            MakeLayout(aDia, aDescr, aBounds, objectForInfo);
        }

        /// <summary>
        /// bApplyDefaultLayout takes precedence: when set, aLayoutName is ignored and the built-in
        /// default description is used.
        /// </summary>
        public void MakeBoxInBoxLayout(AlfaDiagram aDia, string aLayoutName, RectangleD aBounds, bool bApplyDefaultLayout, AlfaPresentationObject objectForInfo)
        {
            dia = aDia;
            ObdaLixDescr aLayoutDef = null;
            if (bApplyDefaultLayout)
            {
                aLayoutDef = ObdaLixDescr.GetDefaultDiagramLayoutDescr();
            }
            else
            {
                aLayoutDef = cntx.ModelSource.Solution.DiagramLayouterManager.GetLayoutDef(aLayoutName);
                if (aLayoutDef == null)
                    aLayoutDef = new ObdaLixDescr();
            }

            // copying current objects to recieving layout objects 
            ObdaLixObjectArray layoutObjects = new ObdaLixObjectArray();
            // Lets a child find its container's layout object and lets
            // DiagramLinksToLayoutConnections turn links into connections between mapped nodes.
            Dictionary<AlfaDiagramNode, ObdaLixObject> diaNodeToLayoutObject = new Dictionary<AlfaDiagramNode, ObdaLixObject>();

            // Nodes sort by nesting depth, so a container is always in diaNodeToLayoutObject
            // before any child looks it up, at any number of levels.
            foreach (AlfaDiagramUserItem diaNode in dia.Objects.OfType<AlfaDiagramUserItem>()
                .OrderBy(node => NodeInNodeDepth(node))) // box-in-box hierarcy from container to leafs
            {
                AlfaDRect nodeBox = diaNode.Box;
                // The layout object takes the node's centre and size; the write-back below reads
                // Left and Top from it instead.
                ObdaLixObject layoutObject = new ObdaLixObject(nodeBox.CenterX, nodeBox.CenterY, nodeBox.Width, nodeBox.Height);

                // box-in-box
                if (diaNode.NodeInNodeContainingUserItem == null)
                {
                    // Only nodes with no containing item receive the container settings; nested
                    // nodes are instead tied to their container's layout object in the else
                    // branch.
                    layoutObject.NodeInNodeMinimalChildNodeSize = diaNode.NodeInNodeMinimalChildNodeSize;
                    layoutObject.NodeInNodeMaximalNumberOfChildNodes = diaNode.NodeInNodeMaximalNumberOfChildNodes;
                    layoutObject.NodeInNodeResizing = diaNode.NodeInNodeResizing;
                    layoutObject.NodeInNodeChildNodePadding = diaNode.NodeInNodeChildNodePadding;
                    if (diaNode.NodeInNodeChildItemsAreaName.HasContent())
                    {
                        // Insets are set only when a child-items area is named; GetValueOrDefault
                        // yields the default value when the node returns no insets.
                        layoutObject.NodeInNodeInsets = diaNode.GetChildNodesContainerInsets().GetValueOrDefault();
                    }
                }
                else
                {
                    // The indexer throws if the container was not among the enumerated user items;
                    // otherwise the depth ordering guarantees it was added to the map earlier.
                    layoutObject.NodeInNodeGroupObject = diaNodeToLayoutObject[diaNode.NodeInNodeContainingUserItem];
                }

                // Add throws on a node seen twice, so each user item maps to exactly one layout
                // object.
                diaNodeToLayoutObject.Add(diaNode, layoutObject);
                layoutObject.Tag = diaNode;
                layoutObjects.Add(layoutObject);
            }

            // Builds connections only for links whose two ends are both in the map.
            DiagramLinksToLayoutConnections(diaNodeToLayoutObject);

            // Exports get null here instead of the configured duration.
            var maximalLayoutCalculationDuration = GetMaximumLayoutCalculationDuration(objectForInfo);

            // The engine returns a success flag and the objects it actually placed; unplaced
            // objects are hidden below rather than moved.
            var (isSuccessLayoutCalculation, processedObjects) = InNodeModeLayoutMaker.MakeLayout(layoutObjects, aLayoutDef, aBounds, maximalLayoutCalculationDuration);

            var processedObjectsSet = processedObjects.ToHashSet();

            // copying objects from recieving layout objects into source objects
            foreach (ObdaLixObject layoutObject in layoutObjects)
            {
                if (layoutObject.Tag is AlfaDiagramUserItem node)
                {
                    // Placed nodes are shown again and given the engine's box; nodes the engine
                    // skipped are hidden along with their cascade, keeping their old box.
                    if (processedObjectsSet.Contains(layoutObject))
                    {
                        node.ShowByUserCascade();
                        node.Box = new AlfaDRect(layoutObject.Left, layoutObject.Top, layoutObject.Width, layoutObject.Height);
                    }
                    else
                    {
                        node.HideByUserCascade();
                    }
                }
            }

            var i = 0;
            // links layouting
            var processedLinks = new HashSet<ObdaLixConnection>();

            foreach (ObdaLixObject layoutObject in layoutObjects.Cast<ObdaLixObject>())
            {
                foreach (ObdaLixConnection layoutConnection in layoutObject.Connections)
                {
                    if (!processedLinks.Contains(layoutConnection))
                    {
                        processedLinks.Add(layoutConnection);

                        var diagramLink = layoutConnection.Tag as AlfaDiagramLink;
                        // On this path the anchors are used as absolute coordinates, unlike
                        // FromRealObjectToDia, which adds them to the object centres.
                        var source = new AlfaDPoint(layoutConnection.SourceAnchor.X, layoutConnection.SourceAnchor.Y);
                        var target = new AlfaDPoint(layoutConnection.TargetAnchor.X, layoutConnection.TargetAnchor.Y);
                        var betweenPoints = new AlfaDPointArray();
                        for (i = 0; i < layoutConnection.BendPoints.Count; i++)
                        {
                            betweenPoints.Add(new AlfaDPoint(layoutConnection.BendPoints[i].X, layoutConnection.BendPoints[i].Y));
                        }

                        // PutPointsToLink also drops bend points that fall inside either end
                        // node's box.
                        PutPointsToLink(diagramLink, source, target, betweenPoints);
                    }
                }
            }
            // The geometry above is written even when the time limit was exceeded; the error is
            // added afterwards so the partial result stays visible.
            if (!isSuccessLayoutCalculation && objectForInfo != null)
            {
                objectForInfo.ErrorState.SetError(LayoutCalculationTimeExceededMessage);
                objectForInfo.ObjectDef.HasCaptionBar = true;
            }
        }

        /// <summary>
        /// Counts containers up the nesting chain, e.g. a leaf inside a box that sits inside a
        /// top-level box has depth 2; the walk stops when the containing item is not an
        /// AlfaDiagramUserItem, since the conditional access yields null.
        /// </summary>
        private static int NodeInNodeDepth(AlfaDiagramUserItem node)
        {
            int depth = 0;
            for (AlfaDiagramNode c = node.NodeInNodeContainingUserItem; c != null; c = (c as AlfaDiagramUserItem)?.NodeInNodeContainingUserItem)
                depth++;
            return depth;
        }

        /// <summary>
        /// Resets the shared state, runs the engine on a copy and merges the geometry back, then
        /// moves nodes and link points in the diagram. Any exception stops the remaining steps, and
        /// its message is reported only when objectForInfo is given.
        /// </summary>
        public void MakeLayout(AlfaDiagram aDia, ObdaLixDescr aLayoutDef, RectangleD aBounds, AlfaPresentationObject objectForInfo)
        {
            dia = aDia;
            prallelLinks = new Hashtable();
            objs = new ObdaLixObjectArray();
            bool layoutSucceded = true;
            try
            {
                // Starts empty on this path because GetLayoutObjects records no loop links, so
                // FromRealObjectToDia has no loops to shift here.
                loopLinks = new AlfaDiagramLinkArray();
                ObdaLixObjectArray lObjs = GetLayoutObjects();
                // The engine works on a copy; UpdateGeometryFrom then carries the new geometry
                // back to the objects whose Tags point to diagram nodes.
                ObdaLixObjectArray lObjsCopy = lObjs.Copy();
                ObdaLixMaker lLayoutMaker = new ObdaLixMaker(GetMaximumLayoutCalculationDuration(objectForInfo));
                layoutSucceded = lLayoutMaker.MakeLayout(lObjsCopy, aLayoutDef, aBounds, false);
                lObjs.UpdateGeometryFrom(lObjsCopy);
                // GetLayoutObjects creates only real objects, so every Tag here is a node and
                // FromRealObjectToDia's cast holds.
                for (int i = 0; i < lObjs.Count; i++)
                {
                    ObdaLixObject anObj = lObjs[i];
                    FromRealObjectToDia(anObj);
                }
                // the last operation in the layout process is update of the buses position (to cover crossings caused by moving the bus together with the objects owning it as connections)
                foreach (AlfaDiagramLink link in dia.Objects.OfType<AlfaDiagramLink>())
                    link.CalculateConnectionPoints();
            }
            catch (Exception ex)
            {
                if (objectForInfo != null)
                {
                    objectForInfo.ErrorState.SetError(ex.Message);
                    objectForInfo.ObjectDef.HasCaptionBar = true;
                }
            }
            if (!layoutSucceded && objectForInfo != null)
            {
                objectForInfo.ErrorState.SetError(LayoutCalculationTimeExceededMessage);
                objectForInfo.ObjectDef.HasCaptionBar = true;
            }
        }

        /// <summary>
        /// Routes links as buses without writing node positions back; only each link's point list
        /// is replaced with source anchor, bends and target anchor. Bends inside node boxes are
        /// kept, because this path does not go through PutPointsToLink.
        /// </summary>
        public void MakeBusRouting(AlfaDiagram aDia, ConnectorsBusRoutingLayout.BusOrientation aBusOrientation, int aPreferredBusesCount, AlfaPresentationObject objectForInfo)
        {
            // Converts engine points to diagram points; the anchors are treated as absolute
            // coordinates.
            AlfaDPoint toAlfaDPoint(PointD point) => new AlfaDPoint(point.X, point.Y);
            dia = aDia;
            prallelLinks = new Hashtable();
            objs = new ObdaLixObjectArray();
            loopLinks = new AlfaDiagramLinkArray();

            ObdaLixObjectArray lObjs = GetLayoutObjects();

            var maximalLayoutCalculationDuration = GetMaximumLayoutCalculationDuration(objectForInfo);

            // The engine changes lObjs in place, so the link points below are written even when it
            // reports running out of time.
            if (!ConnectorsBusRoutingLayout.ApplyLayout(lObjs, aBusOrientation, aPreferredBusesCount, maximalLayoutCalculationDuration) && objectForInfo != null)
            {
                objectForInfo.ErrorState.SetError(LayoutCalculationTimeExceededMessage);
                objectForInfo.ObjectDef.HasCaptionBar = true;
            }

            // DiagramLinksToLayoutConnections adds each connection to its source object only, so
            // this visits each routed link exactly once.
            foreach (var layoutConnection in lObjs.Cast<ObdaLixObject>().SelectMany(lobj => lobj.Connections.Cast<ObdaLixConnection>()))
            {
                // The direct cast holds because every connection built by
                // DiagramLinksToLayoutConnections is tagged with its AlfaDiagramLink.
                var diagramLink = (AlfaDiagramLink)layoutConnection.Tag;
                AlfaDPointArray points = diagramLink.Points;
                // Clears and refills the link's own point array in place before the ports are
                // recalculated.
                points.Clear();
                points.Add(toAlfaDPoint(layoutConnection.SourceAnchor));
                foreach (PointD betweenPoint in layoutConnection.BendPoints)
                {
                    points.Add(toAlfaDPoint(betweenPoint));
                }
                points.Add(toAlfaDPoint(layoutConnection.TargetAnchor));

                diagramLink.UpdatePortLocations();
            }
        }

        /// <summary>
        /// Returns null for presentation objects rendered for export; otherwise returns the maximum
        /// duration from the solution options, which may itself be null.
        /// </summary>
        private int? GetMaximumLayoutCalculationDuration(AlfaPresentationObject po)
        {
            if (po != null && po.RenderSettings.ExportType == AlfaExportType.Export)
                return null;

            return SolutionOptionsManager.GetOptions(cntx).MaxLayoutCalculationDuration;
        }

        /// <summary>
        /// Needs notConnected and connected from FromDiaToObjects. With bounds, it fits both groups
        /// to the inner width, stacks connected below notConnected, fits the height, centres, then
        /// pulls the result toward the offsets and sets the format size to the bounds. Without
        /// bounds, it caps each group's area at maxSize and sizes the format to the combined
        /// rectangle.
        /// </summary>
        protected void FitInBounds(RectangleD aBounds)
        {
            double lLength;
            if (aBounds != null)
            {
                FitInWidth(notConnected, aBounds.Width - 2 * borderDistance);
                FitInWidth(connected, aBounds.Width - 2 * borderDistance);
                // Shifts the connected group down by the bottom edge of the not-connected group
                // plus spaceBetweenElements, so a group starting at y = 0 ends up below it with a
                // 10-unit gap.
                connected.MoveY(notConnected.GetMaxY() + spaceBetweenElements);
                objs = connected.Concatenate(notConnected);
                FitInHeight(objs, aBounds.Height - 2 * borderDistance);
                // Centres by half the free space, e.g. bounds 500 wide with the right edge at 300
                // gives a shift of 100; the check below then moves a left edge of 100 back to
                // xOffset 2.
                objs.MoveX((aBounds.Width - objs.GetMaxX()) / 2);
                objs.MoveY((aBounds.Height - objs.GetMaxY()) / 2);
                lLength = objs.GetMinX();
                if (lLength > xOffset)
                {
                    objs.MoveX(xOffset - lLength);
                }
                lLength = objs.GetMinY();
                if (lLength > yOffset)
                {
                    objs.MoveY(yOffset - lLength);
                }
                // Rounds the bounds up so the format size is never smaller than the requested
                // area.
                dia.FormatSize = new Size((int)Math.Ceiling(aBounds.Width), (int)Math.Ceiling(aBounds.Height));
            }
            else
            {
                RectangleD lRect1 = notConnected.GetSurroundingRect();
                RectangleD lRect2 = connected.GetSurroundingRect();
                double lAreaNot = lRect1.Width * lRect1.Height;
                if (lAreaNot > maxSize)
                {
                    // Each group is capped separately, so a large connected group cannot shrink
                    // the not-connected one; the combined set is capped again below.
                    notConnected.Zoom(Math.Sqrt(maxSize / lAreaNot));
                }
                double lArea = lRect2.Width * lRect2.Height;
                if (lArea > maxSize)
                {
                    connected.Zoom(Math.Sqrt(maxSize / lArea));
                }
                // Stacks only when there are not-connected objects; otherwise the connected group
                // keeps its position.
                if (notConnected.Count > 0)
                    connected.MoveY(notConnected.GetMaxY() + spaceBetweenElements);
                objs = connected.Concatenate(notConnected);
                RectangleD lRect = objs.GetSurroundingRect();
                lArea = lRect.Width * lRect.Height;
                if (lArea > maxSize)
                {
                    objs.Zoom(Math.Sqrt(maxSize / lArea));
                }
                lRect = objs.GetSurroundingRect();
                // Reads the rectangle again after the possible zoom, so the format size matches
                // the final extent, rounded up.
                dia.FormatSize = new Size((int)Math.Ceiling(lRect.Width), (int)Math.Ceiling(lRect.Height));
            }
        }

        /// <summary>
        /// Leaves the array untouched when any single object is already at least as wide as aWidth.
        /// Otherwise it aligns the left edge to 0 and, if the right edge is too far, scales X by
        /// aWidth / maxX, e.g. 480 / 600 = 0.8, then shrinks by 5% steps until the right edge fits.
        /// </summary>
        private void FitInWidth(ObdaLixObjectArray anArray, double aWidth)
        {
            for (int i = 0; i < anArray.Count; i++)
            {
                ObdaLixObject lObj = anArray[i];
                if (aWidth <= lObj.Width) return;
            }
            anArray.MoveX(-anArray.GetMinX());
            double lLength = anArray.GetMaxX();
            if (lLength > aWidth)
            {
                anArray.ZoomX(aWidth / lLength);
                anArray.MoveX(-anArray.GetMinX());
                while ((lLength = anArray.GetMaxX()) > aWidth)
                {
                    anArray.ZoomX(0.95);
                    anArray.MoveX(-anArray.GetMinX());
                }
            }
        }

        /// <summary>
        /// Same procedure as FitInWidth along the Y axis, using heights and aHeight.
        /// </summary>
        private void FitInHeight(ObdaLixObjectArray anArray, double aHeight)
        {
            for (int i = 0; i < anArray.Count; i++)
            {
                ObdaLixObject lObj = anArray[i];
                if (aHeight <= lObj.Height) return;
            }
            anArray.MoveY(-anArray.GetMinY());
            double lLength = anArray.GetMaxY();
            if (lLength > aHeight)
            {
                anArray.ZoomY(aHeight / lLength);
                anArray.MoveY(-anArray.GetMinY());
                while ((lLength = anArray.GetMaxY()) > aHeight)
                {
                    anArray.ZoomY(0.95);
                    anArray.MoveY(-anArray.GetMinY());
                }
            }
        }

        /// <summary>
        /// Places not-connected objects in rows of ceil(sqrt(n)) objects, e.g. 10 objects give rows
        /// of 4, 4 and 2. Each row starts at x = 0, and the next row starts below the lowest bottom
        /// edge seen so far plus spaceBetweenElements.
        /// </summary>
        protected void MakeLayoutForNotConnected()
        {
            int num = (int)Math.Ceiling(Math.Sqrt((double)notConnected.Count));
            double lLeft = 0;
            double lTop = 0;
            int k = 0;
            double mayHeight = 0;
            for (int i = 0; i < notConnected.Count; i++)
            {
                ObdaLixObject lObj = notConnected[i];
                lObj.CenterX = lLeft + lObj.Width / 2;
                lObj.CenterY = lTop + lObj.Height / 2;
                // mayHeight is the running maximum bottom edge across all rows placed so far, not
                // only the current row.
                if (lObj.CenterY + lObj.Height / 2 > mayHeight)
                    mayHeight = lObj.CenterY + lObj.Height / 2;
                lLeft = lObj.CenterX + lObj.Width / 2 + spaceBetweenElements;
                k++;
                if (k == num)
                {
                    k = 0;
                    lLeft = 0;
                    lTop = mayHeight + spaceBetweenElements;
                }
            }
        }

        /// <summary>
        /// Builds one layout object per semantic node, tagged with that node, and connects them
        /// through DiagramLinksToLayoutConnections. Unlike FromDiaToObjects, it adds no virtual
        /// objects, so each parallel link gets its own direct connection.
        /// </summary>
        protected ObdaLixObjectArray GetLayoutObjects()
        {
            ObdaLixObjectArray res = new ObdaLixObjectArray();
            Dictionary<AlfaDiagramNode, ObdaLixObject> diaNodeToLayoutObject = new Dictionary<AlfaDiagramNode, ObdaLixObject>();

            for (int i = 0; i < dia.Objects.Count; i++)
            {
                AlfaDiagramObject obj = dia.Objects[i];
                if (obj.IsSemanticNode)
                {
                    AlfaDiagramNode diaNode = (AlfaDiagramNode)obj;
                    ObdaLixObject layoutObj = new ObdaLixObject(diaNode.Box.CenterX, diaNode.Box.CenterY, diaNode.Box.Width, diaNode.Box.Height);
                    layoutObj.Tag = diaNode;
                    diaNodeToLayoutObject.Add(diaNode, layoutObj);
                    res.Add(layoutObj);
                }
            }

            DiagramLinksToLayoutConnections(diaNodeToLayoutObject);

            return res;
        }

        /// <summary>
        /// Adds one connection per link that has both ends set and both ends mapped, placed on the
        /// source object's list and tagged with the link. A link whose From equals To yields a
        /// connection from an object to itself.
        /// </summary>
        private void DiagramLinksToLayoutConnections(IDictionary<AlfaDiagramNode, ObdaLixObject> aNodeToLObjMap)
        {
            foreach (AlfaDiagramLink llink in dia.Objects.OfType<AlfaDiagramLink>().
                Where(llink => llink.IsLink && llink.From != null && llink.To != null))
            {
                if (aNodeToLObjMap.TryGetValue(llink.From, out var source) &&
                    aNodeToLObjMap.TryGetValue(llink.To, out var target))
                {
                    ObdaLixConnection lConn = new ObdaLixConnection();
                    lConn.ToObject = target;
                    source.Connections.Add(lConn);
                    lConn.Tag = llink;
                }
            }
        }
        /// <summary>
        /// Walks the diagram twice: first it builds real objects for semantic nodes, then it turns
        /// links into connections. Loop links are set aside. The first link between a pair of
        /// objects, keyed by From then To, becomes a direct connection; each further link gets a
        /// zero-size virtual object connected to both ends, so the engine places a separate point
        /// for it.
        /// </summary>
        protected void FromDiaToObjects()
        {
            loopLinks = new AlfaDiagramLinkArray();
            for (int i = 0; i < dia.Objects.Count; i++)
            {
                AlfaDiagramObject obj = dia.Objects[i];
                if (obj.IsSemanticNode)
                {
                    AlfaDiagramNode diaNode = (AlfaDiagramNode)obj;
                    ObdaLixObject lObj = new ObdaLixObject(diaNode.Box.CenterX, diaNode.Box.CenterY, diaNode.Box.Width, diaNode.Box.Height);
                    lObj.Tag = diaNode;
                    objs.Add(lObj);
                }
            }
            for (int i = 0; i < dia.Objects.Count; i++)
            {
                AlfaDiagramObject obj = dia.Objects[i];
                if (obj.IsLink)
                {
                    AlfaDiagramLink diaLink = (AlfaDiagramLink)obj;
                    if (diaLink.From == diaLink.To)
                    {
                        loopLinks.Add(diaLink);
                        continue;
                    }
                    ObdaLixObject lObj1 = null;
                    ObdaLixObject lObj2 = null;
                    // Linear search for both end objects; if From and To were the same object only
                    // the first branch would match, which the loop check above prevents.
                    for (int j = 0; j < objs.Count; j++)
                    {
                        if (objs[j].Tag == diaLink.From)
                        {
                            lObj1 = objs[j];
                        }
                        else if (objs[j].Tag == diaLink.To)
                        {
                            lObj2 = objs[j];
                        }
                    }
                    // Links whose ends are not semantic nodes get no connection and stay
                    // unchanged.
                    if (lObj1 == null || lObj2 == null)
                        continue;
                    AlfaDiagramLinkArray lLinksArray = (AlfaDiagramLinkArray)prallelLinks[lObj1.ObjGuid + lObj2.ObjGuid];
                    if (lLinksArray == null)
                    {
                        ObdaLixConnection lConn = new ObdaLixConnection();
                        lConn.ToObject = lObj2;
                        lObj1.Connections.Add(lConn);
                        lConn.Tag = diaLink;
                        lLinksArray = new AlfaDiagramLinkArray();
                        prallelLinks[lObj1.ObjGuid + lObj2.ObjGuid] = lLinksArray;
                    }
                    else
                    {
                        // A null Tag marks the object as virtual, so FromObjectsToDia routes it
                        // through FromVirtualObjectToDia.
                        ObdaLixObject lObj = new ObdaLixObject(0, 0, 0, 0);
                        lObj.Tag = null;
                        objs.Add(lObj);
                        ObdaLixConnection lConn1 = new ObdaLixConnection();
                        lConn1.ToObject = lObj1;
                        lObj.Connections.Add(lConn1);
                        lConn1.Tag = diaLink;
                        ObdaLixConnection lConn2 = new ObdaLixConnection();
                        lConn2.ToObject = lObj2;
                        lObj.Connections.Add(lConn2);
                        lConn2.Tag = diaLink;
                    }
                    // Every link between the pair is recorded, including the first, which got the
                    // direct connection.
                    lLinksArray.Add(diaLink);
                }
            }
            // The split is taken after the virtual objects are added, so those objects count as
            // connected.
            notConnected = objs.GetNotConnected();
            connected = objs.GetConnected();
        }

        /// <summary>
        /// Dispatches on Tag: real objects move their node and outgoing links, virtual objects
        /// rebuild the route of their parallel link.
        /// </summary>
        protected void FromObjectsToDia()
        {
            for (int i = 0; i < objs.Count; i++)
            {
                ObdaLixObject anObj = objs[i];
                if (anObj.Tag != null)
                {
                    FromRealObjectToDia(anObj);
                }
                else
                {
                    FromVirtualObjectToDia(anObj);
                }
            }
        }

        /// <summary>
        /// Takes the node's displacement before overwriting its box, writes the new box from the
        /// centre and size, and rebuilds each outgoing link with anchors taken relative to the
        /// object centres. Loop links from this node are shifted by the same displacement, e.g. a
        /// centre moving from (100, 50) to (130, 20) shifts every loop point by (30, -30).
        /// </summary>
        private void FromRealObjectToDia(ObdaLixObject anObj)
        {
            AlfaDiagramNode diaNode = (AlfaDiagramNode)anObj.Tag;
            var dX = anObj.CenterX - diaNode.Box.CenterX;
            var dY = anObj.CenterY - diaNode.Box.CenterY;

            diaNode.Box = new AlfaDRect(anObj.CenterX - anObj.Width / 2, anObj.CenterY - anObj.Height / 2, anObj.Width, anObj.Height);
            for (int i = 0; i < anObj.Connections.Count; i++)
            {
                ObdaLixConnection lConn = anObj.Connections[i];
                AlfaDiagramLink diaLink = (AlfaDiagramLink)lConn.Tag;
                AlfaDPoint lPoint1 = new AlfaDPoint(anObj.CenterX + lConn.SourceAnchor.X, anObj.CenterY + lConn.SourceAnchor.Y);
                AlfaDPoint lPoint2 = new AlfaDPoint(lConn.ToObject.CenterX + lConn.TargetAnchor.X, lConn.ToObject.CenterY + lConn.TargetAnchor.Y);
                AlfaDPointArray lPoints = new AlfaDPointArray();
                for (int j = 0; j < lConn.BendPoints.Count; j++)
                {
                    lPoints.Add(new AlfaDPoint(lConn.BendPoints[j].X, lConn.BendPoints[j].Y));
                }
                PutPointsToLink(diaLink, lPoint1, lPoint2, lPoints);
            }
            // Iterates backwards because entries are removed while looping; each loop link is
            // shifted once, with the first node that owns it.
            for (int i = loopLinks.Count - 1; i >= 0; i--)
            {
                AlfaDiagramLink diaLink = loopLinks[i];
                if (diaLink.From == diaNode)
                {
                    loopLinks.RemoveAt(i);
                    for (int j = 0; j < diaLink.Points.Count; j++)
                    {
                        diaLink.Points[j] = new AlfaDPoint(diaLink.Points[j].X + dX, diaLink.Points[j].Y + dY);
                    }

                    diaLink.UpdatePortLocations();
                }
            }
        }

        /// <summary>
        /// Needs exactly two connections, one to each end; anything else is left alone. The
        /// connection whose target is the link's From supplies the source side; its bends are
        /// reversed by inserting at the front, e.g. p1, p2 become p2, p1, followed by the virtual
        /// centre and then the other connection's bends in order.
        /// </summary>
        private void FromVirtualObjectToDia(ObdaLixObject anObj)
        {
            if (anObj.Connections.Count != 2) return;
            ObdaLixConnection conn1 = anObj.Connections[0];
            ObdaLixConnection conn2 = anObj.Connections[1];
            AlfaDiagramLink diaLink = (AlfaDiagramLink)conn1.Tag;

            ObdaLixObject source, target;
            PointD sourceAnchor, targetnAchor;
            AlfaDPointArray lPoints = new AlfaDPointArray();
            if (diaLink.From == conn1.ToObject.Tag)
            {
                source = conn1.ToObject; target = conn2.ToObject;
                sourceAnchor = conn1.TargetAnchor; targetnAchor = conn2.TargetAnchor;
                for (int i = 0; i < conn1.BendPoints.Count; i++)
                {
                    lPoints.Insert(0, new AlfaDPoint(conn1.BendPoints[i].X, conn1.BendPoints[i].Y));
                }
                lPoints.Add(new AlfaDPoint(anObj.CenterX, anObj.CenterY));
                for (int i = 0; i < conn2.BendPoints.Count; i++)
                {
                    lPoints.Add(new AlfaDPoint(conn2.BendPoints[i].X, conn2.BendPoints[i].Y));
                }
            }
            else
            {
                source = conn2.ToObject; target = conn1.ToObject;
                sourceAnchor = conn2.TargetAnchor; targetnAchor = conn1.TargetAnchor;
                for (int i = 0; i < conn2.BendPoints.Count; i++)
                {
                    lPoints.Insert(0, new AlfaDPoint(conn2.BendPoints[i].X, conn2.BendPoints[i].Y));
                }
                lPoints.Add(new AlfaDPoint(anObj.CenterX, anObj.CenterY));
                for (int i = 0; i < conn1.BendPoints.Count; i++)
                {
                    lPoints.Add(new AlfaDPoint(conn1.BendPoints[i].X, conn1.BendPoints[i].Y));
                }
            }
            // TargetAnchor of each connection is the offset at the end node, so it is added to
            // that node's centre to get the link's endpoint.
            AlfaDPoint r1 = new AlfaDPoint(source.CenterX + sourceAnchor.X, source.CenterY + sourceAnchor.Y);
            AlfaDPoint r2 = new AlfaDPoint(target.CenterX + targetnAchor.X, target.CenterY + targetnAchor.Y);
            PutPointsToLink(diaLink, r1, r2, lPoints);
        }

        /// <summary>
        /// Rebuilds the link's point list as source, bends and target, after dropping any bend that
        /// lies inside the From or To box. The removal changes the caller's aBends array and
        /// iterates backwards so that RemoveAt does not skip entries.
        /// </summary>
        private void PutPointsToLink(AlfaDiagramLink desLink, AlfaDPoint aSource, AlfaDPoint aTarget, AlfaDPointArray aBends)
        {
            AlfaDRect sRect = desLink.From.Box;
            AlfaDRect tRect = desLink.To.Box;
            for (int j = aBends.Count - 1; j >= 0; j--)
            {
                AlfaDPoint lpoint = aBends[j];
                if (sRect.Contains(lpoint) || tRect.Contains(lpoint))
                {
                    aBends.RemoveAt(j);
                }
            }
            desLink.Points.Clear();
            desLink.Points.Add(aSource);
            for (int j = 0; j < aBends.Count; j++)
            {
                desLink.Points.Add(aBends[j]);
            }
            desLink.Points.Add(aTarget);
            // Recomputes the ports after the point list has been replaced.
            desLink.UpdatePortLocations();
        }

        /// <summary>
        /// Holds edge-bundling settings that the circular-layout overload of MakeLayout copies into
        /// a CircularLayouterDef.
        /// </summary>
        public class EdgeBundlingDescriptor
        {
            public EdgeBundlingDescriptor()
            {
            }


            public bool EdgeBundlingEnabled { get; set; }
            public double EdgeBundlingQuality { get; set; }
            public double EdgeBundlingStrength { get; set; }
        }
    }
}
