/*
 * Draws the diagram grid and the selection markers, keeps the selection and the current action in
 * step with the pointer and the toolbox, commits moves of selected objects, and feeds the property
 * grid. Selection changes are AlfaDiagramCommandSelect objects that are added to
 * diagram.UndoManager and then executed. StartGroup and CloseGroup wrap several of them when they
 * must undo as one step. The shared state object holds Selected, Current, ExecutedAction,
 * EnabledAction and ActionType, which the hit-testing methods read and set and which decide the
 * cursor. After a selection change the property grid is rebuilt from a descriptor, and edits made
 * in it come back through OnMemberChanged as undo commands, followed by rescans, layout and a
 * repaint.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

using QuanoLix;
using PrideRen;
using Support = BellaTra;
using Core = AlfaCore;

namespace AlfaDesign
{
    /// <summary>
    /// A panel containing a diagram of the objects
    /// </summary>
    public partial class AlfaDiagramControl: System.Windows.Forms.Panel, IPresentationPanel
    {
        /// <summary>
        /// Fills a clipping rectangle with a grid dots
        /// </summary>
        private void DrawGrid(System.Drawing.Rectangle clipRect)
        {
            // Nothing is drawn unless the main diagram's attributes enable the grid.
            if (!mainDiagram.Attributes.DrawGrid)
                return;

            double gridX = this.mainDiagram.Attributes.GridX;
            double gridY = this.mainDiagram.Attributes.GridY;
            // The integer spacings step the drawing loops, so a fractional spacing is truncated
            // there: a GridX of 12.5 steps by 12, while the snapping below uses 12.5.
            int gridXInt = (int)this.mainDiagram.Attributes.GridX;
            int gridYInt = (int)this.mainDiagram.Attributes.GridY;
            AlfaDSize gridSize = new AlfaDSize(gridX, gridY);
            state.ToDevSize(gridSize);
            // The device clip rectangle is converted to logical units and its edges are snapped
            // outward to grid multiples. With GridX 10, Left 23 becomes Floor(2.3)*10 = 20 and
            // Right 57 becomes Ceiling(5.7)*10 = 60.
            AlfaDRect logRect = state.ToLogRect(clipRect);
            logRect.Left = System.Math.Floor(logRect.Left / gridX) * gridX;
            logRect.Top = System.Math.Floor(logRect.Top / gridY) * gridY;
            logRect.Right = System.Math.Ceiling(logRect.Right / gridX) * gridX;
            logRect.Bottom = System.Math.Ceiling(logRect.Bottom / gridY) * gridY;
            // The snapped rectangle is combined with GetDiagramLogRect() through AlfaDRect's &
            // operator. The result then serves both as an integer Rectangle for the loop bounds
            // and as a device rectangle for the line ends.
            logRect &= GetDiagramLogRect();
            Rectangle logRectInt = logRect;
            Rectangle devRect = state.ToDevRect(logRect);

            // When GridMode is false, a dot is drawn at each grid intersection and the method
            // returns; otherwise dotted gray lines are drawn.
            if (!this.mainDiagram.Attributes.GridMode)
            {
                // A line one pixel long drawn with a 1-on, 1-off custom dash marks each
                // intersection. The pen is disposed before returning.
                System.Drawing.Pen dotsPen = new Pen(Color.Black, 1.0f);
                dotsPen.DashStyle = DashStyle.Custom;
                dotsPen.DashPattern = new float[] { 1.0f, 1.0f };
                Point point = new Point(0, 0);
                Point ptDev;
                // Columns form the outer loop and rows the inner, both including the snapped right
                // and bottom edges; with the 20..60 example and spacing 10, x takes 20, 30, 40, 50
                // and 60.
                for (int x = logRectInt.Left; x <= logRectInt.Right; x += gridXInt)
                    for (int y = logRectInt.Top; y <= logRectInt.Bottom; y += gridYInt)
                    {
                        point.X = x; point.Y = y;
                        ptDev = state.ToDevPoint(point);
                        state.Graphics.DrawLine(dotsPen, ptDev.X, ptDev.Y, ptDev.X, ptDev.Y + 1);
                    }
                dotsPen.Dispose();
                return;
            }

            System.Drawing.Pen dashPen = new Pen(Color.Gray, 1.0f);
            dashPen.DashStyle = DashStyle.Dot;
            Point pointX = new Point(0, 0);
            // Lines start one spacing past the left or top edge and run up to one unit past the
            // right or bottom edge. With Left 20, Right 60 and spacing 10, vertical lines fall at
            // 30, 40, 50 and 60, each spanning devRect from top to bottom.
            for (int x = logRectInt.Left + gridXInt; x <= logRectInt.Right +1; x += gridXInt)
            {
                pointX.X = x;
                Point ptDevX = state.ToDevPoint(pointX);
                state.Graphics.DrawLine(dashPen, ptDevX.X, devRect.Top, ptDevX.X, devRect.Bottom);
            }

            // pointX is reused here; its X keeps the last value from the previous loop, but only
            // the converted Y is used for the horizontal lines.
            for (int y = logRectInt.Top + gridYInt; y <= logRectInt.Bottom +1; y += gridYInt)
            {
                pointX.Y = y;
                Point ptDevX = state.ToDevPoint(pointX);
                state.Graphics.DrawLine(dashPen, devRect.Left, ptDevX.Y, devRect.Right, ptDevX.Y);
            }
            dashPen.Dispose();
        }

        /// <summary>
        /// Draws the markers of each selected object inside one
        /// StartGdiOperations/StopGdiOperations pair, and does nothing when drawMarkers is off.
        /// Selection changes call it while Selected still holds the old objects and again after the
        /// change, as SelectItem does.
        /// </summary>
        private void DrawMarkers()
        {
            if (!drawMarkers)
                return;
            StartGdiOperations();
            for (int i = 0; i < state.Selected.Count; i++)
                ObjectDrawMarkers(state.Selected[i]);
            StopGdiOperations();
        }

        private void DisplayZoomSize()
        {
            // The zoom percentage is left-aligned in four characters, so a zoom of 75 shows as "75
            // %".
            string zoomSizeMsg = string.Format("{0,-4}%", zoomState.ZoomSize);
            diagramRTE.DesignManager.SetStatusString4(zoomSizeMsg);
        }

        private void DisplayPosition(AlfaDPoint point)
        {
            // The logical point is converted to an integer Point by an explicit cast before
            // formatting, and each coordinate is left-aligned in five characters.
            Point pt = (Point)point;
            string posMsg = string.Format("X: {0,-5} Y: {1,-5}", pt.X, pt.Y);
            diagramRTE.DesignManager.SetStatusString3(posMsg);
        }

        private void DisplayPositionMessage(string msg)
        {
            diagramRTE.DesignManager.SetStatusString3(msg);
        }

        private void DisplaySelectRectangleMessage()
        {
            // selectRect is converted to an integer Rectangle, and its position and size go to the
            // same status slot as the pointer position.
            Rectangle rc = selectRect;
            string posMsg = string.Format("X: {0,-5} Y: {1,-5}", rc.Left, rc.Top);
            string sizeMsg = string.Format(" W: {0,-5} H: {1,-5}", rc.Width, rc.Height);
            DisplayPositionMessage(posMsg + sizeMsg);
        }

        /// <summary>
        /// Clears the whole selection as one undoable command and does nothing when the selection
        /// is empty. Markers are drawn before the command runs, while Selected still holds the old
        /// objects. Every selection change in this file registers its command with the undo manager
        /// before calling Execute.
        /// </summary>
        protected void DeselectItems()
        {
            if (state.Selected.Count > 0)
            {
                DrawMarkers();
                AlfaDiagramCommandSelect seCommand =
                    new AlfaDiagramCommandSelect(diagram, state.Selected, false);
                diagram.UndoManager.AddCommand(seCommand);
                seCommand.Execute();
                UpdatePropertyGrid();
            }
        }

        /// <summary>
        /// Deselects selected objects that are no longer Visible, using one undo command built from
        /// a backward scan of Selected. When none are hidden, nothing is recorded. Unlike
        /// DeselectItems, it neither draws markers nor refreshes the property grid.
        /// </summary>
        protected void CheckSelection()
        {
            AlfaDiagramObjectArray hiddenObjects = new AlfaDiagramObjectArray();
            for (int i = state.Selected.Count - 1; i >= 0; i--)
            {
                AlfaDiagramObject anObject = state.Selected[i];
                if (!anObject.Visible)
                    hiddenObjects.Add(anObject);
            }
            if (hiddenObjects.Count > 0)
            {
                AlfaDiagramCommandSelect seCommand =
                    new AlfaDiagramCommandSelect(diagram, hiddenObjects, false);
                diagram.UndoManager.AddCommand(seCommand);
                seCommand.Execute();
            }
        }

        /// <summary>
        /// Replaces the selection with one item inside a single undo group, so one undo restores
        /// the previous selection. The old selection is cleared even when the item is then refused,
        /// which leaves nothing selected. The result is true only when both IsValid(ForSelect) and
        /// diagram.OnSelecting accept the item.
        /// </summary>
        private bool SelectItem(AlfaDiagramObject item)
        {
            DrawMarkers();
            diagram.UndoManager.StartGroup();
            AlfaDiagramCommandSelect seCommand = null;

            if (state.Selected.Count > 0)
            {
                seCommand = new AlfaDiagramCommandSelect(diagram, state.Selected, false);
                diagram.UndoManager.AddCommand(seCommand);
                seCommand.Execute();
            }
            bool res = false;
            if (item.IsValid(AlfaDiagramObjectCheck.ForSelect) && diagram.OnSelecting(item))
            {
                seCommand = new AlfaDiagramCommandSelect(diagram, item, true);
                diagram.UndoManager.AddCommand(seCommand);
                seCommand.Execute();
                // Markers are drawn again, now for the newly selected item.
                DrawMarkers();
                res = true;
            }
            diagram.UndoManager.CloseGroup();
            UpdatePropertyGrid();
            return res;
        }

        /// <summary>
        /// Adds to the current selection each object for which Inside(rect) holds, provided it is
        /// not already selected, passes IsValid(ForSelect) and is accepted by diagram.OnSelecting.
        /// All of them go into one select command, so the whole pick undoes in one step. The
        /// property grid is refreshed even when nothing was added.
        /// </summary>
        protected void SelectItems(AlfaDRect rect)
        {
            AlfaDiagramObjectArray objectsSelected = new AlfaDiagramObjectArray();
            // The scan runs from the last object to the first, so objectsSelected lists them in
            // the reverse of diagram.Objects order.
            for (int i = diagram.Objects.Count - 1; i >= 0; i--)
            {
                AlfaDiagramObject aDiagramObject = diagram.Objects[i];
                if (aDiagramObject.Inside(rect))
                    if (state.Selected.IndexOf(aDiagramObject) == -1)
                        if (aDiagramObject.IsValid(AlfaDiagramObjectCheck.ForSelect))
                            if (diagram.OnSelecting(aDiagramObject))
                                objectsSelected.Add(aDiagramObject);
            }
            if (objectsSelected.Count > 0)
            {
                AlfaDiagramCommandSelect seCommand =
                    new AlfaDiagramCommandSelect(diagram, objectsSelected, true);
                diagram.UndoManager.AddCommand(seCommand);
                seCommand.Execute();
            }
            UpdatePropertyGrid();
        }

        /// <summary>
        /// This overload does the same for an explicit list, with no position test. Every element
        /// must be a TorlafenDiagramObject or the cast throws.
        /// </summary>
        protected void SelectItems(System.Collections.ArrayList items)
        {
            // Candidates are collected in reverse list order, and objects already in Selected are
            // skipped.
            AlfaDiagramObjectArray objectsSelected = new AlfaDiagramObjectArray();
            for (int i = items.Count - 1; i >= 0; --i)
            {
                AlfaDiagramObject aDiagramObject = (AlfaDiagramObject)items[i];
                    if (state.Selected.IndexOf(aDiagramObject) == -1)
                        if (aDiagramObject.IsValid(AlfaDiagramObjectCheck.ForSelect))
                            if (diagram.OnSelecting(aDiagramObject))
                                objectsSelected.Add(aDiagramObject);
            }
            if (objectsSelected.Count > 0)
            {
                AlfaDiagramCommandSelect seCommand =
                    new AlfaDiagramCommandSelect(diagram, objectsSelected, true);
                diagram.UndoManager.AddCommand(seCommand);
                seCommand.Execute();
            }
            UpdatePropertyGrid();
        }

        /// <summary>
        /// Chooses the enabled action for the pointer position, but only while the executed action
        /// is Select; any other executed action leaves the state untouched. Holding Ctrl forces
        /// Select. Otherwise, the first selected object that offers an action at the point becomes
        /// Current with that action. Failing that, the last visible object in diagram.Objects that
        /// contains the point gives MoveSelectedItems if it is selected and Select if not. Empty
        /// space gives Select.
        /// </summary>
        private void CheckEnabledAction(AlfaDPoint point)
        {
            if (state.ExecutedAction == StandardDiagramPositionActions.Select)
            {
                if ((ModifierKeys & Keys.Control) != 0)
                {
                    SetEnabledAction(StandardDiagramPositionActions.Select);
                    return;
                }
                for (int i = 0; i < state.Selected.Count; i++)
                {
                    AlfaDiagramObjectAction anAction = ObjectGetEnabledAction(state.Selected[i], point);
                    if (anAction != null)
                    {
                        state.Current = state.Selected[i];
                        SetEnabledAction(anAction);
                        return;
                    }
                }
                // Current is cleared here, so a hit on an object found by the scan below does not
                // make it Current; only the selected-object actions above set it.
                state.Current = null;
                for (int i = diagram.Objects.Count - 1; i >= 0; i--)
                {
                    AlfaDiagramObject aDiagramObject = diagram.Objects[i];
                    if (aDiagramObject.Visible && aDiagramObject.Contains(point))
                    {
                        if (state.Selected.IndexOf(aDiagramObject) != -1)
                            SetEnabledAction(StandardDiagramObjectActions.MoveSelectedItems);
                        else
                            SetEnabledAction(StandardDiagramPositionActions.Select);
                        return;
                    }
                }
                SetEnabledAction(StandardDiagramPositionActions.Select);
            }
        }

        /// <summary>
        /// The last visible object in diagram.Objects that contains the point becomes Current and
        /// the cursor becomes a hand. Over empty space, Current is null and the cursor is the
        /// arrow.
        /// </summary>
        private void CheckShowModeAction(AlfaDPoint point)
        {
            state.Current = null;
            for (int i = diagram.Objects.Count - 1; i >= 0; i--)
            {
                AlfaDiagramObject aDiagramObject = diagram.Objects[i];
                if (aDiagramObject.Visible)
                    if (aDiagramObject.Contains(point))
                    {
                        state.Current = aDiagramObject;
                        Cursor = System.Windows.Forms.Cursors.Hand;
                        return;
                    }
            }
            Cursor = System.Windows.Forms.Cursors.Arrow;
        }

         protected virtual void SetObjectDesignName(AlfaDiagramObject anObject)
        {
        }

        /// <summary>
        /// Both setters take the cursor from the action; the as cast gives null when the action's
        /// Cursor is not a Windows Forms Cursor.
        /// </summary>
        private void SetExecutedAction(AlfaDiagramObjectAction anAction)
        {
            state.ExecutedAction = anAction;
            Cursor = anAction.Cursor as Cursor;
        }

        private void SetEnabledAction(AlfaDiagramObjectAction anAction)
        {
            state.EnabledAction = anAction;
            Cursor = anAction.Cursor as Cursor;
        }

        /// <summary>
        /// Starts moving each selected object with the executed action and switches ActionType to
        /// Moving. With the Control key, markers and gray frames are drawn first, shapeChanged is
        /// set, and each object's reversible shape is drawn inside one GDI session. Without it,
        /// only StartMove runs and shapeChanged keeps its value, which decides whether
        /// EndMoveSelectedItems commits anything.
        /// </summary>
        private void PrepareMoveSelectedItems(AlfaDPoint point, bool bControlKey)
        {
            if (bControlKey)
            {
                DrawMarkers();
                for (int i = 0; i < state.Selected.Count; i++)
                    state.Selected[i].DrawGrayFrame();

                shapeChanged = true;
                StartGdiOperations();
                for (int i = 0; i < state.Selected.Count; i++)
                {
                    AlfaDiagramObject anObject = state.Selected[i];
                    anObject.StartMove(state.ExecutedAction);
                    ObjectDrawGdiReversableShape(anObject);
                }
                StopGdiOperations();
            }
            else
                for (int i = 0; i < state.Selected.Count; i++)
                    state.Selected[i].StartMove(state.ExecutedAction);

            // With exactly one selected object, the status bar shows that object's action message
            // when it is non-empty. An empty message, or several selected objects, shows the
            // pointer position instead.
            state.ActionType = AlfaDiagramActionType.Moving;
            if (state.Selected.Count == 1)
            {
                string msg = state.Selected[0].GetActionMessage(state.ExecutedAction);
                if (msg == "")
                    DisplayPosition(point);
                else
                    DisplayPositionMessage(msg);
            }
            else
                DisplayPosition(point);
        }

        /// <summary>
        /// Commits a move when shapeChanged is set; otherwise it only calls SetActionState(true) on
        /// each selected object. The offset is passed by reference to each ValidateMove and
        /// EndMove, so an adjustment made by one object is seen by the later objects and by the
        /// caller.
        /// </summary>
        private  void EndMoveSelectedItems(ref AlfaDSize offset)
        {
            AlfaDRectArray        rects = new AlfaDRectArray(4);
            AlfaDiagramObject     anObject;
            if (shapeChanged)
            {
                // The reversible shapes are drawn again while each object's rectangles are
                // collected before the move; old_rect is the union of these rectangles.
                StartGdiOperations();
                for (int i = 0; i < state.Selected.Count; i++)
                {
                    anObject = state.Selected[i];
                    anObject.UpdateRectangles(rects);
                    ObjectDrawGdiReversableShape(anObject);
                }
                StopGdiOperations();

                AlfaDRect old_rect = rects.UnionRectangle();
                rects.Clear();

                // Objects that reject the move get SetActionState(true) and are not moved; only
                // the objects in valids are moved.
                AlfaDiagramObjectArray valids = new AlfaDiagramObjectArray();
                for (int i = 0; i < state.Selected.Count; i++)
                {
                    anObject = state.Selected[i];
                    if (anObject.ValidateMove(ref offset))
                        valids.Add(anObject);
                    else
                        anObject.SetActionState(true);
                }

                // Everything up to CloseGroup, including the moves and the deselection below,
                // forms one undo step.
                diagram.UndoManager.StartGroup();
                // Non-link objects end their move first and links only afterwards, so each link is
                // ended after all moved non-link objects are in their new place. Each EndMove is
                // followed by UpdateRectangles, which adds the new bounds to rects.
                for (int i = 0; i < valids.Count; i++)
                {
                    anObject = valids[i];
                    if (!anObject.IsLink)
                    {
                        anObject.EndMove(ref offset); 
                        anObject.UpdateRectangles(rects);
                    }
                }
                for (int i = 0; i < valids.Count; i++)
                {
                    anObject = valids[i];
                    if (anObject.IsLink)
                    {
                        anObject.EndMove(ref offset);
                        anObject.UpdateRectangles(rects);
                    }
                }
                // The diagram is notified of the executed action for the whole Selected array,
                // including objects whose move was refused.
                diagram.OnArrayExecuted(this.state.Selected, state.ExecutedAction);

                // rects now holds only the new bounds, since it was cleared after old_rect was
                // taken. After MoveBackRectangles their union becomes new_rect, and rects is
                // refilled with just old_rect and new_rect for the repaint.
                state.MoveBackRectangles(rects);
                AlfaDRect new_rect = rects.UnionRectangle();
                rects.Clear();
                rects.Add(old_rect);
                rects.Add(new_rect);
                Modified = true;
                // Selected objects that are no longer valid for selection after the move are
                // deselected inside the same undo group, scanning Selected backwards.
                AlfaDiagramObjectArray inValids = new AlfaDiagramObjectArray();
                for (int i = state.Selected.Count - 1; i >= 0; i--)
                {
                    anObject = state.Selected[i];
                    if (!anObject.IsValid(AlfaDiagramObjectCheck.ForSelect))
                        inValids.Add(anObject);
                }
                if (inValids.Count > 0)
                {
                    AlfaDiagramCommandSelect seCommand =
                        new AlfaDiagramCommandSelect(diagram, inValids, false);
                    diagram.UndoManager.AddCommand(seCommand);
                    seCommand.Execute();
                }
                diagram.UndoManager.CloseGroup();
                UpdateDiagramWindow(rects);
            }
            else
                for (int i = 0; i < state.Selected.Count; i++)
                {
                    anObject = state.Selected[i];
                    anObject.SetActionState(true);
                }
        }

        /// <summary>
        /// A button with a null Tag is ignored. Otherwise its Tag becomes the selected toolbox
        /// object, the owning tool strip (if any) updates its selected button, and the matching
        /// action is applied.
        /// </summary>
        private void SetToolboxAction(Support.AlfaDesignToolButton aBtn)
        {
            if (aBtn.Tag != null)
            {
                selectedToolboxObject = aBtn.Tag;
                if (aBtn.Owner != null)
                    SetToolStripSelectedButton(aBtn.Owner);
                SetActionForSelectedToolboxObject();
            }
        }
        private void SetActionForSelectedToolboxObject()
        {
            if (selectedToolboxObject != null)
            {
                AlfaDiagramObjectAction newAction = null;
                // The toolbox object is either an action itself or a TorlafenButton whose Tag
                // holds the action. Anything else leaves the current action unchanged.
                if (selectedToolboxObject is AlfaDiagramObjectAction)
                {
                    newAction = (AlfaDiagramObjectAction)selectedToolboxObject;
                }
                if (selectedToolboxObject is AlfaButton)
                {
                    newAction = (AlfaDiagramObjectAction)((AlfaButton)selectedToolboxObject).Tag;
                }
                // Both the executed and the enabled action are set, and the cursor follows the new
                // action. An AlfaButton whose Tag is null leaves everything unchanged.
                if (newAction != null)
                {
                    state.ExecutedAction = newAction;
                    state.EnabledAction = state.ExecutedAction;
                    Cursor = newAction.Cursor as Cursor;
                }
            }
        }

        /// <summary>
        /// While ActionType is already Creating, only the enabled action is reset to the executed
        /// one. Otherwise ActionType becomes Creating and the executed action falls back to Select.
        /// Then either the locked toolbox object is applied again or the toolbox is reset to
        /// Select, and CheckEnabledAction recomputes the enabled action.
        /// </summary>
        private void GetToolboxAction(AlfaDPoint point)
        {
            if (state.ActionType == AlfaDiagramActionType.Creating)
            {
                state.EnabledAction = state.ExecutedAction;
                return;
            }
            state.ActionType = AlfaDiagramActionType.Creating;
            state.ExecutedAction = StandardDiagramPositionActions.Select;
            // With LockToolboxItem the selected toolbox action is restored, so the tool stays
            // active; CheckEnabledAction then acts only if that action is Select.
            if (mainDiagram.Attributes.LockToolboxItem)
            {
                SetActionForSelectedToolboxObject();
            }
            else
            {
                // The owning strip is captured before selectedToolboxObject is reset, because the
                // test compares the button's Tag with the old object. The strip updates its
                // selected button only after the reset.
                ToolStrip toolStrip = null;
                if (selectedToolboxButton != null && selectedToolboxButton.Tag == selectedToolboxObject)
                    toolStrip = selectedToolboxButton.Owner;
                selectedToolboxObject = StandardDiagramPositionActions.Select;
                if (toolStrip != null)
                    SetToolStripSelectedButton(toolStrip);
            }
            CheckEnabledAction(point);
        }

        /// <summary>
        /// Returns the last object in diagram.Objects that contains the point and passes
        /// IsValid(ForSelect), or null if there is none; Visible is not tested here.
        /// </summary>
        private AlfaDiagramObject FindSelectionObject(AlfaDPoint point)
        {
            for (int i = diagram.Objects.Count - 1; i >= 0; i--)
            {
                AlfaDiagramObject anObject = diagram.Objects[i];
                if (anObject.Contains(point))
                    if (anObject.IsValid(AlfaDiagramObjectCheck.ForSelect))
                        return anObject;
            }
            return null;
        }

        /// <summary>
        /// Invalidate followed by Update repaints the whole control at once instead of waiting for
        /// the next paint message.
        /// </summary>
        protected void UpdateDiagramWindow()
        {
            Invalidate();
            Update();
        }

        /// <summary>
        /// Repaints the whole control in the same way as the parameterless overload.
        /// </summary>
        private void UpdateDiagramWindow(AlfaDRectArray rects)
        {
            Invalidate();
            Update();
        }

        /// <summary>
        /// Builds the diagram's context menu, passing the control's Parent to each item as its
        /// third constructor argument. The diagram adds its own items last, through
        /// OnFillingPopupMenu.
        /// </summary>
        protected virtual void FillDiagramPopupMenu(System.Windows.Forms.ContextMenuStrip cMenu)
        {

            Support.AlfaDesignMenuItem mitem = null;

            object uiThemePanel = this.Parent;
            mitem = new Support.AlfaDesignMenuItem("DiagramWorkPlace", Core.Tr.Translate("Diagram Work Place"), uiThemePanel);
            cMenu.Items.Add(mitem);
            cMenu.Items.Add(new Support.AlfaDesignMenuSeparator());

            mitem = new Support.AlfaDesignMenuItem("Rescan", Core.Tr.Translate("Rescan"), uiThemePanel);
            mitem.Click += new System.EventHandler(CmDiagramRescan);
            mitem.Enabled = true;
            cMenu.Items.Add(mitem);

            mitem = new Support.AlfaDesignMenuItem("SaveAs", Core.Tr.Translate("Save As") + "...", uiThemePanel);
            mitem.Click += new System.EventHandler(CmSaveAs);
            mitem.Enabled = true;
            cMenu.Items.Add(mitem);

            mitem = new Support.AlfaDesignMenuItem("SelectAll", Core.Tr.Translate("Select All"), uiThemePanel);
            mitem.Click += new System.EventHandler(CmSelectAll);
            cMenu.Items.Add(mitem);

            mitem = new Support.AlfaDesignMenuItem("StandardReorder", Core.Tr.Translate("Standard Reorder"), uiThemePanel);
            mitem.Click += new System.EventHandler(CmStandardReorder);
            mitem.Enabled = true;
            cMenu.Items.Add(mitem);

            // View settings are offered only for the main diagram, and only when the main diagram
            // is not in design mode.
            if (!mainDiagram.DesignMode && diagram == mainDiagram)
            {
                cMenu.Items.Add(new Support.AlfaDesignMenuSeparator());
                mitem = new Support.AlfaDesignMenuItem("SetViewSettings", Core.Tr.Translate("Set View Settings") + "...", uiThemePanel);
                mitem.Click += new System.EventHandler(CmSetViewSettings);
                cMenu.Items.Add(mitem);
            }
            cMenu.Items.Add(new Support.AlfaDesignMenuSeparator());

            // Header and footer deletion appear only outside design mode and when the diagram is
            // not an AlfaDiagramTitle; each is enabled only when that header or footer exists.
            if (!mainDiagram.DesignMode && !(diagram is AlfaDiagramTitle))
            {
                mitem = new Support.AlfaDesignMenuItem("DeleteHeader", Core.Tr.Translate("Delete the diagram header") + "...", uiThemePanel);
                mitem.Click += new System.EventHandler(CmDeleteHeader);
                mitem.Enabled = diagram.Header != null;
                cMenu.Items.Add(mitem);

                mitem = new Support.AlfaDesignMenuItem("DeleteFooter", Core.Tr.Translate("Delete the diagram footer") + "...", uiThemePanel);
                mitem.Click += new System.EventHandler(CmDeleteFooter);
                mitem.Enabled = diagram.Footer != null;
                cMenu.Items.Add(mitem);
            }

            mitem = new Support.AlfaDesignMenuItem("DeleteGraphics", Core.Tr.Translate("Delete Selected (Graphics)") + "... Ctrl-G", uiThemePanel);
            mitem.Click += new System.EventHandler(CmDeleteSelectedGraphics);
            // Graphics deletion is enabled only while something is selected.
            mitem.Enabled = state.Selected.Count > 0;
            cMenu.Items.Add(mitem);

            diagram.OnFillingPopupMenu(this.diagram, cMenu);
        }

        /// <summary>
        /// Asks the diagram engine for a descriptor first. Failing that, a diagram object supplies
        /// its descriptor type name as a string, which is resolved and then constructed with the
        /// property grid and the object as arguments. An AlfaDiagram falls back to
        /// AlfaGeneralDiagramDescriptor. Any other object, or a type name that cannot be resolved,
        /// yields null.
        /// </summary>
        protected virtual AlfaObjDescriptor GetObjectDescriptor(object anObject)
        {

            object objD = null;
            objD = diagram.Engine.GetObjectDescriptor(anObject);
            if (objD == null)
            {
                if (anObject is AlfaDiagramObject)
                {
                    AlfaDiagramObject aDiagramObject = (AlfaDiagramObject)anObject;
                    // Type.GetType searches only the calling assembly and the core library unless
                    // the name is assembly-qualified, and it returns null rather than throwing
                    // when no type is found.
                    System.Type type = System.Type.GetType(aDiagramObject.GetObjectDescriptor());
                    if (type == null)
                        return null;
                    objD = type.InvokeMember("",
                        System.Reflection.BindingFlags.CreateInstance,
                        null, null, new object[] { propertyGrid, aDiagramObject });
                }
                else if (anObject is AlfaDiagram)
                    objD = new ZendeLin.AlfaGeneralDiagramDescriptor(propertyGrid, (AlfaDiagram)anObject);
            }
            if (objD != null)
            {
                // A result of any other type is reported to the user and treated as no descriptor.
                if (!(objD is AlfaObjDescriptor))
                {
                    Support.AlfaGui.ShowError(Core.Tr.Translate("The property grid object is not AlfaObjDescriptor."));
                    return null;
                }
                return (AlfaObjDescriptor)objD;
            }
            else return null;
        }

        /// <summary>
        /// Rebuilds the property grid from scratch: it is emptied and captioned with the main
        /// diagram's name first. With no selection it shows the main diagram's descriptor; with
        /// exactly one selected object it shows that object's descriptor under its DisplayName;
        /// with several, the grid stays empty. Each new descriptor gets OnMemberChanged attached,
        /// so edits return to this control.
        /// </summary>
        protected virtual void UpdatePropertyGrid()
        {
            if (propertyGrid == null)
                return;
            propertyGrid.SelectedObject = null;
            diagramRTE.DesignManager.SetGridCaption(mainDiagram.Name);
            if (state.Selected.Count == 0)
            {
                diagramRTE.DesignManager.SetGridCaption(mainDiagram.Name);
                AlfaObjDescriptor propObject = GetObjectDescriptor(mainDiagram);
                if (propObject != null)
                {
                    propertyGrid.SelectedObject = propObject;
                    propObject.OnMemberChangeEvent += new PrideRen.AlfaObjDescrEventHandler(OnMemberChanged);
                }
            }
            else if (state.Selected.Count == 1)
            {
                diagramRTE.DesignManager.SetGridCaption(state.Selected[0].DisplayName);
                AlfaObjDescriptor propObject = GetObjectDescriptor(state.Selected[0]);
                if (propObject != null)
                {
                    propertyGrid.SelectedObject = propObject;
                    propObject.OnMemberChangeEvent
                        += new PrideRen.AlfaObjDescrEventHandler(OnMemberChanged);
                }
            }
        }

        /// <summary>
        /// Runs after an edit in the property grid. The edited field's owner, getter and setter go
        /// into a keeper, with the event's old value as SourceValue; FillTargetValue completes the
        /// keeper before it is registered as an undo command without Execute. The command type
        /// depends on whether the grid shows a diagram object or a diagram.
        /// </summary>
        public virtual void OnMemberChanged(object sender, AlfaDEventArgs e)
        {
            if (propertyGrid.SelectedObject != null)
            {
                AlfaObjDescriptor descriptor = (AlfaObjDescriptor)propertyGrid.SelectedObject;
                if (descriptor.BaseObject is AlfaDiagramObject)
                {
                    AlfaDiagramObject aDiagramObject = (AlfaDiagramObject)descriptor.BaseObject;
                    AlfaDiagramPropertyInfo keeper = new AlfaDiagramPropertyInfo(e.Field.Owner.BaseObject,
                                                                                e.Field.Getter, e.Field.Setter);
                    keeper.SourceValue = e.OldValue;
                    keeper.FillTargetValue();
                    AlfaDiagramCommandModifyProperty aCommand = new AlfaDiagramCommandModifyProperty(diagram,
                                                                            aDiagramObject, keeper);
                    diagram.UndoManager.AddCommand(aCommand);

                    // A new ItemSource rescans the object, refills its shape properties through
                    // the diagram manager using a one-item list, and then rechecks its links.
                    if (e.Property.Name == "ItemSource")
                    {
                        AlfaDiagramUserItemArray userItems = new AlfaDiagramUserItemArray();
                        userItems.Add(aDiagramObject);
                        aDiagramObject.Rescan();
                        diagram.DiagramManager.FillDiagramShapeProperties(userItems, diagram, true);
                        aDiagramObject.CheckLinks();
                    }

                    // ObjectRescanProperties is forced on only for the duration of this rescan and
                    // restored afterwards, so the diagram's setting is unchanged once this block
                    // ends.
                    if (e.Property.Name == "LinkSource")
                    {
                        bool prevObjectRescanProperties = diagram.ObjectRescanProperties;
                        diagram.ObjectRescanProperties = true;
                        aDiagramObject.Rescan();
                        diagram.ObjectRescanProperties = prevObjectRescanProperties;
                        aDiagramObject.CheckLinks();
                    }
                    aDiagramObject.Modified = true;
                    Modified = true;
                }
                if (descriptor.BaseObject is AlfaDiagram)
                {
                    AlfaDiagramPropertyInfo keeper = new AlfaDiagramPropertyInfo(e.Field.Owner.BaseObject,
                                                                                e.Field.Getter, e.Field.Setter);
                    keeper.SourceValue = e.OldValue;
                    keeper.FillTargetValue();
                    AlfaDiagramCommandDiagramModifyProperty aCommand = new
                        AlfaDiagramCommandDiagramModifyProperty(diagram, keeper);
                    diagram.UndoManager.AddCommand(aCommand);

                    // A new ItemName updates the title names and the grid caption. A change to
                    // Attributes rescans the header and footer, and a change to the page format,
                    // custom size or orientation reruns TrackWindowZooming.
                    if (e.Property.Name == "ItemName")
                    {
                        mainDiagram.UpdateTitleNames();
                        diagramRTE.DesignManager.SetGridCaption(mainDiagram.ItemName);
                    }
                    if (e.Property.Name == "Attributes")
                        this.RescanTitles();

                    if (e.Property.Name == "Format" || e.Property.Name == "CustomWidth" ||
                        e.Property.Name == "CustomHeight" || e.Property.Name == "Portrait")
                        TrackWindowZooming(true, false);
                    
                    // A new DiagramDefName reinitialises the definition from the model's assembly
                    // manager and rescans, but only for the main diagram.
                    if (e.Property.Name == "DiagramDefName" && diagram == mainDiagram)
                    {
                        diagram.InitDiagramDefinition(dm.ModelSource.AssemblyManager);
                        diagram.Rescan();
                    }
                }
            }
            // Whatever was edited, the control is marked modified, and the grid, virtual size,
            // layout and window are refreshed.
            Modified = true;
            this.propertyGrid.Refresh();
            SetVirtualSize();
            UpdateDiagramLayout();
            UpdateDiagramWindow();
        }

        /// <summary>
        /// Reports a document change to the design manager only when the sender is a diagram and
        /// the control has a parent, passing the parent as the changed document.
        /// </summary>
        protected void OnDiagramModified(object sender, AlfaDiagramOperationEventArgs e)
        {
            if ((sender is AlfaDiagram) && (base.Parent != null))
                diagramRTE.DesignManager.DocumentChanged(base.Parent);
        }

        /// <summary>
        /// The header and footer are rescanned when present; each is cast to AlfaDiagram, so each
        /// must be one.
        /// </summary>
        protected void RescanTitles()
        {
            if (mainDiagram.Header != null)
                ((AlfaDiagram)mainDiagram.Header).Rescan();
            if (mainDiagram.Footer != null)
                ((AlfaDiagram)mainDiagram.Footer).Rescan();
        }

        /// <summary>
        /// Clears the diagram's error state before updating the status panel.
        /// </summary>
        private void ResetStatusPanel()
        {
            diagram.ErrorState.Clear();
            UpdateStatusPanel();
        }

        private void UpdateStatusPanel()
        {

        }

    }
}
