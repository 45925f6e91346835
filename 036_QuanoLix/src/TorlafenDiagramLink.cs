/*
 * Represents a connector between two diagram nodes, with optional ports at its two ends, a
 * connection type and text decorations. When references are resolved the link adds itself to the
 * source node's Outputs and the target node's Inputs, and most edits run as commands that are
 * added to the owner's UndoManager and then executed. Creation runs in order: Initialize checks
 * the start point, EndCreate runs CheckLinkKind and then ReconfigureLink, and PostCreate attaches
 * the node shapes. Interactive resizing also runs in order: StartResize copies the affected points
 * into the shared opPoints buffer, Resize edits only that buffer, and EndResize turns the buffer
 * into commands. When the owner's StraitConnection attribute is set, routes are recomputed from
 * the sides of both end nodes' rectangles.
 */
using System;
using System.Drawing;
using System.ComponentModel.Design.Serialization;
using MibeNor;
using Newtonsoft.Json;

namespace QuanoLix
{
    /// <summary>
    /// The constructor binds the inherited opPoints buffer to opShape.Points. Any edit to opPoints
    /// during a move or resize therefore changes the scratch shape opShape, and the live LinkShape
    /// is left alone until EndResize.
    /// </summary>
    public class AlfaDiagramLink : AlfaDiagramLine, IAlfaDiagramLink, IAlfaDiagramObject
    {
        /// <summary>
        /// Source node. ResolveReferences and ResolveCrossReferences add this link to the node's
        /// Outputs list, and Dispose and CancelCreation take it out again. It is null while the
        /// link has no source.
        /// </summary>
        protected AlfaDiagramNode         from;
        /// <summary>
        /// Target node. It mirrors from, but uses the node's Inputs list.
        /// </summary>
        protected AlfaDiagramNode         to;
        /// <summary>
        /// Backing field of ConDef. Assign it through the property so that ItemOperations and the
        /// CanSemanticDelete flag are updated as well.
        /// </summary>
        protected AlfaConnectionDescription conDef;
        /// <summary>
        /// Decoration texts. SetDecoration creates the array on first use with a capacity of three.
        /// </summary>
        protected LinkDecorationArray     decorations;
        /// <summary>
        /// Scratch shape for resize previews. Its Points list is the same object as opPoints, so a
        /// StraitConnection endpoint drag reroutes this shape instead of the real one.
        /// </summary>
        protected AlfaDiagramLinkShape        opShape;

