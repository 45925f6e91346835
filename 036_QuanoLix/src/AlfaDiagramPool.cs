/*
 * Pool diagram element built on the aggregate element, whose shape holds a title, lane text and a
 * list of table columns; most properties forward straight to that shape. Dragging a grid line runs
 * in order: SetOpObject stores the line's PoolGridActionInfo, Resize clamps the mouse point into
 * opPoint, GetPoolLinePointsForGdiOp gives the moved line for drawing, and EndResize turns the
 * offset into an undoable property change. Rescan and CalculateShape refresh the title and column
 * texts from a source item through the owner's TranslateMM.
 */
using System;
using System.Drawing;

namespace QuanoLix
{
    public class AlfaDiagramPool : AlfaDiagramAggregate
    {
        /// <summary>
        /// Null when SetOpObject received anything other than a PoolGridActionInfo; then Resize and
        /// EndResize fall back to the base class and GetPoolLinePointsForGdiOp returns null.
        /// </summary>
        protected PoolGridActionInfo opElement = null;

        /// <summary>
        /// Creation action.
        /// </summary>
        public static new AlfaDiagramObjectCreateAction CreateAction
        {
            // Each get builds a new action, so callers never share one instance.
            get
            {
                return new AlfaDiagramObjectCreateAction(
                    "Resources.Pool.bmp",
                    "Resources.Pool.cur", "Pool");
            }
        }

        /// <summary>
        /// These hide the aggregate's static members; the ObjectName and ObjectNameShort overrides
        /// return them, so a pool reports "Pool" and "POOL" even through a base-type reference.
        /// </summary>
        public static new string Name { get { return "Pool"; } }
        public static new string ShortName { get { return "POOL"; } }
        /// <summary>
        /// Clamped drag position: written by Resize, then read by GetPoolLinePointsForGdiOp and
        /// EndResize.
        /// </summary>
        protected AlfaDPoint opPoint = AlfaDPoint.Empty;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public AlfaDiagramPool()
            : base()
        {
        }

        /// <summary>
        /// The name of type of the diagram element.
        /// </summary>
        public override string ObjectName { get { return Name; } }

        /// <summary>
        /// The short name of type of the diagram element.
        /// </summary>
        public override string ObjectNameShort { get { return ShortName; } }

        /// <summary>
        /// Background color for the pool title.
        /// </summary>
        public Color TitleColor
        {
            // Has no storage of its own; the PoolShape cast throws if shape is not an
            // AlfaDiagramPoolShape.
            set { PoolShape.TitleColor = value; }
            get { return PoolShape.TitleColor; }
        }

        /// <summary>
        /// EndResize compares this with "Bottom" and "Right" to decide whether to negate the drag
        /// offset.
        /// </summary>
        public string TitlePosition
        {
            set { PoolShape.TitlePosition = value; }
            get { return PoolShape.TitlePosition; }
        }

        /// <summary>
        /// Access to the text attributes of the lanes.
        /// </summary>
        public TextAttributes LaneTextAttr { get { return PoolShape.LaneTextAttr; } }

        /// <summary>
        /// Height of the pool title.
        /// </summary>
        public int PoolTextHeight
        {
            get { return PoolShape.PoolTextHeight; }
            set { PoolShape.PoolTextHeight = value; }
        }

        /// <summary>
        /// Height of the lane title.
        /// </summary>
        public int LaneTextHeight
        {
            get { return PoolShape.LaneTextHeight; }
            set { PoolShape.LaneTextHeight = value; }
        }

        /// <summary>
        /// Width of the column borders.
        /// </summary>
        public int GridPenWidth
        {
            get { return PoolShape.GridPenWidth; }
            set { PoolShape.GridPenWidth = value; }
        }

        /// <summary>
        /// Style of the column borders.
        /// </summary>
        public System.Drawing.Drawing2D.DashStyle GridPenStyle
        {
            get { return PoolShape.GridPenStyle; }
            set { PoolShape.GridPenStyle = value; }
        }

        /// <summary>
        /// Columns with properties.
        /// </summary>
        public System.Collections.ArrayList Columns
        {
            get { return PoolShape.Columns; }
        }

        /// <summary>
        /// Columns for the designer.
        /// </summary>
        public System.Collections.ArrayList DesignColumns
        {
            get
            {
                // Returns a new list, so adding or removing entries in it does not touch the
                // shape; the column objects themselves are the same references.
                System.Collections.ArrayList list = new System.Collections.ArrayList(PoolShape.Columns.Count);
                for (int i = 0; i < PoolShape.Columns.Count; i++)
                    list.Add(PoolShape.Columns[i]);
                return list;
            }
            set
            {
                // Refills the existing list rather than replacing it, so references obtained
                // through Columns see the new contents; a null value throws at value.Count.
                PoolShape.Columns.Clear();
                for (int i = 0; i < value.Count; i++)
                    PoolShape.Columns.Add(value[i]);
            }
        }

