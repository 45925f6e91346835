/*
 * Menu and toolbar command handlers for the diagram control. Each Cm method reacts to a command,
 * and each Ce method sets a ToolStripItem's Enabled, Checked or Text from the current state. The
 * handlers share the fields state, diagram and zoomState, which SetCurrentStateInfo swaps when the
 * view moves between the main diagram, its header and its footer. Edits are recorded through
 * diagram.UndoManager, sometimes bracketed by StartGroup/CloseGroup, then redrawn with
 * UpdateDiagramWindow. Marker drawing runs between GetControlGraphics and ReleaseControlGraphics.
 * Print commands wrap their dialogs with adp.AddHandlers and adp.RemoveHandlers.
 */
using System;
using QuanoLix;
using BellaTra;
using AlfaWin;
using ZendeLin.PropGridDescriptors.UIThemes;
using AlfaCore;
using PrideRen;
using System.Drawing;
using System.Windows.Forms;
using FlexCel.Core;
using System.Drawing.Printing;
using System.Security.Permissions;

using NetDraw = System.Drawing;

namespace AlfaDesign;

public partial class AlfaDiagramControl : Panel, IPresentationPanel
{
    #region commands
    /// <summary>
    /// Moves every selected object to the end of diagram.Objects, one at a time, inside one undo
    /// group so a single undo reverts all the moves.
    /// </summary>
    protected void CmMoveToFront(object sender, EventArgs args)
    {
        // Returning here, before StartGroup, keeps an empty undo group from being recorded.
        if (state.Selected.Count == 0)
            return;

        diagram.UndoManager.StartGroup();

        // Each object is moved to the end in list order, so the last object in this list finishes
        // last in diagram.Objects.
        AlfaDiagramObjectArray selObjs = diagram.GetOrderedList(state.Selected);
        for (int i = 0; i < selObjs.Count; i++)
            selObjs[i].MoveToIndex(diagram.Objects.Count, true);

        diagram.UndoManager.CloseGroup();

        Modified = true;
        UpdateDiagramWindow();
    }

    /// <summary>
    /// Applies the diagram's standard object order, recording an undo command only when that order
    /// differs from the current one.
    /// </summary>
    protected void CmStandardReorder(object sender, EventArgs ev)
    {
        AlfaDiagramObjectArray orderedObjects = diagram.GetStandardOrderedObjects(diagram.Objects);

        bool bModified = false;
        // The loop indexes diagram.Objects with the count of orderedObjects, so the ordered array
        // must not be longer than Objects.
        for (int i = 0; i < orderedObjects.Count; i++)
            if (!(orderedObjects[i] == diagram.Objects[i]))
            {
                // The first differing position is enough to require a reorder, so the scan stops
                // there.
                bModified = true;
                break;
            }

        // When every position matches, nothing is recorded, Modified stays unchanged and no redraw
        // happens.
        if (bModified)
        {
            AlfaDiagramCommandDiagramOrder command = new AlfaDiagramCommandDiagramOrder(diagram, orderedObjects);
            // The command goes onto the undo stack first and is then executed to apply the new
            // order.
            diagram.UndoManager.AddCommand(command);

            command.Execute();
            Modified = true;
            UpdateDiagramWindow();
        }
    }

    /// <summary>
    /// Collapses the links similar to the first selected item; any other selected items are
    /// ignored, and the command does nothing unless that first item is a link with similar links.
    /// </summary>
    protected void CmCollapseSimilarLinks(object sender, EventArgs args)
    {
        if (state.Selected.Count == 0)
            return;
        if (!(state.Selected[0] is AlfaDiagramLink))
            return;
        AlfaDiagramLink link = (AlfaDiagramLink)state.Selected[0];
        if (!link.HasSimilarLinks(false, true))
            return;

        //Collapse similar links
        link.CollapseSimilarLinks();
        Modified = true;

        //Update screen
        AlfaDRectArray oldBoundaries = new AlfaDRectArray();
        // Collects rectangles from the draw state into oldBoundaries; UpdateDiagramWindow receives
        // them below.
        state.MoveBackRectangles(oldBoundaries);

        // Graphics are acquired before DrawMarkers and released in the finally block, even if
        // drawing or the window update throws.
        GetControlGraphics();
        try
        {
            DrawMarkers();

            UpdateDiagramWindow(oldBoundaries);
        }
        finally
        {
            ReleaseControlGraphics();
        }
    }

    /// <summary>
    /// Mirror of CmCollapseSimilarLinks: same guards on the first selected item, but it calls
    /// HasSimilarLinks with the flags reversed and expands instead of collapsing.
    /// </summary>
    protected void CmExpandSimilarLinks(object sender, EventArgs args)
    {
        if (state.Selected.Count == 0)
            return;
        if (!(state.Selected[0] is AlfaDiagramLink))
            return;
        AlfaDiagramLink link = (AlfaDiagramLink)state.Selected[0];
        if (!link.HasSimilarLinks(true, false))
            return;

        //Expand similar links
        link.ExpandSimilarLinks();
        Modified = true;

        //Update screen
        AlfaDRectArray oldBoundaries = new AlfaDRectArray();
        state.MoveBackRectangles(oldBoundaries);

        GetControlGraphics();
        try
        {
            DrawMarkers();

            UpdateDiagramWindow(oldBoundaries);
        }
        finally
        {
            ReleaseControlGraphics();
        }
    }