        /// <summary>
        /// The objects grouped under the link (removed with it); null when it has none.
        /// </summary>
        public AlfaDiagramObjectArray DependentObjects
        {
            // Returns null rather than an empty group, so callers test for null to find out
            // whether the link has any dependents.
            get { return group.Count > 0 ? group : null; }
        }
        /// <summary>
        /// Makes anObject depend on the link (a group item of the link, removed with it).
        /// </summary>
        public void AddDependentObject(AlfaDiagramObject anObject)
        {
            // The object joins the link's group, which is the collection DependentObjects returns.
            AddGroupItem(anObject);
        }
        public static string Name {
            get { return ("Link"); }
        }
        public static string ShortName {
            get { return ("L"); }
        }
        /// <summary>
        /// Port on the source node at the link's first point. UpdatePortLocations keeps its
        /// Location on Points[0], and Dispose removes it from the source node's Ports and disposes
        /// it.
        /// </summary>
        public AlfaDiagramPort FromPort { get; set; }
        /// <summary>
        /// Port on the target node. UpdatePortLocations keeps it on the last point of the link.
        /// </summary>
        public AlfaDiagramPort ToPort { get; set; }
        public AlfaDiagramLink() : base()
        {
            // Marks the object as a link in its state flags.
            SetStateFlags(AlfaDiagramObjectState.Link, true);
            opShape = new AlfaDiagramLinkShape();
            // From this point on, opPoints and opShape.Points are one list.
            opPoints = opShape.Points;
        }
        /// <summary>
        /// Unhooks the link directly, without undo commands, which is where it differs from
        /// RemoveCascade. If the link sits on the canvas rather than in the toolbox and has a
        /// state, its area is first recorded in the back rectangles for repainting. Each end node
        /// is marked Modified, and each end port is removed from its node and then disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (!ToolboxItemObject && state != null) {
                    UpdateRectangles(state.BackRectangles);
                }
                if (from != null) {
                    from.Outputs.Remove(this);
                    from.Modified = true;
                    if (FromPort != null) {
                        from.Ports.Remove(FromPort);
                        FromPort.Dispose();
                    }
                }
                if (to != null) {
                    to.Inputs.Remove(this);
                    to.Modified = true;
                    if (ToPort != null) {
                        to.Ports.Remove(ToPort);
                        ToPort.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The undoable counterpart of Dispose. Each node relation and each port relation is
        /// removed by a command that is added to the UndoManager and executed at once. The node
        /// relations go first, then the ports, then base.RemoveCascade.
        /// </summary>
        public override void RemoveCascade()
        {
            if (!ToolboxItemObject && state != null) {
                UpdateRectangles(state.BackRectangles);
            }
            AlfaDiagramCommand command;
            if (from != null) {
                // This call differs from the target-node call below only in the node it passes and
                // the boolean that follows it.
                command = new AlfaDiagramCommandLinkRelation(owner, from, this, true, false);
                owner.UndoManager.AddCommand(command);
                command.Execute();
            }
            if (to != null) {
                command = new AlfaDiagramCommandLinkRelation(owner, to, this, false, false);
                owner.UndoManager.AddCommand(command);
                command.Execute();
            }
            // The port is read into a local before its relation command runs, and RemoveCascade is
            // then called on that local port.
            AlfaDiagramPort port = FromPort;
            if (port != null) {
                command = new AlfaDiagramCommandLinkPortRelation(owner, this, FromPort, true, false);
                owner.UndoManager.AddCommand(command);
                command.Execute();
                port.RemoveCascade();
            }
            port = ToPort;
            if (port != null) {
                command = new AlfaDiagramCommandLinkPortRelation(owner, this, ToPort, false, false);
                owner.UndoManager.AddCommand(command);
                command.Execute();
                port.RemoveCascade();
            }
            base.RemoveCascade();
        }
        public override string ObjectNameShort {
            get {
                return (ShortName);
            }
        }
        /// <summary>
        /// The cast holds because CreateShape builds an AlfaDiagramLinkShape.
        /// </summary>
        protected AlfaDiagramLinkShape LinkShape {
            get {
                return ((AlfaDiagramLinkShape)shape);
            }
        }
// ITorlafenDiagramLink implementation
        protected override AlfaDiagramObjectShape CreateShape()
        {
            return (new AlfaDiagramLinkShape());
        }
        /// <summary>
        /// The explicit interface members expose the same fields and arrows as the public
        /// properties, typed as interfaces.
        /// </summary>
        IAlfaDiagramNode IAlfaDiagramLink.From {
            get {
                return (from);
            }
        }
        IAlfaDiagramNode IAlfaDiagramLink.To {
            get {
                return (to);
            }
        }
        IAlfaLinkArrow IAlfaDiagramLink.StartArrow {
            get {
                return (LinkShape.StartArrow);
            }
        }
        IAlfaLinkArrow IAlfaDiagramLink.EndArrow {
            get {
                return (LinkShape.EndArrow);
            }
        }

        /// <summary>
        /// The arrows live on the shape. GetSimilarLinks compares them with Equals to decide
        /// whether two links are exact duplicates.
        /// </summary>
        public AlfaLinkArrow StartArrow {
            get {
                return (LinkShape.StartArrow);
            }
        }
        public AlfaLinkArrow EndArrow {
            get {
                return (LinkShape.EndArrow);
            }
        }
        /// <summary>
        /// The setters only assign the field. They do not touch the node's Outputs or Inputs list
        /// or the shape. ResolveReferences does both, and SetShapeConnections attaches the node
        /// shapes afterwards.
        /// </summary>
        public AlfaDiagramNode From {
            get {
                return (from);
            }
            set {
                from = value;
            }
        }
        public AlfaDiagramNode To {
            get {
                return (to);
            }
            set {
                to = value;
            }
        }
// Type of connection. Can be null.
        public AlfaConnectionDescription ConDef {
            get {
                return (conDef);
            }
            // The CanSemanticDelete flag is cleared first, so a null type always leaves the link
            // without it. With a type, ItemOperations is copied from it, and the flag is set again
            // only if CanDelete is true after that copy.
            set {
                conDef = value;
                stateFlags &= ~AlfaDiagramObjectState.CanSemanticDelete;
                if (conDef != null) {
                    ItemOperations = conDef.ItemOperations;
                    if (CanDelete)
                        stateFlags |= AlfaDiagramObjectState.CanSemanticDelete;
                }
            }
        }
        /// <summary>
        /// The setter replaces the whole array, and null is allowed. SetDecoration rebuilds an
        /// empty array when it finds null.
        /// </summary>
        public LinkDecorationArray Decorations {
            get {
                return (decorations);
            }
            set {
                decorations = value;
            }
        }
        public bool StartAreaActive {
            get {
                return (LinkShape.StartAreaActive);
            }
            set {
                LinkShape.StartAreaActive = value;
            }
        }
        /// <summary>
        /// Needs at least two points. The from port snaps to the first point and the to port to the
        /// last one. With zero or one point both ports stay where they are.
        /// </summary>
        public void UpdatePortLocations()
        {
            if (Points.Count > 1) {
                if (FromPort != null) {
                    FromPort.Location = Points[0];
                }
                if (ToPort != null) {
                    ToPort.Location = Points[Points.Count - 1];
                }
            }
        }
        /// <summary>
        /// The base class moves the points, and the ports are then put back on the new end points.
        /// </summary>
        public override void Shift(ref AlfaDSize offset)
        {
            base.Shift(ref offset);
            UpdatePortLocations();
        }
// Must be overridden to check link start and end points
        public override bool IsValid(AlfaDiagramObjectCheck check)
        {
            if (check == AlfaDiagramObjectCheck.ForUse && Points.Count < 2) {
                return (false);
            }
            if (check == AlfaDiagramObjectCheck.ForEdit) {
                if (from != null && from.ClipNumber == -1) // from is deleted
                {
                    return (false);
                }
                if (to != null && to.ClipNumber == -1) // to is deleted
                {
                    return (false);
                }
            }
            return (base.IsValid(check));
        }
        /// <summary>
        /// Looks for another link with the same source and target. When the source is set, only its
        /// Outputs are scanned and the target's Inputs are never consulted. Only when there is no
        /// source is to.Inputs scanned. For example, a second A→B link already in A.Outputs gives
        /// true. With both ends null the result is false.
        /// </summary>
        public bool ExistsSameConnection()
        {
// Called before this object is created
            AlfaDiagramLinkArray sameLinks;
            AlfaDiagramLink link;
            if (from != null) {
                sameLinks = from.Outputs;
                for (int i = 0; i < sameLinks.Count; i++) {
                    link = sameLinks[i];
                    if (link != this && link.From == from && link.To == to) {
                        return (true);
                    }
                }
                return (false);
            }
            if (to != null) {
                sameLinks = to.Inputs;
                for (int i = 0; i < sameLinks.Count; i++) {
                    link = sameLinks[i];
                    if (link != this && link.From == from && link.To == to) {
                        return (true);
                    }
                }
                return (false);
            }
            return (false);
        }
        /// <summary>
        /// The node shapes are attached before SetInitialPoints runs on the link shape.
        /// </summary>
        public virtual void InitShape()
        {
            SetShapeConnections();
            LinkShape.SetInitialPoints();
        }
        public override string GetObjectDescriptor()
        {
            return (GetDescriptorTypeString("AlfaDiagramLinkDescriptor"));
        }
        public override string GetDesignObjectDescriptor()
        {
            return (GetDesignDescriptorTypeString("AlfaDesignDiagramLinkDescriptor"));
        }
        /// <summary>
        /// The method name is returned as a plain string.
        /// </summary>
        public override string GetRescanMethodType()
        {
            return ("OnRescanLink");
        }
        /// <summary>
        /// Writes nothing when an end node has ClipNumber -1. Otherwise the layout is base data,
        /// then the integer 600, then objRef. GetFromBuffer must read the same sequence.
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer buffer)
        {
            if (from != null && from.ClipNumber == -1) // from is deleted
                return;
            if (to != null && to.ClipNumber == -1) // to is deleted
                return;
            base.PutIntoBuffer(buffer);
            int operation = 600;
            buffer.Put(operation);
            objRef.PutIntoBuffer(buffer);
        }
        /// <summary>
        /// Reads in the order PutIntoBuffer writes: base data, one integer, then objRef.
        /// </summary>
        public override void GetFromBuffer(AlfaBuffer buffer)
        {
            base.GetFromBuffer(buffer);

            int operation = buffer.GetInt();
            objRef.GetFromBuffer(buffer);
        }
        /// <summary>
        /// After a clipboard paste, looks up the ends and ports stored in crossRefInfo and rewires
        /// the link to them. It does nothing without an owner or without crossRefInfo. A found
        /// object that is not an AlfaDiagramNode makes the cast throw. A port is added to its
        /// node's Ports only when both the node and the port were found.
        /// </summary>
        public override void ResolveCrossReferences()
        {
            base.ResolveCrossReferences();
            if (owner == null) {
                return;
            }
            AlfaDiagramElement element;

            if (crossRefInfo != null) {
                element = (AlfaDiagramElement)owner.FindClipboardObject(crossRefInfo.From);
                from = (AlfaDiagramNode)element;
                if (from != null) {
                    from.Outputs.Add(this);
                }
                element = (AlfaDiagramElement)owner.FindClipboardObject(crossRefInfo.To);
                to = (AlfaDiagramNode)element;
                if (to != null) {
                    to.Inputs.Add(this);
                }
                FromPort = owner.FindClipboardPort(crossRefInfo.FromPort);
                if (from != null && FromPort != null) {
                    from.Ports.Add(FromPort);
                }
                ToPort = owner.FindClipboardPort(crossRefInfo.ToPort);
                if (to != null && ToPort != null) {
                    to.Ports.Add(ToPort);
                }
                SetShapeConnections();
            }
        }
        /// <summary>
        /// Same rewiring as ResolveCrossReferences, but it uses reference objects and ignores
        /// ports. With no owner, the link keeps whatever ends it already had.
        /// </summary>
        public override void ResolveReferences(AlfaDiagramObjectRefCrossRefInfo refInfo)
        {
            base.ResolveReferences(refInfo);
            if (owner == null) {
                return;
            }
            from = (AlfaDiagramNode)owner.FindReferenceObject(refInfo.From);
            if (from != null) {
                from.Outputs.Add(this);
            }
            to = (AlfaDiagramNode)owner.FindReferenceObject(refInfo.To);
            if (to != null) {
                to.Inputs.Add(this);
            }
            SetShapeConnections();
        }
        /// <summary>
        /// The link stays hidden while either existing end node is hidden internally. It is shown
        /// only when no end node blocks it.
        /// </summary>
        public override void ShowInternalCascade()
        {
            if (from != null && from.HiddenInternal) {
                return;
            }
            if (to != null && to.HiddenInternal) {
                return;
            }
            base.ShowInternalCascade();
        }
        public override void HideInternalCascade()
        {
            base.HideInternalCascade();
        }
        /// <summary>
        /// Same rule as ShowInternalCascade, applied to nodes the user has hidden.
        /// </summary>
        public override void ShowByUserCascade()
        {
            if (from != null && from.HiddenByUser) {
                return;
            }
            if (to != null && to.HiddenByUser) {
                return;
            }
            base.ShowByUserCascade();
        }
        public override void HideByUserCascade()
        {
            base.HideByUserCascade();
        }
// Updates connection dependent parameters. May change connected objects.
        public virtual void UpdateLinkKindAndShapeConnections()
        {
            // In this class it only reattaches the node shapes.
            SetShapeConnections();
        }

// *******************************************
// ***** Reconfiguration and modificatiopn ***
// *******************************************
        // Must be called from EndCreate()
        protected virtual bool CheckLinkKind()
        {
// At this moment there must be no actual connections
// Check the link beginning and ending: if they are OK, attach this link to the objects
            AlfaDPointArray points = LinkShape.Points;
            if (CheckEndPosition(points[points.Count - 1])) {
                SetStartObject(points[0]);
                SetEndObject(points[points.Count - 1]);
                return (true);
            }
            return (false);
        }
// Virtual placeholder
        protected virtual bool CheckStartPosition(AlfaDPoint point)
        {
            return (true);
        }
// Virtual placeholder
        protected virtual void SetStartObject(AlfaDPoint point)
        {
        }
        // Virtual placeholder
        protected virtual bool CheckEndPosition(AlfaDPoint point)
        {
            return (true);
        }
// Virtual placeholder
        protected virtual void SetEndObject(AlfaDPoint point)
        {
        }
// Calculates connection points for new link configuration
        public void CalculateConnectionPoints()
        {
            // The shape recomputes the connection points, passing true, and the ports then follow
            // the new end points.
            LinkShape.CalculateConnectionPoints(true);
            UpdatePortLocations();
        }

        // *******************************************
// ********** Creation and modification ******
// *******************************************

        public override void CancelCreation()
        {
            if (from != null) {
                from.Outputs.Remove(this);
            }
            if (to != null) {
                to.Inputs.Remove(this);
            }
        }
        public override bool Initialize(AlfaDPoint point)
        {
            // The && short-circuits, so CheckStartPosition runs only when the base class accepted
            // the point.
            return (base.Initialize(point) && CheckStartPosition(point));
        }
        public override bool EndCreate()
        {
            // When the link kind check fails, base.EndCreate is never reached and creation fails.
            if (!CheckLinkKind()) {
                return (false);
            }
            ReconfigureLink();
 // After reconfiguration
            return (base.EndCreate());
        }
        public override void PostCreate()
        {
            // The node shapes are reattached before the base post-creation step runs.
            SetShapeConnections();
            base.PostCreate();
        }
        /// <summary>
        /// Builds the moved route in opPoints, each point plus the offset, and leaves the live
        /// points alone. An end is checked and reattached only when its node's
        /// HierarchyActionComplete is true. The group-owner check comes after SetStartObject and
        /// SetEndObject, so those hooks may already have run when false is returned.
        /// </summary>
        public override bool ValidateMove(ref AlfaDSize offset)
        {
            AlfaDPointArray points = LinkShape.Points;
            if (!base.ValidateMove(ref offset)) {
                return (false);
            }
            opPoints.Clear();
            for (int i = 0; i < points.Count; i++) {
                opPoints.Add(points[i] + offset);
            }
            if (from != null && from.HierarchyActionComplete && !CheckStartPosition(opPoints[0])) {
                return (false);
            }
            // opPoints was filled from points, so both lists have the same count and this index is
            // the last point.
            if (to != null && to.HierarchyActionComplete && !CheckEndPosition(opPoints[points.Count - 1])) {
                return (false);
            }
            if (from != null && from.HierarchyActionComplete) {
                SetStartObject(opPoints[0]);
            }
            if (to != null && to.HierarchyActionComplete) {
                SetEndObject(opPoints[points.Count - 1]);
            }

            // A link inside a group may move only when its group owner's HierarchyActionComplete
            // is true.
            AlfaDiagramObject groupOwner = owner.FindLinkGroupOwner(this);
            if (groupOwner != null && !groupOwner.HierarchyActionComplete) {
                return (false);
            }
            return true;
        }

// Action should not include shifting of any other object than this
// The line segment adjacent to the clicked end should also be shifted
        public override void StartResize(AlfaDiagramObjectAction anAction, AlfaDPoint point)
        {
            AlfaDPointArray points;

            if (anAction == StandardDiagramObjectActions.MoveItemTopBorder || anAction == StandardDiagramObjectActions.MoveItemLeftBorder) {
                points = LineShape.Points;
                action = anAction;
                actionComplete = false;
                int rp = resizedPoint;
                opPoints.Clear();
                // First segment: the order is reversed, [neighbour, points[1], points[0]]. When
                // HasSameDirection holds, points[1] itself stands in for the neighbour. For
                // example, with HasSameDirection(0,true) false the buffer becomes [points[2],
                // points[1], points[0]].
                if (rp == 0) {
                    if (!LineShape.HasSameDirection(rp, true)) {
                        opPoints.Add(points[2]);
                    } else {
                        opPoints.Add(points[1]);
                    }
                    opPoints.Add(points[1]);
                    opPoints.Add(points[0]);
                } else if (rp == points.Count - 2) {
                    if (!LineShape.HasSameDirection(rp, false)) {
                        opPoints.Add(points[rp - 1]);
                    } else {
                        opPoints.Add(points[rp]);
                    }
                    opPoints.Add(points[rp]);
                    opPoints.Add(points[rp + 1]);
                } else {
                    if (!LineShape.HasSameDirection(rp, false)) {
                        opPoints.Add(points[rp - 1]);
                    } else {
                        opPoints.Add(points[rp]);
                    }
                    opPoints.Add(points[rp]);
                    opPoints.Add(points[rp + 1]);
                    if (!LineShape.HasSameDirection(rp, true)) {
                        opPoints.Add(points[rp + 2]);
                    } else {
                        opPoints.Add(points[rp + 1]);
                    }
                }
            } else if (owner.Attributes.StraitConnection && from != null && to != null && (resizedPoint == 0 && anAction != StandardDiagramObjectActions.InsertBreakPoint || resizedPoint == Points.Count - 1)) {
                action = anAction;
                actionComplete = false;
                // opShape gets the live state and node shapes so it can route on its own. opPoints
                // is opShape's list, so Set copies the current route into it.
                opShape.State = state;
                if (from != null) {
                    opShape.From = (AlfaDiagramNodeShape)from.Shape;
                }
                if (to != null) {
                    opShape.To = (AlfaDiagramNodeShape)to.Shape;
                }
                opPoints.Set(Points);
            } else {
                base.StartResize(anAction, point);
            }
        }
            // point - reference point of the shift operation
// Other points are calculated by shifting them. The same shift as for reference point
// In addition, auxiliary points may be added at mouse positions while resizing
// This happens while resizing on a bend point with changeable turn direction
// The incident points are added when resizing starts
// Resizing happens on end points always, because initially this line has a bend
// The resized point is the second or the last one
// In the former case there must be 4 points
// In the latter case there must be 5 points
        public override void Resize(AlfaDPoint point, bool bShiftKey)
        {
            AlfaDPoint opPoint;

            if (action == StandardDiagramObjectActions.MoveItemTopBorder || action == StandardDiagramObjectActions.MoveItemLeftBorder) {
                if (action == StandardDiagramObjectActions.MoveItemTopBorder) {
                    opPoint = opPoints[1];
                    opPoint.Y = point.Y;
                    opPoints[1] = opPoint;
                    opPoint = opPoints[2];
                    opPoint.Y = point.Y;
                    opPoints[2] = opPoint;
                } else {
                    opPoint = opPoints[1];
                    opPoint.X = point.X;
                    opPoints[1] = opPoint;
                    opPoint = opPoints[2];
                    opPoint.X = point.X;
                    opPoints[2] = opPoint;
                }
            } else if (owner.Attributes.StraitConnection && from != null && to != null && (resizedPoint == 0 || resizedPoint == Points.Count - 1)) {
                AlfaDPoint swPoint;
                AlfaDPoint sePoint;
                AlfaDRect nwSwClip;
                AlfaRectanglePort nwSwPort;
                AlfaDRect seSeClip;
                AlfaRectanglePort seSePort;

                if (resizedPoint == 0) {
// NW - -resized (new)
// SW - -fixed (old == initial)
                    swPoint = point;
                    sePoint = LinkShape.GetEndPoint(false);
                    nwSwClip = from.OccupiedRectangle();
                    nwSwPort = from.GetRectanglePort(swPoint);
                    seSeClip = to.OccupiedRectangle();
                    seSePort = to.GetRectanglePort(sePoint);
                    // GetRectanglePort yields None for a point it cannot assign to a side. In that
                    // case the preview falls back to the unchanged live route.
                    if (nwSwPort != AlfaRectanglePort.None && seSePort != AlfaRectanglePort.None) {
                        opPoints[0] = point;
                        opShape.ExecuteReconfiguration(ref nwSwClip, nwSwPort, ref seSeClip, seSePort, false);
                    } else {
                        opPoints.Set(Points);
                    }
                } else {
// SE - -resized (new)
// NE - -fixed (old)
                    swPoint = LinkShape.GetStartPoint(false);
                    sePoint = point;
                    nwSwClip = from.OccupiedRectangle();
                    nwSwPort = from.GetRectanglePort(swPoint);
                    seSeClip = to.OccupiedRectangle();
                    seSePort = to.GetRectanglePort(sePoint);
                    if (nwSwPort != AlfaRectanglePort.None && seSePort != AlfaRectanglePort.None) {
                        opPoints[opPoints.Count - 1] = point;
                        opShape.ExecuteReconfiguration(ref nwSwClip, nwSwPort, ref seSeClip, seSePort, false);
                    } else {
                        opPoints.Set(Points);
                    }
                }
            } else {
                base.Resize(point, bShiftKey);
            }
        }
// When opPoints represent changed points
        public override void EndResize()
        {
            if (actionComplete) {
                return;
            }

            AlfaDPointArray points = LinkShape.Points;
            actionComplete = true;
            AlfaDRect rect = CurrentActionRectangle();
            if (!CanEndResize(rect)) {
                return;
            }
            if (action == StandardDiagramObjectActions.DeleteBreakPoint) {
                if (resizedPoint == 0 || resizedPoint == points.Count - 1) {
                    return;
                }
            }

// Check connection possibility
// Opepations:
//     MoveItemPoint at the 1st or (prelast) point
//     DeleteBreakPoint on inner vertical or horisontal line segment
//     InsertBreakPoint with movement on inner or either end vertical or horisontal line segment
            AlfaDPoint opPoint1;
            AlfaDPoint opPoint2;
            // Segment drag: the commands are collected first and then executed in order, each one
            // registered for undo. Indexes are computed on the list as it was before any command
            // runs.
            if (action == StandardDiagramObjectActions.MoveItemTopBorder || action == StandardDiagramObjectActions.MoveItemLeftBorder) {
                opPoint1 = opPoints[1];
                opPoint2 = opPoints[2];
                AlfaDiagramCommandArray commands = new AlfaDiagramCommandArray(4);
                AlfaDiagramCommand command = null;
                AlfaIntArray insertedPoints = new AlfaIntArray();
                if (resizedPoint == 0) {
                    if (!CheckStartPosition(opPoint2)) {
                        return;
                    }
                    SetStartObject(opPoint2);

                    // For the first segment the buffer is reversed, so the roles are swapped here.
                    // opPoint1 becomes the new first point and opPoint2 the new second point.
                    opPoint1 = opPoints[2];
                    opPoint2 = opPoints[1];
                    if (LineShape.HasSameDirection(resizedPoint, true)) {
                        if (opPoints[0] != opPoints[1]) {
                            command = new AlfaDiagramCommandModifyLinePoint(owner, this, StandardDiagramObjectActions.InsertBreakPoint, ref opPoint2, 1);
                            commands.Add(command);
                            insertedPoints.Add(1);
                        }
                    } else {
                        command = new AlfaDiagramCommandModifyLinePoint(owner, this, StandardDiagramObjectActions.MoveItemPoint, ref opPoint2, 1);
                        commands.Add(command);
                    }

                    command = new AlfaDiagramCommandModifyLinePoint(owner, this, StandardDiagramObjectActions.MoveItemPoint, ref opPoint1, 0);
                    commands.Add(command);
                } else if (resizedPoint == points.Count - 2) {
                    if (!CheckEndPosition(opPoint2)) {
                        return;
                    }
                    SetEndObject(opPoint2);
                    command = new AlfaDiagramCommandModifyLinePoint(owner, this, StandardDiagramObjectActions.MoveItemPoint, ref opPoint2, resizedPoint + 1);
                    commands.Add(command);

                    if (LineShape.HasSameDirection(resizedPoint, false)) {
                        if (opPoints[0] != opPoints[1]) {
                            command = new AlfaDiagramCommandModifyLinePoint(owner, this, StandardDiagramObjectActions.InsertBreakPoint, ref opPoint1, resizedPoint + 1);
                            commands.Add(command);
                            insertedPoints.Add(resizedPoint);
                        }
                    } else {
                        command = new AlfaDiagramCommandModifyLinePoint(owner, this, StandardDiagramObjectActions.MoveItemPoint, ref opPoint1, resizedPoint);
                        commands.Add(command);
                    }
                } else {
                    // Inner segment: the forward side at rp+1 is handled first, so any point it
                    // inserts leaves index rp unchanged for the backward side handled next.
                    if (LineShape.HasSameDirection(resizedPoint, true)) {
                        if (opPoints[2] != opPoints[3]) {
                            command = new AlfaDiagramCommandModifyLinePoint(owner, this, StandardDiagramObjectActions.InsertBreakPoint, ref opPoint2, resizedPoint + 1);
                            commands.Add(command);
                            insertedPoints.Add(resizedPoint + 1);
                        }
                    } else {
                        command = new AlfaDiagramCommandModifyLinePoint(owner, this, StandardDiagramObjectActions.MoveItemPoint, ref opPoint2, resizedPoint + 1);
                        commands.Add(command);
                    }
                    if (LineShape.HasSameDirection(resizedPoint, false)) {
                        if (opPoints[0] != opPoints[1]) {
                            command = new AlfaDiagramCommandModifyLinePoint(owner, this, StandardDiagramObjectActions.InsertBreakPoint, ref opPoint1, resizedPoint + 1);
                            commands.Add(command);
                            insertedPoints.Add(resizedPoint);
                        }
                    } else {
                        command = new AlfaDiagramCommandModifyLinePoint(owner, this, StandardDiagramObjectActions.MoveItemPoint, ref opPoint1, resizedPoint);
                        commands.Add(command);
                    }
                }
                for (int i = 0; i < commands.Count; i++) {
                    command = commands[i];
                    owner.UndoManager.AddCommand(command);
                    command.Execute();
                }
                // Text boxes tied at or after an inserted index move forward by the number of
                // insertions. For example, a box at position 3 with insertions at 1 and 3 moves to
                // 5. Boxes with a predefined position are skipped.
                if (insertedPoints.Count > 0) {
                    for (int i = 0; i < attachedBoxes.Count; i++) {
                        AlfaDiagramTextBox box = attachedBoxes[i];
                        if (!box.TieInfo.HasPredefinedPosition()) {
                            int count = 0;
                            for (int n = 0; n < insertedPoints.Count; n++) {
                                if (box.TieInfo.Position >= insertedPoints[n]) {
                                    count++;
                                }
                            }
                            if (count > 0) {
                                AlfaDiagramTiePosition tiePosition = new AlfaDiagramTiePosition(box.TieInfo);
                                tiePosition.Position += count;
                                command = new AlfaDiagramCommandTextBoxTieInfo(owner, box, tiePosition);
                                owner.UndoManager.AddCommand(command);
                                command.Execute();
                            }
                        }

                    }
                }
                // Zero-length segments left by the new points are removed before the text boxes
                // are realigned.
                RemoveDuplicatedPoints();
                MoveTextBoxes(resizedPoint + 1);
            } else {
                AlfaDPointArray opPointArray;
                AlfaDiagramCommandLinePosition linePosition;
                AlfaDiagramCommandModifyLinePoint command;
                // StraitConnection endpoint drag: the end is rechecked at its new position. The
                // undo command gets the current point list and the preview, and the new route is
                // then copied into the live points directly rather than by executing the command.
                if (owner.Attributes.StraitConnection && from != null && to != null && (resizedPoint == 0 || resizedPoint == Points.Count - 1)) {
                    if (resizedPoint == 0) {
                        if (!CheckStartPosition(opPoints[0])) {
                            return;
                        }
                    } else {
                        if (!CheckEndPosition(opPoints[opPoints.Count - 1])) {
                            return;
                        }
                    }

                    opPointArray = LinkShape.Points;
                    linePosition = new AlfaDiagramCommandLinePosition(this.Owner, this, opPointArray, opPoints);
                    owner.UndoManager.AddCommand(linePosition);
                    points.Set(opPoints);
                    // First every text box is realigned (-1), then those at the resized point.
                    MoveTextBoxes(-1);
                    MoveTextBoxes(resizedPoint);
                } else {
                    // In the base-resize mode, opPoints[1] holds the new location of the moved
                    // point, so the end checks and the hooks use it.
                    if (resizedPoint == 0) {
                        if (!CheckStartPosition(opPoints[1])) {
                            return;
                        }
                        SetStartObject(opPoints[1]);
                    }
                    if (resizedPoint == points.Count - 1) {
                        if (!CheckEndPosition(opPoints[1])) {
                            return;
                        }
                        SetEndObject(opPoints[1]);
                    }
                    // For a break-point insert, text box tie positions are adjusted and the point
                    // at resizedPoint is removed from the live list. The InsertBreakPoint command
                    // executed below then inserts opPoints[1] at that index.
                    if (action == StandardDiagramObjectActions.InsertBreakPoint) {
                        SetTextBoxTiePositions(resizedPoint, true);
                        points.RemoveAt(resizedPoint);
                    }
                    opPoint1 = opPoints[1];
                    command = new AlfaDiagramCommandModifyLinePoint(owner, this, action, ref opPoint1, (int)resizedPoint);
                    owner.UndoManager.AddCommand(command);
                    command.Execute();
                    MoveTextBoxes(resizedPoint);
                }
            }
        }
        /// <summary>
        /// Clamps the index to the last slot, and does nothing when the link is not in
        /// owner.Objects. When moving earlier, a link with a group owner is kept at least one place
        /// after that owner. For example, with the owner at 4, a request for 2 from 7 gives 5.
        /// </summary>
        public override void MoveToIndex(int index, bool bCreateCommand)
        {
            if (owner == null) {
                return;
            }
            if (index > owner.Objects.Count - 1) {
                index = owner.Objects.Count - 1;
            }
            int currentIndex = owner.Objects.IndexOf(this);
            if (currentIndex == -1) {
                return;
            }
            if (index < currentIndex) {
                AlfaDiagramObject go = owner.FindLinkGroupOwner(this);
                if (go != null)
                {
                    int indexGo = owner.Objects.IndexOf(go);
                    if (indexGo != -1 && index <= indexGo) {
                        index = indexGo + 1;
                    }
                }
            }
            base.MoveToIndex(index, bCreateCommand);
        }

// ***************************************
// ***** Manual link adjusting ***********
// ***************************************
        internal void AdjustToObjectPosition(bool bFromObject)
        {
            if (from == null || to == null || Points.Count < 2) {
                return;
            }

            AddBackUpdateRectangles(this);
            AlfaRectanglePort fromPort = AlfaRectanglePort.None;
            AlfaRectanglePort toPort = AlfaRectanglePort.None;
            // The sides currently used at each node decide which port point an end that has
            // drifted off its node returns to.
            LinkShape.GetConnectionPorts(ref fromPort, ref toPort);
            // lastIndex is the count, so lastIndex - 1 is the final point.
            int lastIndex = Points.Count;
            AlfaDPoint point = AlfaDPoint.Empty;
            AlfaDiagramCommandObjectModify command;
            if (!bFromObject) {
                point = Points[lastIndex - 1];
				if (!to.Contains(point)) {
                    point = to.GetPortPoint(toPort);
                    command = new AlfaDiagramCommandModifyLinePoint(owner, this, ref point, lastIndex - 1);
                    owner.UndoManager.AddCommand(command);
                    command.Execute();
                    Modified = true;
                    if (ToPort != null) {
                        command = new AlfaDiagramCommandPortLocation(this.owner, this.ToPort.PortOwner, this.ToPort, ref point);
                        owner.UndoManager.AddCommand(command);
                        command.Execute();
                    }
                }
            }
            if (bFromObject || from == to) {
                point = Points[0];
				if (!from.Contains(point)) {
                    point = from.GetPortPoint(fromPort);
                    command = new AlfaDiagramCommandModifyLinePoint(owner, this, ref point, 0);
                    owner.UndoManager.AddCommand(command);
                    command.Execute();
                    Modified = true;
                    if (FromPort != null) {
                        command = new AlfaDiagramCommandPortLocation(this.owner, this.FromPort.PortOwner, this.FromPort, ref point);
                        owner.UndoManager.AddCommand(command);
                        command.Execute();
                    }
                }
            }
            // In StraitConnection mode the whole route is rebuilt and all text boxes are
            // realigned. Otherwise only the boxes from the last point are realigned.
            if (owner.Attributes.StraitConnection) {
                ReconfigureLink();
                MoveTextBoxes(-1);
            } else {
                MoveTextBoxes(lastIndex - 1);
            }
            // The area is recorded for repaint both before and after the change, so the old and
            // new routes are both redrawn.
            AddBackUpdateRectangles(this);
        }
// When this is insrted into owner and connected
        public void AdjustPosition()
        {
            if (from == null || to == null || Points.Count < 2) {
                return;
            }
            AlfaRectanglePort fromPort = AlfaRectanglePort.None;
            AlfaRectanglePort toPort = AlfaRectanglePort.None;
            LinkShape.GetConnectionPorts(ref fromPort, ref toPort);
            int lastIndex = Points.Count;
            AlfaDPoint point = AlfaDPoint.Empty;

            point = Points[lastIndex - 1];
            if (!to.Contains(point)) {
                point = to.GetPortPoint(toPort);
                AlfaDiagramCommandObjectModify command = new AlfaDiagramCommandModifyLinePoint(owner, this, ref point, (int)(lastIndex - 1));
                owner.UndoManager.AddCommand(command);
                command.Execute();
                Modified = true;
                if (ToPort != null) {
                    command = new AlfaDiagramCommandPortLocation(this.owner, this.ToPort.PortOwner, this.ToPort, ref point);
                    owner.UndoManager.AddCommand(command);
                    command.Execute();
                }
            }
            point = Points[0];
            if (!from.Contains(point)) {
                point = from.GetPortPoint(fromPort);
                AlfaDiagramCommandObjectModify command = new AlfaDiagramCommandModifyLinePoint(owner, this, ref point, 0);
                owner.UndoManager.AddCommand(command);
                command.Execute();
                Modified = true;
                if (FromPort != null) {
                    command = new AlfaDiagramCommandPortLocation(this.owner, this.FromPort.PortOwner, this.FromPort, ref point);
                    owner.UndoManager.AddCommand(command);
                    command.Execute();
                }
            }
            if (owner.Attributes.StraitConnection) {
                ReconfigureLink();
                MoveTextBoxes(-1);
            } else {
                MoveTextBoxes(lastIndex - 1);
            }
        }
// Settings to use Paste
// Endpoints are calculated
        public void SetInitialConfiguration()
        {
            if (from == null || to == null) {
                return;
            }
            AlfaRectanglePort fromPort = AlfaRectanglePort.None;
            AlfaRectanglePort toPort = AlfaRectanglePort.None;
            LinkShape.GetConnectionPorts(ref fromPort, ref toPort);
            AlfaDPoint fp = from.GetPortPoint(fromPort);
            AlfaDPoint tp = to.GetPortPoint(toPort);
            Points.Add(fp);
            Points.Add(tp);
            AlfaDRect fromClip = from.OccupiedRectangle();
            AlfaDRect toClip = to.OccupiedRectangle();
            bool bCenter = owner.Attributes.CenterConnection;
            LinkShape.ExecuteReconfiguration(ref fromClip, fromPort, ref toClip, toPort, bCenter);
        }
        /// <summary>
        /// Reroutes the link and records the change for undo. The shape has already changed by the
        /// time the command is added, so the command is registered but not executed.
        /// </summary>
        public void ReconfigureLink()
        {
            if (state == null) {
                return;
            }
            if (!owner.Attributes.StraitConnection) {
                return;
            }
            if (LinkShape.Points.Count < 2) {
                return;
            }

            if (from == null || to == null) {
                return;
            }
            // A clone is needed because the route is rewritten in place, and the command must keep
            // the earlier coordinates.
            AlfaDPointArray oldPoints = (AlfaDPointArray)LinkShape.Points.Clone();
            ReconfigureLinkInternal();
            AlfaDiagramCommandLinePosition linePosition = new AlfaDiagramCommandLinePosition(this.Owner, this, oldPoints, LinkShape.Points);
            owner.UndoManager.AddCommand(linePosition);
        }
        /// <summary>
        /// Repeats the guards of ReconfigureLink so it can be called directly without an undo
        /// record. The sides are taken from where the current end points touch each node's
        /// rectangle, and the shape is then rerouted and the ports updated.
        /// </summary>
        protected void ReconfigureLinkInternal()
        {
            if (state == null) {
                return;
            }
            if (!owner.Attributes.StraitConnection) {
                return;
            }
            if (LinkShape.Points.Count < 2) {
                return;
            }

            if (from == null || to == null) {
                return;
            }
            AlfaRectanglePort fromPort = AlfaRectanglePort.None;
            AlfaRectanglePort toPort = AlfaRectanglePort.None;
            Modified = true;
            AlfaDiagramObject objFrom = from;
            AlfaDiagramObject objTo = to;
            AlfaDPoint pFrom = LinkShape.GetStartPoint(false);
            AlfaDPoint pTo = LinkShape.GetEndPoint(false);
            AlfaDRect rectFrom = AlfaDRect.Empty;
            AlfaDRect rectTo = AlfaDRect.Empty;
            if (objFrom != null) {
                rectFrom = objFrom.OccupiedRectangle();
                fromPort = objFrom.GetRectanglePort(pFrom);
            }
            if (objTo != null) {
                rectTo = objTo.OccupiedRectangle();
                toPort = objTo.GetRectanglePort(pTo);
            }
            // On a self-loop whose two ends use the same side, the end moves one side clockwise:
            // Top→Right→Bottom→Left→Top. For example, Top/Top becomes Top/Right, so the loop
            // leaves and enters on different sides.
            if (from == to)
            {
                switch (fromPort)
                {
                    case AlfaRectanglePort.Top:
                        if (toPort == AlfaRectanglePort.Top) { toPort = AlfaRectanglePort.Right; }
                        break;
                    case AlfaRectanglePort.Right:
                        if (toPort == AlfaRectanglePort.Right) { toPort = AlfaRectanglePort.Bottom; }
                        break;
                    case AlfaRectanglePort.Bottom:
                        if (toPort == AlfaRectanglePort.Bottom) { toPort = AlfaRectanglePort.Left; }
                        break;
                    case AlfaRectanglePort.Left:
                        if (toPort == AlfaRectanglePort.Left) { toPort = AlfaRectanglePort.Top; }
                        break;
                }
            }
            bool bCenter = owner.Attributes.CenterConnection;
            LinkShape.ExecuteReconfiguration(ref rectFrom, fromPort, ref rectTo, toPort, bCenter);
            UpdatePortLocations();
        }
        public void PlaceImage()
        {
        }
        public void StartUpdateRectangles(AlfaDRectArray rects)
        {
            LinkShape.StartUpdateRectangles(rects);
        }
        public void EndUpdateRectangles(AlfaDRectArray rects)
        {
            LinkShape.EndUpdateRectangles(rects);
        }
        /// <summary>
        /// Copies each existing node's shape into the link shape. A null end leaves the shape's
        /// previous value in place. The node shapes must be AlfaDiagramNodeShape, or the cast
        /// throws.
        /// </summary>
        internal void SetShapeConnections()
        {
            if (from != null) {
                LinkShape.From = (AlfaDiagramNodeShape)from.Shape;
            }
            if (to != null) {
                LinkShape.To = (AlfaDiagramNodeShape)to.Shape;
            }
        }
        /// <summary>
        /// Creates the array on first use with a capacity of three, then sets the text for the
        /// position.
        /// </summary>
        public void SetDecoration(AlfaDecorationPosition aPosition, string aText)
        {
            if (decorations == null) {
                decorations = new LinkDecorationArray(3);
            }
            decorations.SetDecoration(aPosition, aText);
        }
        public void SetDecoration(LinkDecoration aDec)
        {
            if (decorations == null) {
                decorations = new LinkDecorationArray(3);
            }
            decorations.SetDecoration(aDec);
        }
        /// <summary>
        /// Builds the full list only to test whether it is empty.
        /// </summary>
        public bool HasSimilarLinks(bool bExact, bool bNonExact)
        {
            return (GetSimilarLinks(bExact, bNonExact).Count > 0);
        }
        /// <summary>
        /// Gives every non-exact twin this link's route, all inside one undo group. Twins are links
        /// with the same ends but different points or arrows. A twin that comes later in the object
        /// order moves to this link's index, and its text boxes are realigned. Its old area is
        /// recorded for repaint before the change.
        /// </summary>
        public void CollapseSimilarLinks()
        {
            AlfaDiagramLinkArray similarLinks = GetSimilarLinks(false, true);
            if (similarLinks.Count == 0) {
                return;
            }
            int linkIndex = ObjectIndex;
            owner.UndoManager.StartGroup();
            for (int i = 0; i < similarLinks.Count; i++) {
                AlfaDiagramLink link = similarLinks[i];
                link.UpdateRectangles(state.BackRectangles);
                AlfaDiagramCommand command = new AlfaDiagramCommandLinePosition(this.Owner, link, link.Points, this.Points);
                owner.UndoManager.AddCommand(command);
                command.Execute();
                if (link.ObjectIndex > linkIndex) {
                    link.MoveToIndex(linkIndex, true);
                }
                link.MoveTextBoxes(-1);
            }
            owner.UndoManager.CloseGroup();
        }
        /// <summary>
        /// Fans out the exact duplicates of this link so they no longer overlap, shifting each one
        /// 2 units further than the one before. Each duplicate gets its own undoable command, with
        /// no undo group. The start shift runs perpendicular to the first segment and points toward
        /// the farther edge of the source rectangle. For a start at (100,50) on a vertical segment
        /// in a rectangle spanning 60..110, 10 &lt; 40 gives -2, so the duplicates start at
        /// (98,50), (96,50) and so on.
        /// </summary>
        public void ExpandSimilarLinks()
        {
            AlfaDiagramLinkArray similarLinks = GetSimilarLinks(true, false);
            int count = similarLinks.Count;
            if (count == 0) {
                return;
            }

            // A Left of double.MinValue marks a missing end node. The containment checks are then
            // skipped and the shift is always applied.
            AlfaDRect upperRect = new AlfaDRect(double.MinValue, double.MinValue, 0, 0);
            if (from != null) {
                upperRect = from.OccupiedRectangle();
            }
            AlfaDRect lowerRect = new AlfaDRect(double.MinValue, double.MinValue, 0, 0);
            if (to != null) {
                lowerRect = to.OccupiedRectangle();
            }
            AlfaDPoint startPoint = Points[0];
            AlfaDPoint endPoint = Points[Points.Count - 1];
            bool is_straight = LinkShape.IsStraight();

            // Spacing between fanned duplicates. fromSize carries the same signed step for the
            // inner points.
            int delta = 2;
            Size fromSize = new Size(delta, delta);

            int verShift = 0;
            int horShift = 0;
            int startStep = 0;
            bool bStartSwitch = false;
            int endVerShift = 0;
            int endHorShift = 0;
            int endStep = 0;
            bool bEndSwitch = false;
            // On a straight route, a vertical first segment (same X) shifts horizontally and a
            // horizontal one shifts vertically. A diagonal segment gets no shift. On other routes
            // only a horizontal shift is used.
            if (is_straight) {
                if (startPoint.X == Points[1].X) {
                    horShift = delta;
                    if (upperRect.Left != double.MinValue) {
                        if (upperRect.Right - startPoint.X < startPoint.X - upperRect.Left) {
                            horShift = -horShift;
                            fromSize.Width = -fromSize.Width;
                        }
                    }
                }
                if (startPoint.Y == Points[1].Y) {
                    verShift = delta;
                    if (upperRect.Left != double.MinValue) {
                        if (upperRect.Bottom - startPoint.Y < startPoint.Y - upperRect.Top) {
                            verShift = -verShift;
                            // The inner-point height is negated together with verShift, so the
                            // inner points move the same way as the start point.
                            fromSize.Height = -fromSize.Height;
                        }
                    }
                }
                // The end shift copies the signed inner-point step, so the last segment moves
                // together with the inner points.
                if (endPoint.X == Points[Points.Count - 2].X) {
                    endHorShift = fromSize.Width;
                }
                if (endPoint.Y == Points[Points.Count - 2].Y) {
                    endVerShift = fromSize.Height;
                }
            } else {
                horShift = delta;
                if (upperRect.Left != double.MinValue) {
                    if (upperRect.Right - startPoint.X < startPoint.X - upperRect.Left) {
                        horShift = -horShift;
                        fromSize.Width = -fromSize.Width;
                    }
                }
                endHorShift = fromSize.Width;
            }

            for (int i = 0; i < count; i++) {
                AlfaDiagramLink link = similarLinks[i];
                AlfaDPointArray arr = new AlfaDPointArray(Points.Count);
                AlfaDPoint pt = new AlfaDPoint(startPoint);
                AlfaDPoint prev = new AlfaDPoint(startPoint);
                // Candidate start for this duplicate: the start point shifted by (step + 1) units
                // of the current direction.
                prev.Offset(horShift * (startStep + 1), verShift * (startStep + 1));
                if (upperRect.Left != double.MinValue) {
                    // The first time a candidate leaves the source rectangle, the direction flips
                    // and the step restarts. The flipped candidate is used only if the original
                    // start lies inside the rectangle. After that first flip, any candidate
                    // outside leaves pt at the unshifted start.
                    if (!upperRect.Contains(prev)) {
                        if (!bStartSwitch) {
                            bStartSwitch = true;
                            horShift = -horShift;
                            verShift = -verShift;
                            fromSize.Width = -fromSize.Width;
                            fromSize.Height = -fromSize.Height;
                            startStep = 0;
                            prev = new AlfaDPoint(startPoint);
                            prev.Offset(horShift * (startStep + 1), verShift * (startStep + 1));
                            if (upperRect.Contains(pt)) {
                                pt = prev;
                            }
                        }
                    } else {
                        pt = prev;
                    }
                } else {
                    pt = prev;
                }
                arr.Add(pt);
                // Inner points shift by the same multiple as this duplicate's start. startStep is
                // only incremented after they are done.
                for (int j = 1; j < Points.Count - 1; j++) {
                    prev = Points[j];
                    prev.Offset(fromSize.Width * (startStep + 1), fromSize.Height * (startStep + 1));
                    arr.Add(prev);
                }
                startStep++;
//Last segment
                AlfaDPoint endPt = new AlfaDPoint(endPoint);
                AlfaDPoint prev2 = new AlfaDPoint(endPoint);
                prev2.Offset(endHorShift * (endStep + 1), endVerShift * (endStep + 1));
                // Same one-time flip rule as the start, applied to the target rectangle.
                if (lowerRect.Left != double.MinValue) {
                    if (!lowerRect.Contains(prev2)) {
                        if (!bEndSwitch) {
                            bEndSwitch = true;
                            endHorShift = -endHorShift;
                            endVerShift = -endVerShift;
                            endStep = 0;
                            prev2 = new AlfaDPoint(endPoint);
                            prev2.Offset(endHorShift * (endStep + 1), endVerShift * (endStep + 1));
                            if (lowerRect.Contains(endPt)) {
                                endPt = prev2;
                            }
                        }
                    } else {
                        endPt = prev2;
                    }
                } else {
                    endPt = prev2;
                }
                endStep++;
                arr.Add(endPt);

                AlfaDiagramCommand command = new AlfaDiagramCommandLinePosition(this.Owner, link, link.Points, arr);
                owner.UndoManager.AddCommand(command);
                command.Execute();
                link.UpdateRectangles(state.BackRectangles);
            }
        }
        /// <summary>
        /// Same-end candidates come from from.Outputs, or from to.Inputs when there is no source. A
        /// link is exact when its Points equal this link's and both arrows are equal. bExact
        /// collects the exact ones and bNonExact the rest, so passing true for both returns every
        /// link that shares both ends.
        /// </summary>
        public AlfaDiagramLinkArray GetSimilarLinks(bool bExact, bool bNonExact)
        {
            AlfaDiagramLinkArray similarLinks = new AlfaDiagramLinkArray();
            AlfaDiagramLinkArray links = null;
            if (from != null) {
                links = from.Outputs;
            }
            if (links == null && to != null) {
                links = to.Inputs;
            }
            if (links != null) {
                for (int i = 0; i < links.Count; i++) {
                    AlfaDiagramLink link = links[i];
                    if (link != this && link.From == From && link.To == To) {
                        bool bNorm = this.Points.Equals(link.Points);
                        if (bNorm) {
                            bNorm = StartArrow.Equals(link.StartArrow) && EndArrow.Equals(link.EndArrow);
                        }
                        if (bExact && bNorm || bNonExact && !bNorm) {
                            similarLinks.Add(link);
                        }
                    }
                }
            }
            return (similarLinks);
        }
        public AlfaDiagramTextBox GetDecorationTextBox(AlfaDecorationPosition aPosition)
        {
            // Decoration text boxes are looked up by an id equal to the integer value of the
            // position.
            return (attachedBoxes.FindById((int)aPosition));
        }
        public bool HasUserDefinedTextBox()
        {
            // True when a text box exists under the UserDefined decoration position.
            return (GetDecorationTextBox(AlfaDecorationPosition.UserDefined) != null);
        }
    }
}