        /// <summary>
        /// Name prefix for designer objects.
        /// </summary>
        /// <returns>Prefix for designer objects.</returns>
        public override string GetDesignNamePrefix()
        {
            return "Pool";
        }

        /// <summary>
        /// The descriptor of the element.
        /// </summary>
        /// <returns>Descriptor.</returns>
        public override string GetObjectDescriptor()
        {
            return GetDescriptorTypeString("AlfaDiagramPoolDescriptor");
        }

        /// <summary>
        /// The descriptor of the element for Designer.
        /// </summary>
        /// <returns>Descriptor.</returns>
        public override string GetDesignObjectDescriptor()
        {
            return GetDescriptorTypeString("AlfaDesignDiagramPoolDescriptor");
        }

        protected AlfaDiagramPoolShape PoolShape
        {
            get { return (AlfaDiagramPoolShape)shape; }
        }

        protected override AlfaDiagramObjectShape CreateShape()
        {
            return new AlfaDiagramPoolShape();
        }

        /// <summary>
        /// Contains point implementation.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>True if the point is in the element.</returns>
        public override bool Contains(AlfaDPoint point)
        {
            // Unlike the aggregate base, which tests shape.IsBorderPoint, this tests
            // shape.Contains.
            return shape.Contains(point, true);
        }

        /// <summary>
        /// Setting the operation object.
        /// </summary>
        /// <param name="anObj">The operation object.</param>
        public override void SetOpObject(object anObj)
        {
            // The as cast turns any other type into null, which switches grid dragging off.
            opElement = anObj as PoolGridActionInfo;
        }

        /// <summary>
        /// Start resizing the object.
        /// </summary>
        /// <param name="anAction">New action.</param>
        /// <param name="point">Mouse point.</param>
        public override void StartResize(AlfaDiagramObjectAction anAction, AlfaDPoint point)
        {
            base.StartResize(anAction, point);
        }

        public override void Resize(AlfaDPoint point, bool bShiftKey)
        {
            // A row drag clamps only Y, for example MinPosition 100, MaxPosition 300 and mouse Y
            // 350 give opPoint.Y 300.
            if (action == StandardDiagramObjectActions.MoveRow && opElement != null)
            {
                opPoint = point;
                if (opPoint.Y < opElement.MinPosition)
                    opPoint.Y = opElement.MinPosition;
                else if (opPoint.Y > opElement.MaxPosition)
                    opPoint.Y = opElement.MaxPosition;
            }
            else if (action == StandardDiagramObjectActions.MoveColumn && opElement != null)
            {
                // A column drag clamps only X, between the same bounds.
                opPoint = point;
                if (opPoint.X < opElement.MinPosition)
                    opPoint.X = opElement.MinPosition;
                else if (opPoint.X > opElement.MaxPosition)
                    opPoint.X = opElement.MaxPosition;
            }
            else
                base.Resize(point, bShiftKey);
        }

        public override void EndResize()
        {
            if (opElement != null)
            {
                if (action == StandardDiagramObjectActions.MoveRow || action == StandardDiagramObjectActions.MoveColumn)
                {
                    // Guards against a second EndResize for the same drag, which would add a
                    // second undo command.
                    if (actionComplete) return;
                    actionComplete = true;
                    double dwOffset = double.MinValue;
                    if (action == StandardDiagramObjectActions.MoveRow)
                    {
                        // The offset is the clamped position minus the line's original position.
                        // With the title at the bottom it is negated, so dragging the line
                        // downward lowers the height.
                        dwOffset = opPoint.Y - opElement.From.Y;
                        if (TitlePosition == "Bottom")
                            dwOffset = -dwOffset;
                    }
                    else
                    {
                        dwOffset = opPoint.X - opElement.From.X;
                        if (TitlePosition == "Right")
                            dwOffset = -dwOffset;
                    }

                    AlfaDiagramPropertyInfo pi = null;
                    int nVal = 0;

                    // Example for -2: PoolTextHeight 30, From.Y 130 and opPoint.Y 145 give an
                    // offset of 15 and a target of 45.
                    switch (opElement.ItemIndex)
                    {
                        case -2: // pool title border
                            pi = new AlfaDiagramPropertyInfo(this, "PoolTextHeight");
                            nVal = PoolShape.PoolTextHeight;
                            pi.SourceValue = nVal;
                            // The cast truncates toward zero, so 15.7 adds 15 and -15.7 adds -15.
                            nVal += (int)dwOffset;
                            pi.TargetValue = nVal;
                            break;
                        case -3: // lane title border
                            pi = new AlfaDiagramPropertyInfo(this, "LaneTextHeight");
                            nVal = PoolShape.LaneTextHeight;
                            pi.SourceValue = nVal;
                            nVal += (int)dwOffset;
                            pi.TargetValue = nVal;
                            break;
                        default:
                            // Non-negative indexes address a column, and that column's Width gets
                            // the same source-plus-offset treatment.
                            if (opElement.ItemIndex >= 0 && opElement.ItemIndex < PoolShape.Columns.Count)
                            {
                                AlfaDiagramTableColumn column = (AlfaDiagramTableColumn)PoolShape.Columns[opElement.ItemIndex];
                                pi = new AlfaDiagramPropertyInfo(column, "Width");
                                nVal = column.Width;
                                pi.SourceValue = nVal;
                                nVal += (int)dwOffset;
                                pi.TargetValue = nVal;
                            }
                            break;
                    }

                    // The new value is applied by a command registered with the owner's
                    // UndoManager and then executed, not by setting the property directly. The
                    // return skips base.EndResize for grid drags.
                    AlfaDiagramCommandModifyProperty cmd = new AlfaDiagramCommandModifyProperty(owner, this, pi);
                    owner.UndoManager.AddCommand(cmd);
                    cmd.Execute();
                    return;
                }
            }
            // Reached for other actions, or when no grid line was picked.
            base.EndResize();
        }

