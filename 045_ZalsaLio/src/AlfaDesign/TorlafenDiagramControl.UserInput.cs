/*
 * Handles mouse and toolbox input for the diagram panel and routes standard menu commands to their
 * enable and execute handlers. Activate and Deactivate add and remove a toolbar whose buttons
 * carry their actions in Tag, and clicking one hands that action to SetToolboxAction. A left press
 * records the rounded press point and its grid-snapped copy, then picks an action from
 * state.ActionType, state.EnabledAction and the modifier keys, moving into Creating, Selecting,
 * Moving or Resizing. Mouse moves carry that action on from the stored press point, using
 * shapeChanged to tell the first drawn preview from later ones, where the old outline is drawn
 * over once more before the new one is drawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using BellaTra;
using AlfaCore;
using AlfaWin;
using PrideRen;
using Microsoft.Win32;

namespace AlfaDesign
{
    public partial class AlfaDiagramControl : Panel, IPresentationPanel
    {
        /// <summary>
        /// Builds the help menu lines, each in the form "caption|help file". The solution entry
        /// comes first in every case. A second entry for the diagram is added only when the diagram
        /// has a description and its help file or help index is not blank after trimming.
        /// </summary>
        private AlfaStrArray CreateHelpEntries()
        {
            AlfaStrArray result = new AlfaStrArray();

            //we always should add solution help file
            String hline = AlfaCore.Tr.Translate("Solution Help") + "|" + AlfaCore.AlfaHelpManager.GetHelpFile(dm.ModelSource, "", "");
            result.Add(hline);

            if (mainDiagram.DiagramDef != null)
            {
                AlfaDiagramDescription diagramDef = mainDiagram.DiagramDef;
                String helpFile = diagramDef.HelpFile;
                String helpIndex = diagramDef.HelpIndex;

                if (helpFile.Trim() != "" || helpIndex.Trim() != "")
                {
                    // The raw file and index are resolved against the model source, so the entry
                    // holds the resolved path and not the raw value.
                    helpFile = AlfaHelpManager.GetHelpFile(dm.ModelSource, helpFile, helpIndex);

                    hline = AlfaCore.Tr.Translate("Help on ") + AlfaCore.Tr.Translate(diagramDef.Caption) + "|" + helpFile;
                    result.Add(hline);
                }
            }
            return result;
        }

        /// <summary>
        /// Puts the panel into its idle state, with Select as both the enabled and the executed
        /// action, before the toolbar is built.
        /// </summary>
        public void Activate()
        {
            forceFitToWindow = false;
            adp.SetDefaultPageSettingsFromDiagram();
            state.ActionType = AlfaDiagramActionType.NoAction;
            SetEnabledAction(QuanoLix.StandardDiagramPositionActions.Select);
            state.ExecutedAction = QuanoLix.StandardDiagramPositionActions.Select;

            // Clearing this first lets CreateToolboxItems make the Select button the checked
            // button on the new toolbar.
            selectedToolboxObject = null;
            
            // The toolbar is only built at run time, not in design mode. Deactivate uses the same
            // test, so the add and remove calls stay paired.
            if (!mainDiagram.DesignMode)
            {
               CreateToolboxItems();
            }

            UpdatePropertyGrid();
        }

        public void Deactivate()
        {
            if (!mainDiagram.DesignMode)
            {
                RemoveToolboxItems();
            }
            // Detaches the property grid so it no longer shows an object from this diagram.
            propertyGrid.SelectedObject = null;
        }

        private void RemoveToolboxItems()
        {
            Object desktop = this.Parent;
            diagramRTE.DesignManager.RemoveToolBar2(desktop);
            // The checked button belonged to the toolbar that was just removed, so the reference
            // is dropped.
            selectedToolboxButton = null;
        }

        /// <summary>
        /// Builds the toolbar in three groups: the Select button first, then one button per
        /// standard item name the engine offers that has a matching create action, then the visible
        /// menu items of the engine's buttons. Each button keeps its action or AlfaButton in Tag.
        /// It wires Click to OnToolboxItemSelected and its enabler to OnToolboxItemEnabler.
        /// </summary>
        private void CreateToolboxItems()
        {
            Object desktop = this.Parent;
            System.Windows.Forms.ToolStrip ts = new ToolStrip();
            AlfaDesignToolButton b;
            AlfaDiagramObjectImageAction objectImageAction;

            objectImageAction = StandardDiagramPositionActions.Select;
            b = new AlfaDesignToolButton(objectImageAction.Name, AlfaCore.Tr.Translate(objectImageAction.DisplayName), objectImageAction.Image, desktop);
            b.Tag = objectImageAction;
            b.Click += new EventHandler(this.OnToolboxItemSelected);
            b.Enabler += new DesignToolStripItemEnabler(this.OnToolboxItemEnabler);
            ts.Items.Add(b);
            // Keeps an existing toolbox choice. Only when nothing is chosen, as after Activate,
            // does Select become the default.
            if (selectedToolboxObject == null)
            {
                selectedToolboxObject = objectImageAction;
            }

            AlfaDiagramObjectActionArray actions = new AlfaDiagramObjectActionArray();
            dm.ObjectProvider.GetObjectCreateActions(ref actions);
            AlfaStrArray names = diagram.Engine.GetAvailableStandardItems();

            if (names != null)
            {
                for (int i = 0; i < names.Count; i++)
                {
                    // A name with no matching create action returns null and is skipped, so the
                    // engine can list items that get no button.
                    objectImageAction = (AlfaDiagramObjectImageAction)actions.FindByName(names[i]);
                    if (objectImageAction != null)
                    {

                        b = new AlfaDesignToolButton(objectImageAction.Name, AlfaCore.Tr.Translate(objectImageAction.DisplayName),
                            objectImageAction.Image, desktop);
                        b.Tag = objectImageAction;
                        b.Click += new EventHandler(this.OnToolboxItemSelected);
                        b.Enabler += new DesignToolStripItemEnabler(this.OnToolboxItemEnabler);
                        ts.Items.Add(b);
                    }
                }
            }

            AlfaButtonArray buttons = diagram.Engine.GetAvailableButtons();
            if (buttons != null)
            {
                for (int i = 0; i < buttons.Count; i++)
                {
                    AlfaButton button = buttons[i];
                    // Only the submenu entries of an engine button become toolbar buttons. A
                    // button with no menu items adds nothing.
                    if (button.MenuItems.Count != 0)
                    {
                        for (int j = 0; j < button.MenuItems.Count; j++)
                        {
                            AlfaButton item = button.MenuItems[j];
                            if (!item.Visible)
                                continue;
                            //buttons with these ops cannot be used in layout mode...
                            if (diagram.LayoutMode && (item.Operation == ButtonOperation.Print ||
                                item.Operation == ButtonOperation.Print))
                                    continue;
                            b = new AlfaDesignToolButton(item.Name, item.Caption, item.Image, desktop);
                            b.Tag = item;
                            b.Click += new EventHandler(this.OnToolboxItemSelected);
                            b.Enabler += new DesignToolStripItemEnabler(this.OnToolboxItemEnabler);
                            ts.Items.Add(b);
                        }
                    }
                }
            }

            // Checks the button for the current choice before the toolbar is handed to the design
            // manager.
            SetToolStripSelectedButton(ts);
            diagramRTE.DesignManager.AddToolBar2(ts);
        }

        /// <summary>
        /// Clears the check on every button and turns on CheckOnClick. It then checks the one whose
        /// Tag is the same object as selectedToolboxObject and remembers it in
        /// selectedToolboxButton. Tag is typed object, so == compares references. The cast needs
        /// every item on the strip to be a ToolStripButton, or it throws InvalidCastException.
        /// </summary>
        protected void SetToolStripSelectedButton(System.Windows.Forms.ToolStrip ts)
        {
            for (int i = 0; i < ts.Items.Count; i++)
            {
                ToolStripButton b = (ToolStripButton)ts.Items[i];
                b.Checked = false;
                b.CheckOnClick = true;
                if (b.Tag != null && b.Tag == selectedToolboxObject)
                {
                    b.Checked = true;
                    selectedToolboxButton = b;
                }
            }
        }
        
        /// <summary>
        /// Opens a modal text dialog for the node. If the dialog does not return OK, the node stays
        /// as it was.
        /// </summary>
        protected void EditObjectText(AlfaDiagramNodeBase obj)
        {
            BellaTra.AlfaTextDlg dlg = new AlfaTextDlg();
            dlg.Content = obj.Text;

            DialogResult rc = dlg.ShowDialog(this);
            dlg.Dispose();

            if (rc != DialogResult.OK)
            {
                return;
            }

            // Stores the old and new text so the change can be undone and redone.
            AlfaDiagramPropertyInfo info = new AlfaDiagramPropertyInfo(obj, "Text");
            info.SourceValue = obj.Text;
            info.TargetValue = dlg.Content;
            obj.Text = dlg.Content;
            // Rescan runs after the text is set so the node is rebuilt from its new content.
            obj.Rescan();
            // The text is already applied, so the command is only recorded in the undo manager and
            // is not executed here.
            AlfaDiagramCommandModifyProperty cmd = new AlfaDiagramCommandModifyProperty(diagram, obj, info);
            diagram.UndoManager.AddCommand(cmd);

            obj.Modified = true;
            diagram.Modified = true;
            this.Invalidate();
        }

        #region UI Events

        /// <summary>
        /// Toolbar buttons are enabled only while this panel has keyboard focus, so they grey out
        /// when another panel is active.
        /// </summary>
        protected void OnToolboxItemEnabler(ToolStripItem anItem)
        {
            anItem.Enabled = this.Focused;
        }

        private void OnToolboxItemSelected(Object sender, EventArgs e)
        {
            BellaTra.AlfaDesignToolButton button = (AlfaDesignToolButton)sender;
            SetToolboxAction(button);
        }

        #endregion

        #region Standard Commands

        /// <summary>
        /// Sets the enabled state of a standard command through its Ce handler. The menu item name
        /// ("deleteMenuItem") and the toolbar name ("Delete") lead to the same handler. Any other
        /// name is ignored and the item's state is left alone.
        /// </summary>
        protected void StandardMenuItemEnabler(ToolStripItem anItem)
        {
            switch (anItem.Name)
            {
                case "deleteMenuItem":
                case "Delete":
                    CeDelete(anItem);
                    return;
                case "cutMenuItem":
                case "Cut":
                    CeCut(anItem);
                    return;
                case "copyMenuItem":
                case "Copy":
                    CeCopy(anItem);
                    return;
                case "pasteMenuItem":
                case "Paste":
                    CePaste(anItem);
                    return;
                case "undoMenuItem":
                case "Undo":
                    CeUndo(anItem);
                    return;
                case "redoMenuItem":
                case "Redo":
                    CeRedo(anItem);
                    return;
                case "printMenuItem":
                case "Print":
                    CePrint(anItem);
                    return;
                case "previewMenuItem":
                case "Preview":
                    CePrintPreview(anItem);
                    return;
                case "saveMenuItem":
                case "Save":
                    CeDiagramSave(anItem);
                    return;
            }
        }

        /// <summary>
        /// Runs a standard command through its Cm handler, using the same name pairs as
        /// StandardMenuItemEnabler. The sender must be a ToolStripItem for the cast to work.
        /// </summary>
        protected void StandardMenuItemExecutor(Object sender, EventArgs arg)
        {
            switch (((ToolStripItem)sender).Name)
            {
                case "deleteMenuItem":
                case "Delete":
                    CmDelete(sender, arg);
                    return;
                case "cutMenuItem":
                case "Cut":
                    CmCut(sender, arg);
                    return;
                case "copyMenuItem":
                case "Copy":
                    CmCopy(sender, arg);
                    return;
                case "pasteMenuItem":
                case "Paste":
                    CmPaste(sender, arg);
                    return;
                case "undoMenuItem":
                case "Undo":
                    CmUndo(sender, arg);
                    return;
                case "redoMenuItem":
                case "Redo":
                    CmRedo(sender, arg);
                    return;
                case "printMenuItem":
                case "Print":
                    CmPrint(sender, arg);
                    return;
                case "previewMenuItem":
                case "Preview":
                    CmPrintPreview(sender, arg);
                    return;
                case "saveMenuItem":
                case "Save":
                    CmDiagramSave(sender, arg);
                    return;
            }
        }
        #endregion

        private void OnDoubleClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reached from OnMouseDown when a left press has a click count above one.
        /// </summary>
        private void OnDoubleClick(Point p)
        {
            //while locked, we cannot do anything..
            if (diagram.Dirty) return;

            //currently we support double click actions only to shapes and labels
            AlfaDPoint logPoint = state.ToLogPoint(p);
            // Looks up the object under the point in logical coordinates, the same way a single
            // click does.
            AlfaDiagramObject db = FindSelectionObject(logPoint);

            if (db != null)
            {
                AlfaReference reference;
                reference = db.GetActiveReference(logPoint);
                // An active reference under the point, such as a link area of the object, takes
                // priority over text editing.
                if (!reference.IsEmpty)
                {
                    diagram.OnActivatingObject(db, reference);
                }
                else if (db.CheckStateFlags(AlfaDiagramObjectState.Marked))
                {
                    if (!(db is AlfaDiagramNodeBase) || db is QuanoLix.AlfaDiagramUserItem)
                        return;
                    QuanoLix.AlfaDiagramNodeBase node = (QuanoLix.AlfaDiagramNodeBase)db;
                    EditObjectText(node);
                }
            }
        }

        /// <summary>
        /// Clears the status panel on every press, then sends the press to the double-click,
        /// left-press or right-press handler. Other buttons are ignored.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y);
            this.ResetStatusPanel();
            if (e.Button == MouseButtons.Left)
            {
                if (e.Clicks > 1)
                {
                    this.OnDoubleClick(p);
                    return;
                }
                this.OnLeftMouseDown(p);
                return;
            }
            if (e.Button == MouseButtons.Right)
            {
                this.OnRightMouseDown(p);
                return;
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y);
            if (e.Button == MouseButtons.Left)
            {
                // The release of a double click is skipped, because its press went to
                // OnDoubleClick and not to OnLeftMouseDown.
                if (e.Clicks > 1)
                {
                    return;
                }
                this.OnLeftMouseUp(p);
                return;
            }
            if (e.Button == MouseButtons.Right)
            {
                this.OnRightMouseUp(p);
                return;
            }
        }

        /// <summary>
        /// Starts a mouse action. The logical point is rounded, and in grid mode it is also snapped
        /// down to the grid, for example X 37 with GridX 10 gives Math.Floor(3.7) * 10 = 30, and X
        /// -3 gives -10. Both points are stored so OnMouseMove can measure moves from the press.
        /// </summary>
        private void OnLeftMouseDown(Point point)
        {
            AlfaDPoint logPoint = state.ToLogPoint(point);
            logPoint.Round();
            AlfaDPoint gridPoint = logPoint;
            double gridX, gridY;
            gridX = gridY = 1;

            if (mainDiagram.Attributes.GridMode)
            {
                gridX = mainDiagram.Attributes.GridX;
                gridY = mainDiagram.Attributes.GridY;

                gridPoint.X = Math.Floor(logPoint.X / gridX) * gridX;
                gridPoint.Y = Math.Floor(logPoint.Y / gridY) * gridY;
            }

            logDownPoint = logPoint;
            logDownGridPoint = gridPoint;

            // The diagram hears of the press before the show mode check, so it sees each left
            // press in both modes.
            diagram.OnLeftMouseDown(logPoint);

            //in ShowMode
            if (ShowMode)
            {
                // In show mode nothing can be edited. A press can only update the show mode action
                // and activate a reference under the current object.
                CheckShowModeAction(logPoint);
                if (state.Current != null)
                {
                    AlfaReference reference;
                    reference = state.Current.GetActiveReference(logPoint);
                    if (!reference.IsEmpty)
                    {
                        diagram.OnActivatingObject(state.Current, reference);
                    }
                }
                return;
            }
            // Pairs with ReleaseControlGraphics in the finally block, so every return below still
            // releases the graphics.
            this.GetControlGraphics();

            try
            {
                shapeChanged = false;

                // Unlike logPoint this point is not rounded. It is used for hit testing and as the
                // corner of the selection rectangle.
                AlfaDPoint p = state.ToLogPoint(point);

                // check actions only if it is enabled and select tool button
                if (state.ActionType == AlfaDiagramActionType.EnabledAction ||
                    state.ActionType == AlfaDiagramActionType.NoAction)
                {
                    // Shift clears the object under the cursor, Alt forces Select, and with
                    // neither key the action is worked out again from what lies under the press
                    // point.
                    if ((Control.ModifierKeys & Keys.Shift) != 0)
                    {
                        state.Current = null;
                    }
                    else if ((Control.ModifierKeys & Keys.Alt) != 0)
                    {
                        SetEnabledAction(QuanoLix.StandardDiagramPositionActions.Select);
                    }
                    else
                    {
                        CheckEnabledAction(p);
                    }
                }
                // The enabled action becomes the executed one and is then cleared, so hovering
                // picks a fresh action once this one ends.
                state.ExecutedAction = state.EnabledAction;
                state.EnabledAction = StandardDiagramObjectActions.NoAction;


                // Mouse capture keeps move events coming while the button is held, even outside
                // the panel.
                this.Capture = true;
                switch (state.ActionType)
                {
                    case AlfaDiagramActionType.NoAction:
                    case AlfaDiagramActionType.EnabledAction:
                        // The action type is reset before the branch. Each branch then sets the
                        // state it moves into, and a branch that starts nothing leaves it idle.
                        this.state.ActionType = AlfaDiagramActionType.NoAction;
                        switch (state.ExecutedAction.ActionType)
                        {
                            // Creates a user item, a user link or a named standard object for the
                            // chosen create action.
                            case AlfaDiagramObjectActionType.Create:
                                {
                                    DeselectItems();
                                    AlfaDiagramObject db = null;
                                    if (state.ExecutedAction is AlfaDiagramUserItemCreateAction)
                                    {
                                        AlfaDiagramUserItemCreateAction uca = (AlfaDiagramUserItemCreateAction)state.ExecutedAction;
                                        // The last argument -1 is passed the same way to both user
                                        // item and user link creation.
                                        db = diagram.CreateUserItem(uca.GroupName, uca.ObjectName, -1);
                                    }
                                    else if (state.ExecutedAction is AlfaDiagramUserLinkCreateAction)
                                    {
                                        AlfaDiagramUserLinkCreateAction lca = (AlfaDiagramUserLinkCreateAction)state.ExecutedAction;
                                        db = diagram.CreateUserLink(lca.GroupName, lca.ObjectName, -1);

                                    }
                                    else
                                    {
                                        db = diagram.CreateObjectByName(state.ExecutedAction.Name);
                                    }

                                    if (db == null)
                                    {
                                        return;
                                    }

                                    // The new object is given its owner and the shared state
                                    // before it is initialized, so Initialize and StartCreateStep
                                    // can use both.
                                    diagram.SetOwner(db);

                                    db.State = state;

                                    db.SetDefaultValues(options);
                                    // If initialization fails, the owner and state links are
                                    // undone and the create action is enabled again, so the next
                                    // click tries once more.
                                    if (!db.Initialize(logPoint))
                                    {
                                        diagram.RemoveOwner(db);
                                        db.State = null;
                                        db = null;
                                        state.EnabledAction = state.ExecutedAction;
                                        return;
                                    }
                                    db.StartCreateStep(logPoint);
                                    state.Dragged = db;

                                    state.ActionType = AlfaDiagramActionType.Creating;
                                    // next mouse click must lock the drag operation
                                    state.EnabledAction = state.ExecutedAction;

                                    // prepare status message
                                    String message = db.GetActionMessage(state.ExecutedAction);

                                    if (string.IsNullOrEmpty(message))
                                    {
                                        DisplayPosition(logPoint);
                                    }
                                    else
                                    {
                                        DisplayPositionMessage(message);
                                    }
                                    return;
                                }
                            // Select tool. A press on an object without Alt selects it, or toggles
                            // it with Shift. A press on empty space, or any press with Alt, starts
                            // a selection rectangle.
                            case AlfaDiagramObjectActionType.Position:
                                {
                                    AlfaDiagramObject dbs = FindSelectionObject(p);
                                    bool dshift = (Control.ModifierKeys & Keys.Alt) != 0;
                                    if (dbs != null && !dshift)
                                    {
                                        // SHIFT key state for select/unselect toggle
                                        if ((Control.ModifierKeys & Keys.Shift) != 0)
                                        {
                                            StartGdiOperations();
                                            ObjectDrawMarkers(dbs);
                                            StopGdiOperations();

                                            // The object is selected if it is not in the selection
                                            // yet and deselected if it is. For example,
                                            // Shift-clicking a selected object removes it.
                                            bool selected = state.Selected.IndexOf(dbs) == -1;
                                            AlfaDiagramCommandSelect cmds = new AlfaDiagramCommandSelect(diagram, dbs, selected);
                                            diagram.UndoManager.AddCommand(cmds);
                                            // The command is recorded first and then executed, so
                                            // this toggle can be undone.
                                            cmds.Execute();
                                            SetExecutedAction(QuanoLix.StandardDiagramPositionActions.Select);
                                        }
                                        else
                                        {
                                            // select item if not currently selected
                                            if (SelectItem(dbs))
                                            {
                                                SetExecutedAction(QuanoLix.StandardDiagramObjectActions.MoveSelectedItems);
                                                // initialize moving of selected items
                                                bool keepScale = (Control.ModifierKeys & Keys.Control) != 0;
                                                PrepareMoveSelectedItems(logPoint, keepScale);
                                            }
                                            else
                                            {
                                                SetExecutedAction(QuanoLix.StandardDiagramPositionActions.Select);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Shift keeps the current selection so the rectangle can
                                        // add to it. Without Shift the selection is cleared first.
                                        if ((Control.ModifierKeys & Keys.Shift) != 0)
                                        {
                                            DrawMarkers();
                                        }
                                        else
                                        {
                                            DeselectItems();
                                        }
                                        // The rectangle starts with zero size at the unrounded
                                        // press point. OnMouseMove then stretches its bottom right
                                        // corner.
                                        selectRect = new AlfaDRect(p, new AlfaDSize(0, 0));
                                        shapeChanged = false;
                                        DisplaySelectRectangleMessage();
                                        state.ActionType = AlfaDiagramActionType.Selecting;
                                    }
                                    break;
                                }
                            case AlfaDiagramObjectActionType.Modify:
                                {
                                    // For the press, Control sets the keep-scale mode. OnMouseMove
                                    // reads Shift for this during creating and resizing.
                                    bool keepScale = (Control.ModifierKeys & Keys.Control) != 0;
                                    if (state.ExecutedAction == StandardDiagramObjectActions.MoveSelectedItems)
                                    {
                                        // initialize moving of selected items
                                        PrepareMoveSelectedItems(logPoint, keepScale);
                                    }
                                    else if (state.ExecutedAction == StandardDiagramObjectActions.MoveOneItem)
                                    {
                                        // Moving one item needs an object under the cursor.
                                        // Without one the press starts nothing and the state stays
                                        // idle.
                                        if (state.Current == null)
                                            break;
                                        // The hovered object becomes the dragged one and Current
                                        // is cleared, so hover tracking does not touch it during
                                        // the drag.
                                        state.Dragged = state.Current;
                                        state.Current = null;
                                        // With keep-scale on, the preview is drawn at once and
                                        // shapeChanged is set, so the first mouse move already
                                        // erases it.
                                        if ((keepScale) == true)
                                        {
                                            DrawMarkers();
                                            state.Dragged.DrawGrayFrame();
                                            shapeChanged = true;
                                            StartGdiOperations();
                                        }

                                        state.Dragged.StartMove(state.ExecutedAction);

                                        if ((keepScale) == true)
                                        {
                                            ObjectDrawGdiReversableShape(state.Dragged);
                                            StopGdiOperations();
                                        }

                                        state.ActionType = AlfaDiagramActionType.Moving;

                                        // prepare appropriate status message
                                        String message = state.Dragged.GetActionMessage(state.ExecutedAction);

                                        if (string.IsNullOrEmpty(message))
                                        {
                                            DisplayPosition(logPoint);
                                        }
                                        else
                                        {
                                            DisplayPositionMessage(message);
                                        }
                                    }
                                    // call for user defined actions
                                    else
                                    {
                                        // Any other modify action counts as a resize handle of the
                                        // hovered object. With no hovered object, nothing starts.
                                        if (state.Current != null)
                                        {
                                            state.Dragged = state.Current;
                                            state.Current = null;
                                            state.ActionType = AlfaDiagramActionType.Resizing;

                                            if (keepScale == true)
                                            {
                                                DrawMarkers();
                                                state.Dragged.DrawGrayFrame();
                                                shapeChanged = true;
                                                StartGdiOperations();
                                            }
                                            // The resize starts from the rounded press point, and
                                            // the rest of the step matches the single item move
                                            // above.
                                            state.Dragged.StartResize(state.ExecutedAction, logPoint);

                                            if (keepScale == true)
                                            {
                                                ObjectDrawGdiReversableShape(state.Dragged);
                                                StopGdiOperations();
                                            }

                                            // prepare status message
                                            String message = state.Dragged.GetActionMessage(state.ExecutedAction);

                                            if (string.IsNullOrEmpty(message))
                                            {
                                                DisplayPosition(logPoint);
                                            }
                                            else
                                            {
                                                DisplayPositionMessage(message);
                                            }
                                        }
                                    }
                                    break;
                                }
                        }
                        return;
                    // A press while selecting does nothing. In any state not listed, such as
                    // Creating, the press ends here after clearing the enabled action.
                    case AlfaDiagramActionType.Selecting:
                        return;
                    default:
                        return;
                }
            }
            finally
            {
                this.ReleaseControlGraphics();
            }
        }

        /// <summary>
        /// Moves the action started by the left press forward. The logical point is rounded and
        /// snapped to the grid in the same way as in OnLeftMouseDown, so a move delta can be read
        /// straight from the stored press points.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Point point = new Point(e.X, e.Y);
            AlfaDPoint logPoint = state.ToLogPoint(point);
            logPoint.Round();

            AlfaDPoint gridPoint = logPoint;
            double gridX, gridY;
            gridX = gridY = 1;

            if (mainDiagram.Attributes.GridMode)
            {
                gridX = mainDiagram.Attributes.GridX;
                gridY = mainDiagram.Attributes.GridY;

                gridPoint.X = Math.Floor(logPoint.X / gridX) * gridX;
                gridPoint.Y = Math.Floor(logPoint.Y / gridY) * gridY;
            }


            // As with the press, the diagram gets each move in both modes before show mode returns
            // early.
            diagram.OnMouseMove(logPoint);

            //in ShowMode
            if (ShowMode)
            {
                CheckShowModeAction(logPoint);
                return;
            }

            this.GetControlGraphics();

            try
            {
                bool dragged = false;
                // Any change from the rounded press point counts as dragging. Until then no
                // preview is drawn.
                if ((logPoint.X != logDownPoint.X) || (logPoint.Y != logDownPoint.Y))
                    dragged = true;

                AlfaDPoint mouseMove = state.ToLogPoint(point);
                switch (state.ActionType)
                {
                    // Draws the rubber band again. The previous rectangle is drawn over only once
                    // one exists, and then the new one is drawn. Normalized lets the drag go up or
                    // left: a start at (50,50) with the mouse at (20,30) gives a rectangle at
                    // (20,30) of size 30 by 20.
                    case AlfaDiagramActionType.Selecting:
                        Rectangle devBoundingRect = state.ToDevRect(selectRect.Normalized());
                        StartGdiOperations();
                        if (shapeChanged)
                            dc.ReversibleDotRectangle(devBoundingRect);
                        selectRect.BottomRight = mouseMove;
                        devBoundingRect = state.ToDevRect(selectRect.Normalized());
                        dc.ReversibleDotRectangle(devBoundingRect);
                        StopGdiOperations();
                        DisplaySelectRectangleMessage();
                        shapeChanged = true;
                        return;
                    case AlfaDiagramActionType.Positioning:
                        {
                            DisplayPosition(logPoint);
                            break;
                        }
                    // When idle, hovering reads which action the point would enable. Shift or Alt
                    // holds the current choice and only the position is shown.
                    case AlfaDiagramActionType.NoAction:
                    case AlfaDiagramActionType.EnabledAction:
                        // set state variable back to allow enabled actions without moving mouse
                        state.ActionType = AlfaDiagramActionType.NoAction;
                        DisplayPosition(logPoint);
                        if ((Control.ModifierKeys & Keys.Shift) != 0
                            || (Control.ModifierKeys & Keys.Alt) != 0)
                        {
                            break;
                        }
                        CheckEnabledAction(mouseMove);
                        return;
                    // Shift keeps the proportions while the new object is drawn out. The first
                    // drag erases the markers and draws the outline once. Later moves draw over
                    // the old outline, apply the step and draw it again.
                    case AlfaDiagramActionType.Creating:
                        bool scale = (Control.ModifierKeys & Keys.Shift) != 0;
                        if (shapeChanged)
                        {
                            StartGdiOperations();
                            ObjectDrawGdiReversableShape(state.Dragged);
                            state.Dragged.ContinueCreateStep(logPoint, scale);
                            ObjectDrawGdiReversableShape(state.Dragged);
                            StopGdiOperations();
                        }
                        else if (dragged)
                        {
                            DrawMarkers();
                            shapeChanged = true;
                            StartGdiOperations();
                            state.Dragged.ContinueCreateStep(logPoint, scale);
                            ObjectDrawGdiReversableShape(state.Dragged);
                            StopGdiOperations();
                        }
                        // prepare status message
                        String message = state.Dragged.GetActionMessage(state.ExecutedAction);

                        if (string.IsNullOrEmpty(message))
                        {
                            DisplayPosition(logPoint);
                        }
                        else
                        {
                            DisplayPositionMessage(message);
                        }
                        return;
                    // Resizing works like creating but uses Resize. The gray frame is drawn once
                    // when the drag begins.
                    case AlfaDiagramActionType.Resizing:
                        bool keepScale = (Control.ModifierKeys & Keys.Shift) != 0;
                        if (shapeChanged)
                        {
                            StartGdiOperations();
                            ObjectDrawGdiReversableShape(state.Dragged);
                            state.Dragged.Resize(logPoint, keepScale);
                            ObjectDrawGdiReversableShape(state.Dragged);
                            StopGdiOperations();
                        }
                        else if (dragged)
                        {
                            DrawMarkers();
                            state.Dragged.DrawGrayFrame();
                            shapeChanged = true;
                            StartGdiOperations();
                            state.Dragged.Resize(logPoint, keepScale);
                            ObjectDrawGdiReversableShape(state.Dragged);
                            StopGdiOperations();
                        }

                        // prepare status message
                        String resizeMessage = state.Dragged.GetActionMessage(state.ExecutedAction);

                        if (string.IsNullOrEmpty(resizeMessage))
                        {
                            DisplayPosition(logPoint);
                        }
                        else
                        {
                            DisplayPositionMessage(resizeMessage);
                        }
                        return;
                    case AlfaDiagramActionType.Moving:
                        // calculate move delta from last mouse down point
                        // note, for moving items we use absolute positions, not incremental ones
                        AlfaDSize moveDelta = logPoint - logDownPoint;
                        if (mainDiagram.Attributes.GridMode)
                        {
                            moveDelta = gridPoint - logDownGridPoint;
                        }

                        // Each selected item is moved by the same delta, first drawing over its
                        // previous outline when there is one and then drawing the new outline.
                        if (state.ExecutedAction == StandardDiagramObjectActions.MoveSelectedItems)
                        {
                            if (shapeChanged)
                            {
                                StartGdiOperations();
                                for (int i = 0; i < state.Selected.Count; i++)
                                {
                                    AlfaDiagramObject db = state.Selected[i];
                                    ObjectDrawGdiReversableShape(db);
                                    db.Move(ref moveDelta);
                                    ObjectDrawGdiReversableShape(db);
                                }
                                StopGdiOperations();
                            }
                            else if (dragged)
                            {
                                DrawMarkers();
                                for (int i = 0; i < state.Selected.Count; i++)
                                {
                                    state.Selected[i].DrawGrayFrame();
                                }
                                shapeChanged = true;
                                StartGdiOperations();

                                for (int i = 0; i < state.Selected.Count; i++)
                                {
                                    AlfaDiagramObject db = state.Selected[i];
                                    db.Move(ref moveDelta);
                                    ObjectDrawGdiReversableShape(db);
                                }
                                StopGdiOperations();
                            }

                            //status messages
                            if (state.Selected.Count == 1)
                            {
                                String moveMessage = state.Selected[0].GetActionMessage(state.ExecutedAction);

                                if (string.IsNullOrEmpty(moveMessage))
                                {
                                    DisplayPosition(logPoint);
                                }
                                else
                                {
                                    DisplayPositionMessage(moveMessage);
                                }
                            }
                            else
                            {
                                DisplayPosition(logPoint);
                            }
                            return;
                        }
                        else if (state.ExecutedAction == StandardDiagramObjectActions.MoveOneItem)
                        {
                            if (shapeChanged)
                            {
                                StartGdiOperations();
                                ObjectDrawGdiReversableShape(state.Dragged);
                                state.Dragged.Move(ref moveDelta);
                                ObjectDrawGdiReversableShape(state.Dragged);
                                StopGdiOperations();
                            }
                            else if (dragged)
                            {
                                DrawMarkers();
                                state.Dragged.DrawGrayFrame();
                                shapeChanged = true;
                                StartGdiOperations();
                                state.Dragged.Move(ref moveDelta);
                                ObjectDrawGdiReversableShape(state.Dragged);
                                StopGdiOperations();
                            }

                            // prepare status message
                            String moveMessage = state.Dragged.GetActionMessage(state.ExecutedAction);

                            if (string.IsNullOrEmpty(moveMessage))
                            {
                                DisplayPosition(logPoint);
                            }
                            else
                            {
                                DisplayPositionMessage(moveMessage);
                            }
                        }
                        break;
                }
            }
            finally
            {
                this.ReleaseControlGraphics();
            }
        }
    }
}