    /// <summary>
    /// Replaces a bitmap item's image. The item comes from the Tag of the menu item that raised the
    /// event, so the sender must be an AlfaDesignMenuItem.
    /// </summary>
    protected void CmSetImage(object sender, EventArgs args)
    {
        // Unless the Tag holds an AlfaDiagramBitmap, the command does nothing.
        if (((AlfaDesignMenuItem)sender).Tag == null || !(((AlfaDesignMenuItem)sender).Tag is AlfaDiagramBitmap))
            return;

        AlfaDiagramBitmap bitmapItem = (AlfaDiagramBitmap)((AlfaDesignMenuItem)sender).Tag;
        AlfaDiagramPropertyInfo info = new AlfaDiagramPropertyInfo(bitmapItem, "ImagePath");
        // The ImagePath value is captured before SetBitmapImage runs, so the recorded command
        // holds both the old and the new path.
        info.FillSourceValue();
        // When SetBitmapImage returns false, nothing is recorded or marked modified. On success
        // the command is only added to the undo stack, not executed, because the image has already
        // been changed.
        if (SetBitmapImage(bitmapItem))
        {
            info.FillTargetValue();
            AlfaDiagramCommandModifyProperty command = new AlfaDiagramCommandModifyProperty(diagram, bitmapItem, info);
            diagram.UndoManager.AddCommand(command);

            bitmapItem.Modified = true;
            diagram.Modified = true;
            (diagram.State.Owner as Control).Invalidate();
        }
    }

    /// <summary>
    /// Zooms in one step. The logical point at device (0,0) is taken before the zoom changes,
    /// because that conversion depends on the current scaling; UpdateScrollState then receives it.
    /// If ZoomIn returns false, nothing is refreshed.
    /// </summary>
    protected void CmViewZoomIn(object sender, EventArgs ev)
    {
        AlfaDPoint logTopLeft = state.ToLogPoint(new NetDraw.Point(0, 0));

        if (zoomState.ZoomIn())
        {
            DisplayZoomSize();
            UpdateScrollState(logTopLeft);
            UpdateDiagramWindow();
            UpdateRulers(AlfaDiagramRuler.Both);
        }
    }

    /// <summary>
    /// Same sequence as CmViewZoomIn, but it zooms out.
    /// </summary>
    protected void CmViewZoomOut(object sender, EventArgs ev)
    {
        AlfaDPoint logTopLeft = state.ToLogPoint(new NetDraw.Point(0, 0));

        if (zoomState.ZoomOut())
        {
            DisplayZoomSize();
            UpdateScrollState(logTopLeft);
            UpdateDiagramWindow();
            UpdateRulers(AlfaDiagramRuler.Both);
        }
    }

    protected void CmViewFitToWindow(object sender, EventArgs ev)
    {
        FitToWindow(true);
    }

    /// <summary>
    /// Zooms in by one. When the zoom is not yet in a constant one-step mode, the first call only
    /// switches into that mode at the current ZoomSize and counts as a change. For example, with
    /// ZoomStep 10, the first click keeps the size and the next click calls ZoomIn. No scroll
    /// anchor is recorded here.
    /// </summary>
    protected void CmViewZoomAdd1(object sender, EventArgs ev)
    {
        bool bZoom = false;
        if (zoomState.ZoomStep != 1 || !zoomState.ConstantZoomStep)
        {
            zoomState.SetZoomScaling(zoomState.ZoomSize);
            zoomState.SetZoomIndex(zoomState.ZoomSize);
            zoomState.ZoomStep = 1;
            zoomState.ConstantZoomStep = true;
            bZoom = true;
        }
        else
            bZoom = zoomState.ZoomIn();
        if (bZoom)
        {
            DisplayZoomSize();
            UpdateDiagramWindow();
            UpdateRulers(AlfaDiagramRuler.Both);
        }
    }

    /// <summary>
    /// Same mode switch as CmViewZoomAdd1, then zooms out by one step on later calls.
    /// </summary>
    protected void CmViewZoomSubtract1(object sender, EventArgs ev)
    {
        bool bZoom = false;
        if (zoomState.ZoomStep != 1 || !zoomState.ConstantZoomStep)
        {
            zoomState.SetZoomScaling(zoomState.ZoomSize);
            zoomState.SetZoomIndex(zoomState.ZoomSize);
            zoomState.ZoomStep = 1;
            zoomState.ConstantZoomStep = true;
            bZoom = true;
        }
        else
            bZoom = zoomState.ZoomOut();
        if (bZoom)
        {
            DisplayZoomSize();
            UpdateDiagramWindow();
            UpdateRulers(AlfaDiagramRuler.Both);
        }
    }