        /// <summary>
        /// Get two points from the pool line.
        /// </summary>
        /// <returns>Two points: Begin end End.</returns>
        public AlfaDPoint[] GetPoolLinePointsForGdiOp()
        {
            // Returns null unless a row or column drag is active.
            if (opElement != null)
            {
                if (action == StandardDiagramObjectActions.MoveRow || action == StandardDiagramObjectActions.MoveColumn)
                {
                    AlfaDPoint p1 = opElement.From;
                    AlfaDPoint p2 = opElement.To;
                    if (action == StandardDiagramObjectActions.MoveRow)
                    {
                        // Example column drag: From (50,0), To (50,200) and opPoint.X 80 give
                        // (80,0) and (80,200).
                        p1.Y = opPoint.Y;
                        p2.Y = opPoint.Y;
                    }
                    else
                    {
                        p1.X = opPoint.X;
                        p2.X = opPoint.X;
                    }
                    return new AlfaDPoint[] { p1, p2 };
                }
            }
            return null;
        }

        public override void Rescan()
        {
            // Without an owner or Source nothing changes. Otherwise NonEmptySource is set even
            // when FindSourceItem returns null, in which case no shape is calculated.
            if (owner == null || string.IsNullOrEmpty(Source))
                return;

            SetStateFlags(AlfaDiagramObjectState.NonEmptySource, true);
            AlfaDiagram src = owner.FindSourceItem(Source);
            src?.CalculateSingleShape(this, Shape);
        }

        /// <summary>
        /// Calculate the object shape from the semantic one.
        /// </summary>
        /// <param name="semObj">The semantic diagram object.</param>
        /// <param name="shapeCopy">Shape copy.</param>
        /// <returns>The result of the calculation operation.</returns>
        public override bool CalculateShape(AlfaDiagramObject semObj, AlfaDiagramObjectShape shapeCopy)
        {
            // Shapes that are not pool shapes take the base calculation.
            if (shapeCopy is AlfaDiagramPoolShape == false)
                return base.CalculateShape(semObj, shapeCopy);

            // For userdictionaries.
            if (owner == null)
                return true;

            // This local shadows the shape field: it is the copy being filled, while PoolShape is
            // this object's own shape.
            var shape = shapeCopy as AlfaDiagramPoolShape;
            bool isShapeModified = false;

            // Text is assigned only when it differs, so isShapeModified reflects real changes.
            string text = owner.TranslateMM(originalContent);
            if (shape.Text != text)
            {
                shape.Text = text;
                isShapeModified = true;
            }

            // Columns.
            for (var i = 0; i < PoolShape.Columns.Count && i < shape.Columns.Count; i++)
            {
                // The loop stops at the shorter of the two column lists, leaving any extra columns
                // in either list untouched.
                var thisColumn = PoolShape.Columns[i] as AlfaDiagramTableColumn;
                var shapeColumn = shape.Columns[i] as AlfaDiagramTableColumn;
                text = owner.TranslateMM(thisColumn.Text);
                if (shapeColumn.Text != text)
                {
                    shapeColumn.Text = text;
                    isShapeModified = true;
                }
            }

            // Add history item.
            if (isShapeModified && semObj.Owner != null && semObj.Owner.TrackUserItemProperties)
            {
                // The history item is recorded only when some text changed and the semantic owner
                // tracks user item properties. It is added to the undo list but not executed,
                // because the copy is already updated.
                var cmd = new AlfaDiagramCommandUserItemProperty(semObj.Owner, semObj, "Pool");
                semObj.Owner.UndoManager.AddCommand(cmd);
            }

            // Pool shapes always report success, including when owner is null.
            return true;
        }
    }
}