    /// <summary>
    /// Lets the user pick a zoom in a dialog that edits zoomState directly. The view is refreshed
    /// only when the dialog returns OK and ZoomSize has changed.
    /// </summary>
    protected void CmViewZoom(object sender, EventArgs ev)
    {
        AlfaDPoint logTopLeft = state.ToLogPoint(new NetDraw.Point(0, 0));
        Size logViewExtent = GetDiagramViewExtent();

        int oldZoom = zoomState.ZoomSize;
        AlfaDiagramZoomDlg dlg = new AlfaDiagramZoomDlg(zoomState, ClientSize, logViewExtent);
        // The result is stored before Dispose so it can be checked after the dialog is gone.
        DialogResult dlgResult = dlg.ShowDialog(this);
        dlg.Dispose();
        if (dlgResult == DialogResult.OK)
            if (oldZoom != zoomState.ZoomSize)
            {
                // A tracked zoom is recomputed to fit the client area against the padded view
                // extent; otherwise the scaling follows the chosen ZoomSize.
                if (zoomState.IsZoomTracked())
                    zoomState.RecalculateZoomScaling(ClientSize, logViewExtent);
                else
                    zoomState.SetZoomScaling(zoomState.ZoomSize);
                DisplayZoomSize();
                UpdateScrollState(logTopLeft);
                UpdateDiagramWindow();
                UpdateRulers(AlfaDiagramRuler.Both);
            }
    }

    /// <summary>
    /// Toggles the property grid: shows it when hidden, hides it when visible.
    /// </summary>
    protected void CmViewPropertiesView(object sender, EventArgs ev)
    {
        if (!diagramRTE.DesignManager.PropertyGrid.Visible)
        {
            diagramRTE.DesignManager.ShowPropertyGrid();
            return;
        }
        
        diagramRTE.DesignManager.HidePropertyGrid();
    }
    /// <summary>
    /// Checks the menu entry while the property grid is visible; the item must be an
    /// AlfaDesignMenuItem.
    /// </summary>
    protected void CeViewPropertiesView(ToolStripItem anItem)
    {
        ((AlfaDesignMenuItem)anItem).Checked = diagramRTE.DesignManager.PropertyGrid.Visible;
    }

    /// <summary>
    /// Prints the diagram through a print dialog. Page settings are loaded from the diagram and
    /// print handlers are attached before the dialog opens; the handlers are removed after printing
    /// or cancelling.
    /// </summary>
    protected void CmPrint(object sender, EventArgs ev)
    {
        System.Windows.Forms.PrintDialog dlg = new System.Windows.Forms.PrintDialog();
        dlg.Document = diagramRTE.PrintDoc;
        adp.SetDefaultPageSettingsFromDiagram();
        adp.AddHandlers();
        // With a printer present, the dialog offers a page range that starts as page 1 to page 1.
        if (adp.HasPrinter)
        {
            dlg.AllowSomePages = true;
            dlg.Document.PrinterSettings.FromPage = 1;
            dlg.Document.PrinterSettings.ToPage = 1;
        }
        dlg.UseEXDialog = true;

        DialogResult dlgResult = dlg.ShowDialog(this);
        dlg.Dispose();
        if (dlgResult == DialogResult.OK)
        {
            try
            {
                diagramRTE.PrintDoc.Print();
            }
            catch (Exception exc)
            {
                // Printing errors are stored in diagram.ErrorState instead of propagating to the
                // caller.
                diagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        UpdateStatusPanel();
        adp.RemoveHandlers();
    }
    /// <summary>
    /// Printing is enabled only when adp reports a printer.
    /// </summary>
    protected void CePrint(ToolStripItem anItem)
    {
        anItem.Enabled = adp.HasPrinter;
    }

    /// <summary>
    /// Shows a print preview. PreviewMode is set on the main diagram's state, not on the current
    /// diagram's, and the finally block resets it, removes the handlers and disposes the dialog
    /// even if the preview throws.
    /// </summary>
    protected void CmPrintPreview(object sender, EventArgs ev)
    {        
        System.Windows.Forms.PrintPreviewDialog dlg = new System.Windows.Forms.PrintPreviewDialog();
        dlg.Document = diagramRTE.PrintDoc;
        adp.AddHandlers();
        mainDiagram.State.PreviewMode = true;
        try
        {
            dlg.ShowDialog(this);
        }
        catch (Exception exc)
        {
            diagram.ErrorState.Set(exc, AppError.Error);
        }
        finally
        {
            UpdateStatusPanel();
            mainDiagram.State.PreviewMode = false;
            adp.RemoveHandlers();
            dlg.Dispose();
        }
    }
    /// <summary>
    /// Enabled only when adp reports a printer.
    /// </summary>
    protected void CePrintPreview(ToolStripItem anItem)
    {
        anItem.Enabled = adp.HasPrinter;
    }

    /// <summary>
    /// Edits page settings. The defaults are filled from the diagram first so the dialog opens with
    /// the diagram's settings, and the default paper size is updated whatever the dialog result.
    /// </summary>
    protected void CmPrintSetup(object sender, EventArgs ev)
    {
        adp.SetDefaultPageSettingsFromDiagram();
        System.Windows.Forms.PageSetupDialog pageSetupDialog = new System.Windows.Forms.PageSetupDialog();
        pageSetupDialog.Document = diagramRTE.PrintDoc;
        DialogResult dlgResult = pageSetupDialog.ShowDialog(this);
        pageSetupDialog.Dispose();
        adp.UpdateDefaultPaperSize();

        // Changes are written back only when the dialog returns OK and the settings differ. Titles
        // are then rescanned, and a header or footer view with tracked zoom is refitted to the new
        // paper.
        if (dlgResult == System.Windows.Forms.DialogResult.OK && adp.IsPageSettingsModified(true))
        {
            adp.SetDiagramPageSettingsFromDefaultPage(true);
            RescanTitles();
            mainDiagram.Modified = true;
            if (diagram is AlfaDiagramTitle && zoomState.IsZoomTracked())
                TrackWindowZooming(true, false);
            // This top-left point is taken after any refit, so it uses the new scaling.
            AlfaDPoint logTopLeft = state.ToLogPoint(new NetDraw.Point(0, 0));
            UpdateScrollState(logTopLeft);
            UpdateDiagramWindow();
        }
    }
    /// <summary>
    /// Enabled only when adp reports a printer.
    /// </summary>
    protected void CePrintSetup(ToolStripItem anItem)
    {
        anItem.Enabled = adp.HasPrinter;
    }

    protected void CmProperties(object sender, EventArgs args)
    {
        diagramRTE.DesignManager.ShowPropertyGrid();
    }
    protected void CmExecuteSQL(AlfaUniEntry entry) 
    {
        
    }

    #endregion

    #region Diagram Header / Footer
    /// <summary>
    /// Toggles between the main diagram and its header. The header is created if missing, and its
    /// state info is built once and cached in headerInfo. The paper size is applied on each switch,
    /// so page setup changes reach the header.
    /// </summary>
    protected void CmViewHeader(
            object sender, EventArgs ev)
    {
        if (IsHeader(diagram))
        {
            SwitchToDiagram(mainInfo);
        }
        else
        {
            AlfaDiagramTitle newTitle = mainDiagram.Header;
            if (newTitle == null)
                newTitle = mainDiagram.CreateDiagramTitle(
                        AlfaDiagramTitleType.Header);

            if (headerInfo == null)
            {
                // The header view starts at the default window origin; CreateTitleStateInfo turns
                // this point into the initial scroll position.
                AlfaDPoint dp = new AlfaDPoint(state.DefWinOrigin);
                headerInfo = CreateTitleStateInfo(newTitle, dp);
            }

            AlfaDSize sizelog = adp.GetPaperLayoutSize();
            newTitle.SetPaperSize(sizelog);
            SwitchToDiagram(headerInfo);
        }
    }
    /// <summary>
    /// The item reads "Diagram" while the header is shown, so it offers the way back, and "Header"
    /// otherwise.
    /// </summary>
    protected void CeViewHeader(ToolStripItem anItem)
    {
        if (diagram == mainDiagram.Header)
            anItem.Text = Tr.Translate("Diagram");
        else
            anItem.Text = Tr.Translate("Header");
    }

    /// <summary>
    /// Toggles between the main diagram and its footer, caching the footer's state info in
    /// footerInfo in the same way as the header.
    /// </summary>
    protected void CmViewFooter(
            object sender, EventArgs ev)
    {
        if (IsFooter(diagram))
        {
            SwitchToDiagram(mainInfo);
        }
        else
        {
            AlfaDiagramTitle newTitle = mainDiagram.Footer;
            if (newTitle == null)
                newTitle = mainDiagram.CreateDiagramTitle(
                        AlfaDiagramTitleType.Footer);

            AlfaDSize sizelog = adp.GetPaperLayoutSize();
            if (footerInfo == null)
            {
                // The footer view starts at the bottom of the page: Y = origin.Y + paper height -
                // (FooterMargin + footer height). For example, origin (0,0), height 1100, margin
                // 50 and footer height 100 give Y = 950.
                NetDraw.Point pp = state.DefWinOrigin;
                AlfaDPoint dp = new AlfaDPoint(pp.X,
                            pp.Y + sizelog.Height -
                            (mainDiagram.Attributes.FooterMargin +
                            newTitle.FormatSize.Height));
                footerInfo = CreateTitleStateInfo(newTitle, dp);
            }

            newTitle.SetPaperSize(sizelog);
            SwitchToDiagram(footerInfo);
        }
    }
    /// <summary>
    /// Reads "Diagram" while the footer is shown and "Footer" otherwise.
    /// </summary>
    protected void CeViewFooter(ToolStripItem anItem)
    {
        if (diagram == mainDiagram.Footer)
            anItem.Text = Tr.Translate("Diagram");
        else
            anItem.Text = Tr.Translate("Footer");
    }

    /// <summary>
    /// Builds a new draw state and zoom state for a title diagram and assigns the draw state to
    /// aDiagram.State. The local zoomState shadows the field, so the control's current zoom is left
    /// untouched.
    /// </summary>
    protected AlfaDiagramStateInfo CreateTitleStateInfo(AlfaDiagram aDiagram, AlfaDPoint topLeft)
    {
        AlfaDiagramStateInfo info = new AlfaDiagramStateInfo();

        AlfaDiagramDrawState ds = new AlfaDiagramDrawState(this, options,
                dm.ModelSource.GuiScheme);
        ds.SetInitialState();
        aDiagram.State = ds;

        AlfaDiagramZoomState zoomState = new AlfaDiagramZoomState(ds);
        // SetFullWidthZoomState converts sizes through aZoomState.State after rescaling, so the
        // zoom governs ds; it therefore has to run before ToDevPoint below.
        SetFullWidthZoomState(zoomState);

        info.Diagram = aDiagram;
        info.State = ds;
        info.ZoomState = zoomState;

        NetDraw.Point dp = ds.ToDevPoint(topLeft);
        // The scroll position is the negated device point. For example, a top-left that maps to
        // device (0,800) becomes scroll position (0,-800).
        info.CurrScrollPosition = new NetDraw.Point(-dp.X, -dp.Y);

        return info;
    }
    /// <summary>
    /// Fits the paper layout, padded by 10 units each way, to the client width. If a horizontal
    /// scroll bar is shown, its height is added back to the target height.
    /// </summary>
    protected void SetFullWidthZoomState(AlfaDiagramZoomState aZoomState)
    {
        int hBar = SystemInformation.HorizontalScrollBarHeight;
        int vBar = SystemInformation.VerticalScrollBarWidth;

        Size logViewExtent = (Size)adp.GetPaperLayoutSize();
        logViewExtent = logViewExtent + new Size(10, 10);

        Size zoomTarget = ClientRectangle.Size;
        if (HScroll)
            zoomTarget.Height += hBar;
        aZoomState.ZoomIndex = AlfaDiagramZoomState.TrackWidth;
        aZoomState.RecalculateZoomScaling(zoomTarget, logViewExtent);

        // The computed ZoomSize is then stored as the index, as in the other zoom commands.
        aZoomState.SetZoomIndex(aZoomState.ZoomSize);
        Size devViewExtent = aZoomState.State.ToDevSize(new AlfaDSize(logViewExtent));

        // When no vertical bar is shown yet but the scaled paper is taller than the target, the
        // bar's width is subtracted and the zoom refitted. For example, an 800-pixel target with a
        // 17-pixel bar is refitted to 783.
        if (!VScroll)
            if (devViewExtent.Height > zoomTarget.Height)
            {
                zoomTarget.Width -= vBar;
                aZoomState.ZoomIndex = AlfaDiagramZoomState.TrackWidth;
                aZoomState.RecalculateZoomScaling(zoomTarget, logViewExtent);

                aZoomState.SetZoomIndex(aZoomState.ZoomSize);
            }
    }

    /// <summary>
    /// Deactivation saves the scroll position into the outgoing info before SetCurrentStateInfo
    /// replaces the fields.
    /// </summary>
    protected void SwitchToDiagram(AlfaDiagramStateInfo anInfo)
    {
        DeactivateInternalDiagram();
        ActivateInternalDiagram(anInfo);
    }

    protected void DeactivateInternalDiagram()
    {
        SaveCurrentStateInfo();
        // Clears the grid so it no longer holds an object from the diagram being left.
        propertyGrid.SelectedObject = null;
    }

    /// <summary>
    /// After the fields are swapped, the menu and toolbox are rebuilt for the new diagram, the
    /// action is reset to Select, and the view is refreshed using the restored scroll position.
    /// </summary>
    protected void ActivateInternalDiagram(AlfaDiagramStateInfo anInfo)
    {
        SetCurrentStateInfo(anInfo);
        
        RemoveDiagramMainMenu();
        CreateDiagramMainMenu();
        
        CreateToolboxItems();
        
        state.ActionType = AlfaDiagramActionType.NoAction;
        SetEnabledAction((AlfaDiagramObjectAction)StandardDiagramPositionActions.Select);
        state.ExecutedAction = StandardDiagramPositionActions.Select;

        DisplayZoomSize();
        UpdatePropertyGrid();
        UpdateScrollState();
        UpdateDiagramWindow();
        UpdateRulers(AlfaDiagramRuler.Both);
    }

    /// <summary>
    /// True only for an AlfaDiagramTitle of Header type; false for the main diagram and for null.
    /// </summary>
    protected bool IsHeader(AlfaDiagram aDiagram)
    {
        if (aDiagram is AlfaDiagramTitle && ((AlfaDiagramTitle)aDiagram).TitleType
                                        == AlfaDiagramTitleType.Header)
            return true;
        else
            return false;
    }

    /// <summary>
    /// True only for an AlfaDiagramTitle of Footer type.
    /// </summary>
    protected bool IsFooter(AlfaDiagram aDiagram)
    {
        if (aDiagram is AlfaDiagramTitle && ((AlfaDiagramTitle)aDiagram).TitleType
                                        == AlfaDiagramTitleType.Footer)
            return true;
        else
            return false;
    }

    /// <summary>
    /// The scroll position is a Point value held in a separate field, so it has to be copied back
    /// into the info explicitly.
    /// </summary>
    protected void SaveCurrentStateInfo()
    {
        if (currInfo != null)
        {
            currInfo.CurrScrollPosition = currScrollPosition;
        }
    }

    protected void SetCurrentStateInfo(AlfaDiagramStateInfo anInfo)
    {
        state = anInfo.State;
        diagram = anInfo.Diagram;
        zoomState = anInfo.ZoomState;
        currScrollPosition = anInfo.CurrScrollPosition;
        // The toolbox selections are cleared because ActivateInternalDiagram rebuilds the toolbox
        // after this call.
        selectedToolboxButton = null;
        selectedToolboxObject = null;

        currInfo = anInfo;
    }
    #endregion

    #region Format commands
    /// <summary>
    /// Aligns the selected objects. At least one selected object must not be a link, and nothing
    /// happens in ShowMode or with an empty selection.
    /// </summary>
    protected void CmFormatAlign(object sender, EventArgs ev)
    {
        if (ShowMode || state.Selected.Count == 0)
            return;
        
        bool bHasLink = false;
        int itemsCount = 0;
        for (int i = 0; i < state.Selected.Count; i++)
        {
            AlfaDiagramObject obj = state.Selected[i];
            if (obj.IsLink)
                bHasLink = true;
            else
                itemsCount++;
        }
        if (itemsCount <= 0)
        {
            if (bHasLink)
                AlfaGui.ShowError(Tr.Translate("The selected items have links."));
            else
                AlfaGui.ShowError(Tr.Translate("There are not enough objects to be aligned."));
            return;
        }
        // This local shadows the control's options field that CreateTitleStateInfo uses.
        AlfaDiagramAlignOptions options = new AlfaDiagramAlignOptions();
        AlfaDiagramAlignDlg dlg = new AlfaDiagramAlignDlg(options);
        DialogResult dlgResult = dlg.ShowDialog(this);
        dlg.Dispose();
        if (dlgResult != DialogResult.OK)
            return;

        GetControlGraphics();
        try
        {
            DrawMarkers();

            AlfaDiagramAlignManager alignManager = new AlfaDiagramAlignManager(diagram);
            alignManager.Options = options;
            AlfaDRectArray oldObjectRectangles = new AlfaDRectArray(state.Selected.Count);
            // Align fills oldObjectRectangles. A non-empty result counts as a change: those
            // rectangles are repainted and the diagram is marked modified. When it is empty, only
            // DrawMarkers is called again.
            alignManager.Align(state.Selected, oldObjectRectangles);
            if (oldObjectRectangles.Count > 0)
            {
                UpdateDiagramWindow(oldObjectRectangles);
                Modified = true;
            }
            else
                DrawMarkers();
        }
        finally
        {
            ReleaseControlGraphics();
        }
    }
    /// <summary>
    /// Enabled under the same conditions that let CmFormatAlign proceed past its first check.
    /// </summary>
    protected void CeFormatAlign(ToolStripItem anItem)
    {
        anItem.Enabled = !ShowMode && state.Selected.Count > 0;
    }

    /// <summary>
    /// Resizes the selected objects through the same align manager. The dialog is seeded with the
    /// first non-link object's occupied size, truncated to int, so 120.7 becomes 120.
    /// </summary>
    protected void CmFormatSize(object sender, EventArgs ev)
    {
        if (ShowMode || state.Selected.Count == 0)
            return;
        
        bool bHasLink = false;
        int itemsCount = 0;
        AlfaDiagramObject otalObj = null;
        for (int i = 0; i < state.Selected.Count; i++)
        {
            AlfaDiagramObject obj = state.Selected[i];
            if (obj.IsLink)
                bHasLink = true;
            else
            {
                if (otalObj == null)
                    otalObj = obj;
                itemsCount++;
            }
        }
        if (itemsCount <= 0)
        {
            if (bHasLink)
                AlfaGui.ShowError(Tr.Translate("The selected items have links."));
            else
                AlfaGui.ShowError(Tr.Translate("There are not enough objects to be aligned."));
            return;
        }

        AlfaDiagramAlignOptions options = new AlfaDiagramAlignOptions();
        if (otalObj != null)
        {
            AlfaDRect drTotal = otalObj.OccupiedRectangle();
            options.Width = (int)drTotal.Width;
            options.Height = (int)drTotal.Height;
        }
        AlfaDiagramAlignSizeDlg dlg = new AlfaDiagramAlignSizeDlg(options);
        DialogResult dlgResult = dlg.ShowDialog(this);
        dlg.Dispose();
        if (dlgResult != DialogResult.OK)
            return;

        GetControlGraphics();
        try
        {
            DrawMarkers();

            AlfaDiagramAlignManager alignManager = new AlfaDiagramAlignManager(diagram);
            alignManager.Options = options;
            AlfaDRectArray oldObjectRectangles = new AlfaDRectArray(state.Selected.Count);
            alignManager.Align(state.Selected, oldObjectRectangles);
            if (oldObjectRectangles.Count > 0)
            {
                UpdateDiagramWindow(oldObjectRectangles);
                Modified = true;
            }
            else
                DrawMarkers();
        }
        finally
        {
            ReleaseControlGraphics();
        }
    }
    /// <summary>
    /// Enabled under the same conditions as CeFormatAlign.
    /// </summary>
    protected void CeFormatSize(ToolStripItem anItem)
    {
        anItem.Enabled = !ShowMode && state.Selected.Count > 0;
    }

    #endregion
    #region Edit Commands
    /// <summary>
    /// Selects all objects that pass the ForSelect check. The deselection and the selection share
    /// one undo group; if no object qualifies, the group holds only the deselection.
    /// </summary>
    protected void CmSelectAll(object sender, EventArgs ev)
    {
        #region Select All
        GetControlGraphics();
        try
        {
            diagram.UndoManager.StartGroup();

            DeselectItems();
            if (diagram.Objects.Count > 0)
            {
                AlfaDiagramObjectArray selObjects = new AlfaDiagramObjectArray(diagram.Objects.Count);
                for (int i = 0; i < diagram.Objects.Count; i++)
			    {
                    AlfaDiagramObject ado = diagram.Objects[i];
                    if (ado.IsValid(AlfaDiagramObjectCheck.ForSelect))
                        selObjects.Add(ado);
            }

                if (selObjects.Count > 0)
                {
                    AlfaDiagramCommandSelect command = new AlfaDiagramCommandSelect(diagram, selObjects, true);
                    diagram.UndoManager.AddCommand(command);

                    command.Execute();
                }
            }

            diagram.UndoManager.CloseGroup();

            DrawMarkers();
        }
        finally
        {
            ReleaseControlGraphics();
        }
        #endregion
    }

    /// <summary>
    /// Like CmSelectAll, but it keeps only enabled objects that pass the ForSelect check.
    /// </summary>
    protected void CmSelectEnabled(AlfaUniEntry entry)
    {
        #region Select Enabled
        GetControlGraphics();
        try
        {
            diagram.UndoManager.StartGroup();

            DeselectItems();

            AlfaDiagramObjectArray selObjects = new AlfaDiagramObjectArray(diagram.Objects.Count);
            for (int i = 0; i < diagram.Objects.Count; i++)
				{
                    AlfaDiagramObject ado = diagram.Objects[i];
                if (ado.Enabled && ado.IsValid(AlfaDiagramObjectCheck.ForSelect))
                    selObjects.Add(ado);
            }

            if (selObjects.Count > 0)
            {
                AlfaDiagramCommandSelect command = new AlfaDiagramCommandSelect(diagram, selObjects, true);
                diagram.UndoManager.AddCommand(command);

                command.Execute();
            }

            diagram.UndoManager.CloseGroup();

            DrawMarkers();
        }
        finally
        {
            ReleaseControlGraphics();
        }
        #endregion
    }

    /// <summary>
    /// Like CmSelectEnabled, but it keeps only disabled objects.
    /// </summary>
    protected void CmSelectDisabled(AlfaUniEntry entry)
    {
        #region Select Disabled
        GetControlGraphics();
        try
        {
            diagram.UndoManager.StartGroup();

            DeselectItems();

            AlfaDiagramObjectArray selObjects = new AlfaDiagramObjectArray(diagram.Objects.Count);
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                    AlfaDiagramObject ado = diagram.Objects[i];
                if (!ado.Enabled && ado.IsValid(AlfaDiagramObjectCheck.ForSelect))
                        selObjects.Add(ado);
                }

            if (selObjects.Count > 0)
            {
                AlfaDiagramCommandSelect command = new AlfaDiagramCommandSelect(diagram, selObjects, true);
                diagram.UndoManager.AddCommand(command);

                command.Execute();
            }

            diagram.UndoManager.CloseGroup();

            DrawMarkers();
        }
        finally
        {
            ReleaseControlGraphics();
        }
        #endregion
    }

    /// <summary>
    /// Deletes the header after confirmation, and only while the main diagram is shown. Clearing
    /// headerInfo makes the next header view build fresh state info; no undo command is recorded
    /// here.
    /// </summary>
    protected void CmDeleteHeader(object sender, EventArgs ev)
    {
        if (diagram != mainDiagram)
            return;
        if (mainDiagram.Header == null)
            return;

        if (AlfaGui.ShowWarningYesNo(
                Tr.Translate("Are you sure that you want to delete the header?")))
        {
            mainDiagram.DeleteDiagramTitle(
                    AlfaDiagramTitleType.Header);
            headerInfo = null;
        }
    }

    /// <summary>
    /// Deletes the footer under the same rules as CmDeleteHeader, clearing footerInfo.
    /// </summary>
    protected void CmDeleteFooter(object sender, EventArgs ev)
    {
        if (diagram != mainDiagram)
            return;
        if (mainDiagram.Footer == null)
            return;

        if (AlfaGui.ShowWarningYesNo(
                Tr.Translate("Are you sure that you want to delete the footer?")))
        {
            mainDiagram.DeleteDiagramTitle(
                    AlfaDiagramTitleType.Footer);
            footerInfo = null;
        }
    }

    /// <summary>
    /// Deletes the selected items after a yes/no confirmation.
    /// </summary>
    protected void CmDeleteSelectedGraphics(object sender, EventArgs ev)
    {
        if (AlfaGui.ShowWarningYesNo(
                Tr.Translate("Are you sure that you want to delete the selected items (graphics only)?")))
            DeleteSelectedItems(true);
    }
    #endregion
    #region Support Methods
    /// <summary>
    /// Returns the logical extent used for zoom fitting: the paper layout for a title diagram when
    /// a printer exists, otherwise the diagram's initial size, padded by 10 each way. For example,
    /// 800x600 becomes 810x610.
    /// </summary>
    protected Size GetDiagramViewExtent()
    {
        Size logViewExtent = Size.Empty;
        if (diagram is AlfaDiagramTitle && adp.HasPrinter)
            logViewExtent = (Size)adp.GetPaperLayoutSize();
        else
            logViewExtent = diagram.GetLogInitSize();

        logViewExtent = logViewExtent + new Size(10, 10);
        return logViewExtent;
    }

    /// <summary>
    /// Acts only when the zoom tracks the window. bUpdate chooses an immediate redraw over
    /// Invalidate, which defers the repaint.
    /// </summary>
    protected void TrackWindowZooming(bool bCheckRulers, bool bUpdate)
    {
        if (zoomState.IsZoomTracked())
        {
            Size logViewExtent = GetDiagramViewExtent();
            zoomState.RecalculateZoomScaling(ClientSize, logViewExtent);
            DisplayZoomSize();
            UpdateScrollState();

            if (bUpdate)
                UpdateDiagramWindow();
            else
                Invalidate();

            if (bCheckRulers)
                UpdateRulers(AlfaDiagramRuler.Both);
        }
    }

    /// <summary>
    /// Scans the main diagram, whatever diagram is current, for a change-legend user item and stops
    /// at the first match.
    /// </summary>
    protected bool HasChangeLegendItem()
    {
        bool bHasLeg = false;
        for (int i = 0; i < mainDiagram.Objects.Count; i++)
            if (mainDiagram.Objects[i] is AlfaDiagramUserItem &&
                    ((AlfaDiagramUserItem)mainDiagram.Objects[i]).ItemSource == "SystemItems:ChangeLegend")
            {
                bHasLeg = true;
                break;
            }
        return bHasLeg;
    }

    
    /// <summary>
    /// Edits the main diagram's change comment in a text dialog; cancelling leaves the comment
    /// unchanged.
    /// </summary>
    protected void CreateChangeComment()
    {
        AlfaTextDlg dlg = new AlfaTextDlg();
        dlg.Text = Tr.Translate("Diagram change comment");
        dlg.Content = mainDiagram.ChangeComment;
        DialogResult dlgResult = dlg.ShowDialog(this);
        dlg.Dispose();
        if (dlgResult == System.Windows.Forms.DialogResult.OK)
            mainDiagram.ChangeComment = dlg.Content;
    }

    /// <summary>
    /// Points each change-legend item at the main diagram's reference, rescans it, and then passes
    /// all collected items to the manager in a single call.
    /// </summary>
    protected void RescanChangeLegendItems()
    {
        AlfaDiagramUserItemArray items = new AlfaDiagramUserItemArray();
        for (int i = 0; i < mainDiagram.Objects.Count; i++)
            if (mainDiagram.Objects[i] is AlfaDiagramUserItem)
            {
                AlfaDiagramUserItem item = (AlfaDiagramUserItem)mainDiagram.Objects[i];
                if (item.ItemSource == "SystemItems:ChangeLegend")
                {
                    item.ObjRef = mainDiagram.Reference;
                    item.Rescan();
                    items.Add(item);
                }
            }
        ((IAlfaDiagramManager)dm).FillDiagramShapeProperties(items, mainDiagram, true);
    }
    #endregion

    #region GDI Log
    /// <summary>
    /// GetHdc locks the Graphics object until ReleaseHdc is called, so each call here must be
    /// paired with StopGdiOperations before GDI+ drawing resumes.
    /// </summary>
    protected void StartGdiOperations()
    {
        nint hdc = state.Graphics.Graphics.GetHdc();
        dc.Init(hdc);
    }

    protected void StopGdiOperations()
    {
        // The handle is read before Flush so that the same handle is released afterwards, and
        // pending output is flushed while the handle is still valid.
        nint hmdc = dc.Hdc;
        dc.Flush();

        state.Graphics.Graphics.ReleaseHdc(hmdc);
    }
    #endregion
}
