/*
 * Implements the clipboard, delete, save, export, undo and view-setting commands of a diagram
 * editing panel. Copying runs in two stages: CreateClipInfo collects the selected objects and
 * serializes them into clipInfo, and then CopyNativeObjects, CopyAsBitmap or CopyAsMetafile
 * publishes that stored data. The Cm handlers perform the commands, and the matching Ce enablers
 * set a toolbar or menu item's Enabled state from ShowMode, the selection and the undo manager.
 * Most edits are wrapped in UndoManager.StartGroup/CloseGroup and set Modified. Rendering paths
 * save the shared coordinate systems on state, change them temporarily and restore them in finally
 * blocks.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using AlfaWin;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

#pragma warning disable CA1510
#pragma warning disable CA1822

namespace AlfaDesign
{
    /// <summary>
    /// This class provides support for designing and displaying Alfa diagrams.
    /// </summary>
    public partial class AlfaDiagramControl : Panel, IPresentationPanel
    {
        /// <summary>
        /// Create clipboard info.
        /// </summary>
        protected bool CreateClipInfo()
        {
            // Any clipboard data from an earlier copy is dropped first, so clipInfo stays null
            // whenever this method returns false.
            clipInfo = null;
            int clip = 0;

            // ClipboardEnumerate takes the counter by reference and marks objects with a
            // ClipNumber. Objects other than the selected ones can be marked, because the scans
            // below look at every diagram object rather than only the selection.
            for (int i = 0; i < state.Selected.Count; i++)
            {
                state.Selected[i].ClipboardEnumerate(ref clip);
            }
            // Marked objects that fail the copy check are unmarked here, so they are left out of
            // the collected list below.
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject o = diagram.Objects[i];
                if (o.ClipNumber != -1)
                {
                    if (!o.IsValid(AlfaDiagramObjectCheck.ForCopyToClipboard))
                    {
                        o.ClipNumber = -1;
                    }
                }
            }

            AlfaDiagramClipInfo ci = new AlfaDiagramClipInfo();
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject o = diagram.Objects[i];
                if (o.ClipNumber != -1)
                {
                    ci.Objects.Add(o);
                }
            }
            // The diagram gets a chance to change the list before it is tested for emptiness, so
            // the count check below sees the list after this hook has run.
            diagram.OnBeforeCopy(ci.Objects);
            if (ci.Objects.Count == 0)
            {
                // When nothing is left to copy, every clip number is reset to -1 so no object
                // keeps a mark from this attempt.
                for (int i = 0; i < diagram.Objects.Count; i++)
                {
                    diagram.Objects[i].ClipNumber = -1;
                }
                return false;
            }

            // This temporary diagram only serializes the live objects. The objects are added to
            // it, not copied, and are removed again before it is disposed.
            AlfaDiagram d = new AlfaDiagram(diagram);
            d.Reference = diagram.Reference;
            AlfaDRect r = AlfaDRect.Empty;
            // The first rectangle seeds r, and each later one is combined with | into a bounding
            // rectangle. For example, objects at (100,50)-(200,120) and (150,80)-(300,200) give r
            // = (100,50)-(300,200), a size of 200x150.
            for (int i = 0; i < ci.Objects.Count; i++)
            {
                AlfaDiagramObject o = ci.Objects[i];
                d.Objects.Add(o);
                if (i == 0)
                {
                    r = o.OccupiedRectangle();
                }
                else
                {
                    r = r | o.OccupiedRectangle();
                }
            }
            ci.Rect = r;
            // The temporary diagram is given a custom format exactly the size of the bounding
            // rectangle, so a paste receives a page that just fits the objects.
            d.Format = AlfaDiagramFormat.CustomFormatName;
            d.FormatSize = (Size)r.Size;
            d.CustomFormatSize = (Size)r.Size;

            // Objects are shifted by (-Left, -Top) so that the serialized copy starts at the
            // origin. In the example above each object moves by (-100,-50).
            AlfaDSize ds = new AlfaDSize(-r.Left, -r.Top);
            for (int i = 0; i < ci.Objects.Count; i++)
            {
                ci.Objects[i].Shift(ref ds);
            }

            ci.Buffer = new AlfaBuffer();
            d.PutIntoBuffer(ci.Buffer);

            // The same shift with its sign flipped, (+100,+50) in the example, restores the live
            // objects to their positions in the diagram. clipInfo therefore keeps live objects and
            // a Rect in diagram coordinates.
            ds.Width = -(ds.Width);
            ds.Height = -(ds.Height);
            for (int i = 0; i < ci.Objects.Count; i++)
            {
                ci.Objects[i].Shift(ref ds);
            }
            diagram.ResetClipNumbers();

            // Clearing the list first means the temporary diagram is disposed without the objects
            // that still belong to the live diagram.
            d.Objects.Clear();
            d.Dispose();

            clipInfo = ci;
            return true;
        }


        /// <summary>
        /// Copy native diagram objects into the windows clipboard.
        /// </summary>
        protected void CopyNativeObjects()
        {
            // Does nothing unless CreateClipInfo has succeeded. The buffer is published under the
            // "AlfaDiagram" format, which PasteNativeObjects and CePaste look for.
            if (clipInfo != null)
            {
                DataObject dataObj = new DataObject();
                dataObj.SetData("AlfaDiagram", false, clipInfo.Buffer);
                System.Windows.Forms.Clipboard.SetDataObject(dataObj);
            }
        }


        /// <summary>
        /// Copy diagram objects into the clipboard in the EMF form.
        /// </summary>
        protected void CopyAsMetafile()
        {
            if (clipInfo != null)
            {
                // Copies of both coordinate systems are taken so the finally block can restore the
                // view after the temporary mapping below.
                AlfaCoordinateSystem bcs = new AlfaCoordinateSystem(state.BaseCS);
                AlfaCoordinateSystem cs = new AlfaCoordinateSystem(state.CurrCS);

                Graphics dg = CreateGraphics();
                IntPtr dgHDC = dg.GetHdc();

                // The target is the clip rectangle padded by 2, with the window origin moved back
                // by 1, which leaves a one-unit margin on every side. For example, a 200x150 clip
                // at (100,50) gives r = (0,0)-(202,152) with the origin at (99,49).
                AlfaDRect r = new AlfaDRect(0, 0, clipInfo.Rect.Width + 2, clipInfo.Rect.Height + 2);
                AlfaDPoint o = clipInfo.Rect.TopLeft;
                o.X = o.X - 1;
                o.Y = o.Y - 1;
                state.CurrCS.WinExtent = new AlfaDSize(100, 100);
                AlfaDSize size = new AlfaDSize(state.InitExtent);
                state.CurrCS.Extent = size;
                state.CurrCS.WinOrigin = o;
                AlfaDPoint acso = new AlfaDPoint(0, 0);
                state.CurrCS.Origin = acso;
                state.UpdateBaseCoordinateSystem();
                state.PreviewMode = true;
                // The device rectangle is placed at (0,0) because drawing goes into a fresh
                // metafile, not into the panel.
                Rectangle dra = state.ToDevRect(r);
                dra.Location = new Point(0, 0);

                // The panel's device context is used as the reference for the metafile, and its
                // handle is released in the finally block.
                Metafile mf = new Metafile(dgHDC, dra, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
                Graphics gr = Graphics.FromImage(mf);
                AlfaGraphics g = new AlfaGraphics(gr);
                Brush b = new SolidBrush(Color.White);
                g.FillRectangle(b, dra);
                b.Dispose();
                // Drawing is redirected into the metafile graphics until RestoreGraphics runs in
                // the finally block.
                state.SetGraphics(g);

                try
                {
                    // The live objects are drawn through the temporary coordinate system. The
                    // shifted window origin maps them into the metafile without moving them.
                    for (int i = 0; i < clipInfo.Objects.Count; i++)
                    {
                        AlfaDiagramObject v = clipInfo.Objects[i];
                        v.Draw();
                    }
                }
                catch (Exception e)
                {
                    // A drawing failure is recorded in the diagram's ErrorState instead of being
                    // rethrown, and the test below then skips the clipboard.
                    diagram.ErrorState.Set(e);
                }
                finally
                {
                    state.RestoreGraphics();
                    gr.Dispose();
                    dg.ReleaseHdc(dgHDC);
                    dg.Dispose();
                    state.BaseCS.Set(bcs);
                    state.CurrCS.Set(cs);
                    state.PreviewMode = false;
                }
                if (!diagram.ErrorState.IsError)
                {
                    // The Win32 clipboard is opened directly with the panel's handle. If it cannot
                    // be opened, the metafile is disposed and nothing is copied.
                    if (!AlfaWin32.OpenClipboard(Handle))
                    {
                        mf.Dispose();
                        return;
                    }
                    AlfaWin32.EmptyClipboard();
                    IntPtr h = mf.GetHenhmetafile();
                    // The enhanced-metafile handle is handed to the clipboard under format code
                    // 14.
                    AlfaWin32.SetClipboardData(14, h);
                    AlfaWin32.CloseClipboard();
                }
                mf.Dispose();
            }
        }


        /// <summary>
        /// Copy diagram objects into the clipboard in a bmp form.
        /// </summary>
        protected void CopyAsBitmap()
        {
            if (clipInfo != null)
            {
                // Uses the same save, remap and restore sequence as CopyAsMetafile, but renders
                // into a Bitmap and does not switch on PreviewMode. The finally block still leaves
                // PreviewMode false.
                AlfaCoordinateSystem bcs = new AlfaCoordinateSystem(state.BaseCS);
                AlfaCoordinateSystem cs = new AlfaCoordinateSystem(state.CurrCS);

                AlfaDRect r = new AlfaDRect(0, 0, clipInfo.Rect.Width + 2, clipInfo.Rect.Height + 2);
                AlfaDPoint o = clipInfo.Rect.TopLeft;
                o.X = o.X - 1;
                o.Y = o.Y - 1;
                state.CurrCS.WinExtent = new AlfaDSize(100, 100);
                AlfaDSize size = new AlfaDSize(state.InitExtent);
                state.CurrCS.Extent = size;
                state.CurrCS.WinOrigin = o;
                AlfaDPoint acso = new AlfaDPoint(0, 0);
                state.CurrCS.Origin = acso;
                state.UpdateBaseCoordinateSystem();
                Rectangle dra = state.ToDevRect(r);
                dra.Location = new Point(0, 0);

                // The bitmap is sized from the device rectangle, so its pixel size depends on the
                // current InitExtent scaling as well as on the clip size.
                Bitmap img = new Bitmap(dra.Width, dra.Height);
                Graphics gr = Graphics.FromImage(img);
                AlfaGraphics g = new AlfaGraphics(gr);
                Brush b = new SolidBrush(Color.White);
                g.FillRectangle(b, dra);
                b.Dispose();
                state.SetGraphics(g);

                try
                {
                    for (int i = 0; i < clipInfo.Objects.Count; i++)
                    {
                        AlfaDiagramObject v = (clipInfo.Objects[i]);
                        v.Draw();
                    }
                }
                catch (Exception e)
                {
                    diagram.ErrorState.Set(e);
                }
                finally
                {
                    state.RestoreGraphics();
                    gr.Dispose();
                    state.BaseCS.Set(bcs);
                    state.CurrCS.Set(cs);
                    state.PreviewMode = false;
                }
                if (!diagram.ErrorState.IsError)
                {
                    // On success the bitmap passes to the clipboard data object and is not
                    // disposed here. It is disposed only when drawing failed.
                    DataObject dataObj = new DataObject();
                    dataObj.SetData(DataFormats.Bitmap, img);
                    System.Windows.Forms.Clipboard.SetDataObject(dataObj);
                }
                else
                {
                    img.Dispose();
                }
            }
        }


        /// <summary>
        /// Get image from diagram.
        /// </summary>
        /// <param name="bMetafile">Metafile or bitmap flag</param>
        protected Image GetDiagramImage(bool bMetafile)
        {
            // The view's coordinate systems are saved because the converter renders through shared
            // state, and they are restored afterwards whatever the conversion set.
            AlfaCoordinateSystem bcs = new AlfaCoordinateSystem(state.BaseCS);
            AlfaCoordinateSystem cs = new AlfaCoordinateSystem(state.CurrCS);
            AlfaDiagramImage cimServer = new ();
            // An empty DevSize and a zoom factor of 1.0 are passed to the converter. bMetafile
            // selects a metafile or a bitmap result.
            cimServer.DevSize = System.Drawing.Size.Empty;
            cimServer.Metafile = bMetafile;
            cimServer.ZoomFactor = 1.0;
            AlfaDiagramConverter converter = new AlfaDiagramConverter(dm, dm.ModelSource);

            Image result = null;
            // Returns null when CreateImage reports failure, so callers receive either the
            // converter's image or null.
            if (converter.CreateImage(cimServer, diagram) == true)
            {
                result = cimServer.Image;
            }
            state.BaseCS.Set(bcs);
            state.CurrCS.Set(cs);
            state.PreviewMode = false;

            return result;
        }


        /// <summary>
        /// Paste objects from the native clipboard.
        /// </summary>
        protected AlfaDiagramObjectArray PasteNativeObjects()
        {
            // Returns null without any change when the clipboard holds no data, no "AlfaDiagram"
            // entry, or data of neither accepted type.
            IDataObject dataObj = System.Windows.Forms.Clipboard.GetDataObject();
            if (dataObj == null)
            {
                return null;
            }
            object obj = null;
            obj = dataObj.GetData("AlfaDiagram", false);
            if (obj == null)
            {
                return null;
            }
            AlfaBuffer buffer = null;
            // The stored data can come back either as the AlfaBuffer object itself or as a
            // MemoryStream of its bytes, and both forms are accepted.
            if (obj is AlfaBuffer)
            {
                buffer = (AlfaBuffer)obj;
            }
            if (obj is MemoryStream)
            {
                buffer = new AlfaBuffer(((MemoryStream)obj).ToArray());
            }
            if (buffer == null)
            {
                return null;
            }

            ResetStatusPanel();
            // The buffer is reset before it is read.
            buffer.Reset();

            // A temporary diagram built from the live one deserializes the objects. They are then
            // moved into the live diagram, and the temporary diagram is emptied before it is
            // disposed.
            var d = new AlfaDiagram(diagram);
            d.GetFromBuffer(buffer);
            GetControlGraphics();
            var ret = new AlfaDiagramObjectArray(d.Objects.Count);
            try
            {
                // The previous selection is cleared before the new objects are added.
                DeselectItems();
                AlfaDRect r = AlfaDRect.Empty;
                for (int i = 0; i < d.Objects.Count; i++)
                {
                    AlfaDiagramObject o = d.Objects[i];
                    // Each pasted object is attached to the live diagram and its view state,
                    // flagged as new, and given a fresh unique id, so ids from the copy source are
                    // not reused.
                    diagram.SetOwner(o);
                    o.State = state;
                    o.New = true;
                    o.UniqueId = diagram.GetUniqueId();
                    SetObjectDesignName(o);
                    diagram.Objects.Add(o);
                    // Each creation is recorded as its own undo command. CmPaste wraps the whole
                    // paste in one undo group.
                    AlfaDiagramCommand command = new AlfaDiagramCommandCreate(diagram, o);
                    diagram.UndoManager.AddCommand(command);
                    Modified = true;
                    // The pasted bounding rectangle is accumulated the same way as in
                    // CreateClipInfo.
                    if (i == 0)
                    {
                        r = o.OccupiedRectangle();
                    }
                    else
                    {
                        r = r | o.OccupiedRectangle();
                    }
                    ret.Add(o);
                }

                // Clip numbers carried in the serialized data are cleared, and each object adds
                // the areas it covers to backRectangles, which are then passed to state and
                // repainted.
                AlfaDRectArray backRectangles = new AlfaDRectArray(10);

                for (int i = 0; i < ret.Count; i++)
                {
                    AlfaDiagramObject o = ret[i];
                    o.ClipNumber = -1;
                    o.UpdateRectangles(backRectangles);
                }

                diagram.OnPasted(ret);
                state.MoveBackRectangles(backRectangles);
                UpdateDiagramWindow(backRectangles);
                // Emptying the object list before Dispose keeps the pasted objects, now owned by
                // the live diagram, out of the temporary diagram's disposal.
                d.Objects.Clear();
                d.Dispose();
            }
            finally
            {
                ReleaseControlGraphics();
            }

            UpdateStatusPanel();
            UpdatePropertyGrid();
            // Returns the pasted objects in buffer order. CmPaste uses this array as the new
            // selection.
            return ret;
        }



        /// <summary>
        /// Deletes the selected items from the document.
        /// </summary>
        /// <param name="bGraphicsOnly">Delete only graphical representation flag</param>
        protected void DeleteSelectedItems(bool bGraphicsOnly)
        {
            // Control graphics are acquired for the whole operation and released in finally, even
            // if a delete hook throws.
            GetControlGraphics();
            try
            {
                // Markers are drawn while the selection still exists, before any object is
                // removed.
                DrawMarkers();
                ResetStatusPanel();
                bool b = true;
                // A graphics-only delete skips the diagram's OnBeforeDelete, OnDeleting and
                // OnDeleted hooks. A false result from OnBeforeDelete cancels the delete, but the
                // selection is still cleared below.
                if (!bGraphicsOnly)
                {
                    b = diagram.OnBeforeDelete(state.Selected);
                }
                if (b)
                {
                    // With undo active, every selected object is removed by RemoveCascade inside
                    // one undo group, and bGraphicsOnly has no effect on this branch.
                    if (diagram.UndoManager.IsActive)
                    {
                        diagram.UndoManager.StartGroup();
                        // The index never advances, so this loop ends only as each call removes
                        // the item at index 0 from Selected.
                        for (int i = 0; i < state.Selected.Count;)
                        {
                            state.Selected[i].RemoveCascade();
                            Modified = true;
                        }
                        diagram.UndoManager.CloseGroup();
                    }
                    else
                    {
                        // Without undo, OnDeleting can veto an object. That object is dropped from
                        // the selection and the loop stops, so later selected objects are not
                        // deleted.
                        for (int i = 0; i < state.Selected.Count;)
                        {
                            AlfaDiagramObject dobj = state.Selected[i];
                            if (bGraphicsOnly || diagram.OnDeleting(dobj))
                            {
                                dobj.Dispose();
                            }
                            else
                            {
                                state.Selected.Remove(dobj);
                                break;
                            }
                            Modified = true;
                        }
                    }
                }
                // The selection is emptied whatever happened above, including a cancelled or
                // stopped delete.
                state.Selected.Clear();

                if (b && !bGraphicsOnly)
                {
                    diagram.OnDeleted();
                }
                // The areas collected in state.BackRectangles during removal are repainted, and
                // the list is then cleared for the next operation.
                UpdateDiagramWindow(state.BackRectangles);
                state.BackRectangles.Clear();
            }
            finally
            {
                ReleaseControlGraphics();
            }

            UpdateStatusPanel();
            UpdatePropertyGrid();
        }


        /// <summary>
        /// Fits the dissplay the the actual window.
        /// </summary>
        /// <param name="bUpdateWindow">Update window flag</param>
        protected void FitToWindow(bool bUpdateWindow)
        {
            // Fits with the TrackFull zoom mode.
            FitToWindow(AlfaDiagramZoomState.TrackFull, bUpdateWindow);
        }


        /// <summary>
        /// Fits the dissplay the the actual window.
        /// </summary>
        /// <param name="fitIndex">Fit index</param>
        /// <param name="bUpdateWindow">Update window flag</param>
        public void FitToWindow(int fitIndex, bool bUpdateWindow)
        {
            // Title diagrams are fitted to the paper layout size rather than to the diagram's
            // initial logical size.
            Size isize = diagram.GetLogInitSize();
            if (diagram is AlfaDiagramTitle)
            {
                isize = (Size)adp.GetPaperLayoutSize();
            }
            // A 10x10 margin is added, so for example an 800x600 diagram is fitted as 810x610 into
            // the panel's client size.
            isize = isize + new Size(10, 10);
            Size cs = ClientRectangle.Size;

            zoomState.ZoomIndex = fitIndex;
            zoomState.RecalculateZoomScaling(cs, isize);
            // The zoom index is set to fitIndex, the scaling is recalculated for the client size,
            // and the computed ZoomSize is applied. Scrolling is then reset to the default window
            // origin.
            zoomState.SetZoomIndex(zoomState.ZoomSize);
            AlfaDPoint thisOrg = new AlfaDPoint(state.DefWinOrigin);
            DisplayZoomSize();
            UpdateScrollState(thisOrg);
            if (bUpdateWindow)
            {
                UpdateDiagramWindow();
                UpdateRulers(AlfaDiagramRuler.Both);
            }
        }



        /// <summary>
        /// Command Handler of the "Update items" command
        /// </summary>
        protected void CmDiagramRescan(object sender, EventArgs ev)
        {
            ResetStatusPanel();
            // Layout mode is switched off during the rescan and restored in finally. All changes
            // made by the rescan form a single undo group.
            bool b = diagram.LayoutMode;
            diagram.LayoutMode = false;
            diagram.UndoManager.StartGroup();
            try
            {
                // The diagram is marked dirty before Rescan.
                diagram.Dirty = true;
                diagram.Rescan();
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                diagram.LayoutMode = b;
            }
            UpdateDiagramWindow();
            UpdateStatusPanel();
        }


        /// <summary>
        /// Saves the diagram to the database.
        /// </summary>
        public void SaveDiagram()
        {
            // Does nothing in design mode. Otherwise, when a user is present, a lock on the
            // diagram's reference name held by a different session triggers a warning, and
            // declining it cancels the save.
            if (!mainDiagram.DesignMode)
            {
                AlfaModelSource ms = dm.ModelSource;
                if (ms.User != null)
                {
                    try
                    {
                        string name = mainDiagram.Reference.ToString();
                        if (ms.LockExists(name) &&
                            !ms.LockExists(name, ms.User.SessionId))
                        {
                            if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Another user is currently updating this diagram. Concurrent editing can damage the diagram content. Would you like to proceed with saving your changes?")))
                            {
                                return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AlfaGui.ShowError(this, e);
                        mainDiagram.ErrorState.Set(e);
                        return;
                    }
                }

                Cursor oldCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;

                try
                {
                    // The error state is cleared so that CmDiagramSave afterwards sees only errors
                    // from this save.
                    mainDiagram.ErrorState.Clear();
                    ResetStatusPanel();

                    // When the diagram has a change-legend item, a change comment is created
                    // before saving and the legend items are rescanned and repainted after the
                    // save succeeds.
                    bool bwci = HasChangeLegendItem();
                    if (bwci)
                    {
                        CreateChangeComment();
                    }

                    dm.SaveRuntimeDiagram(mainDiagram, dm.ModelSource);
                    // orgName is updated and Modified is cleared only after SaveRuntimeDiagram
                    // returns without throwing. The undo managers then recompute their
                    // modification state.
                    orgName = mainDiagram.Name;
                    Modified = false;
                    mainDiagram.RecalculateUndoManagersModification();

                    if (bwci)
                    {
                        RescanChangeLegendItems();
                        Invalidate();
                    }
                }
                catch (Exception e)
                {
                    mainDiagram.ErrorState.Set(e);
                }
                finally
                {
                    Cursor.Current = oldCursor;
                    UpdateStatusPanel();
                }
            }
        }


        /// <summary>
        /// Handles the Save Diagram command.
        /// </summary>
        protected void CmDiagramSave(object sender, System.EventArgs args)
        {
            SaveDiagram();
            if (mainDiagram.ErrorState.IsError)
            {
                AlfaGui.ShowError(Tr.Translate("The diagram cannot be saved.") + "\r\n" +
                    Tr.Translate("The reason: ") + mainDiagram.ErrorState.Message);
            }
        }


        /// <summary>
        /// Command enabler for Save Diagram command.
        /// </summary>
        protected void CeDiagramSave(ToolStripItem anItem)
        {
            // Enabled only outside ShowMode and only when there are unsaved changes.
            anItem.Enabled = (!ShowMode && Modified);
        }


        /// <summary>
        /// Handles the entering and exiting the Layout Mode.
        /// </summary>
        protected void CmLayoutMode(object sender, System.EventArgs args)
        {
            // Toggles layout mode, rebuilds the toolbox items, and marks the diagram as modified.
            mainDiagram.SetLayoutMode(!mainDiagram.LayoutMode);
            CreateToolboxItems();
            Modified = true;
        }


        /// <summary>
        /// Command enabler for the Layout Mode command.
        /// </summary>
        protected void CeLayoutMode(ToolStripItem anItem)
        {
            anItem.Enabled = true;
            (anItem as AlfaDesignMenuItem).Checked = mainDiagram.LayoutMode;
        }


        /// <summary>
        /// Command enabler for Delete command.
        /// </summary>
        protected void CeDelete(ToolStripItem anItem)
        {
            // Cut uses the same condition as this enabler, and the handlers repeat the check so
            // that calls made while the item is disabled do nothing.
            anItem.Enabled = !ShowMode && state.Selected.Count > 0;
        }


        /// <summary>
        /// Command Handler of the "Delete" command
        /// </summary>
        protected void CmDelete(object sender, System.EventArgs args)
        {
            if (ShowMode || state.Selected.Count == 0)
            {
                return;
            }

            DeleteSelectedItems(false);
        }


        /// <summary>
        /// Command enabler for Cut command.
        /// </summary>
        protected void CeCut(ToolStripItem anItem)
        {
            anItem.Enabled = !ShowMode && state.Selected.Count > 0;
        }



        /// <summary>
        /// Command Handler of the "Cut" command
        /// </summary>
        protected void CmCut(object sender, System.EventArgs args)
        {
            if (ShowMode || state.Selected.Count == 0)
            {
                return;
            }
            // The delete runs whether or not the copy produced clipboard data. CmCopy returns
            // early when CreateClipInfo yields nothing.
            CmCopy(sender, args);
            CmDelete(sender, args);
        }


        /// <summary>
        /// Command enabler for Undo command.
        /// </summary>
        protected void CeUndo(ToolStripItem anItem)
        {
            // Undo and Redo are enabled only outside ShowMode and only when the undo manager
            // reports a step is available. Their handlers check the same conditions.
            anItem.Enabled = !ShowMode && diagram.UndoManager.CanUndo;
        }


        /// <summary>
        /// Command Handler of the "Undo" command
        /// </summary>
        protected void CmUndo(object sender, System.EventArgs args)
        {
            if (ShowMode || !diagram.UndoManager.CanUndo)
            {
                return;
            }
            Undo();
        }


        /// <summary>
        /// Command enabler for Redo command.
        /// </summary>
        protected void CeRedo(ToolStripItem anItem)
        {
            anItem.Enabled = !ShowMode && diagram.UndoManager.CanRedo;
        }


        /// <summary>
        /// Command Handler of the "Redo" command
        /// </summary>
        protected void CmRedo(object sender, System.EventArgs args)
        {
            if (ShowMode || !diagram.UndoManager.CanRedo)
            {
                return;
            }
            Redo();
        }


        /// <summary>
        /// Performs an undo operation.
        /// </summary>
        protected void Undo()
        {
            // Modified takes the value returned by Undo, so undoing back to a saved state can
            // clear it.
            Modified = diagram.UndoManager.Undo();
            UpdatePropertyGrid();
            MakeSureVisibleSelection();
            UpdateDiagramWindow();
        }


        /// <summary>
        /// Performs a redo operation.
        /// </summary>
        protected void Redo()
        {
            // Redo sets Modified from the undo manager's result, the same way Undo does.
            Modified = diagram.UndoManager.Redo();
            UpdateDiagramWindow();
            UpdatePropertyGrid();
            MakeSureVisibleSelection();
        }


        /// <summary>
        /// Makes sure that the selection is visible after selecting an item.
        /// </summary>
        protected void MakeSureVisibleSelection()
        {
            // Scrolls only when the selection's bounding rectangle does not touch the visible
            // logical area. A partly visible selection is left where it is.
            if (state.Selected.Count == 0)
            {
                return;
            }
            AlfaDRect r = state.Selected.OccupiedRectangle();
            AlfaDRect c = state.ToLogRect(ClientRectangle);

            if (!r.Touches(c))
            {
                // The scroll target is the selection's top-left corner less 5 units on each axis,
                // so (300,400) becomes (295,395) before conversion to device coordinates.
                AlfaDPoint p = r.TopLeft;
                p.Offset(-5, -5);
                Point dp = state.ToDevPoint(p);
                AutoScrollPosition = new Point(dp.X, dp.Y);
            }
        }


        /// <summary>
        /// Command enabler for Copy command.
        /// </summary>
        protected void CeCopy(ToolStripItem anItem)
        {
            // A single selected link cannot be copied, but a link can be copied as part of a
            // selection of two or more objects.
            anItem.Enabled = !ShowMode && state.Selected.Count > 0 &&
                ((state.Selected.Count == 1 && !state.Selected[0].IsLink)
                || state.Selected.Count > 1);
        }


        /// <summary>
        /// Command Handler of the "Copy" command
        /// </summary>
        protected void CmCopy(object sender, System.EventArgs args)
        {
            if (state.Selected.Count == 0)
            {
                return;
            }
            // Nothing is placed on the clipboard when CreateClipInfo finds no copyable objects.
            if (!CreateClipInfo())
            {
                return;
            }
            CopyNativeObjects();
        }


        /// <summary>
        /// Command enabler for Copy As Graphics command.
        /// </summary>
        protected void CeCopyAsGraphics(ToolStripItem anItem)
        {
            anItem.Enabled = !ShowMode && state.Selected.Count > 0 &&
                ((state.Selected.Count == 1 && !state.Selected[0].IsLink)
                || state.Selected.Count > 1);
        }


        /// <summary>
        /// Command Handler of the "Copy As Graphics" command
        /// </summary>
        protected void CmCopyAsGraphics(object sender, System.EventArgs args)
        {
            if (state.Selected.Count == 0)
            {
                return;
            }
            if (!CreateClipInfo())
            {
                return;
            }
            // This handler publishes the clip data as a bitmap.
            CopyAsBitmap();
        }


        /// <summary>
        /// Command enabler for Paste command.
        /// </summary>
        protected void CePaste(ToolStripItem anItem)
        {
            // Enabled only when the clipboard holds the "AlfaDiagram" format. Clipboard access
            // errors are logged and leave the item disabled.
            bool bEnabled = false;
            try
            {
                IDataObject dt = System.Windows.Forms.Clipboard.GetDataObject();
                if (dt != null)
                {
                    if (dt.GetDataPresent("AlfaDiagram", false))
                    {
                        bEnabled = true;
                    }
                }
            }
#pragma warning disable CA1031
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
#pragma warning restore CA1031
            anItem.Enabled = bEnabled;
        }


        /// <summary>
        /// Command Handler of the "Paste" command
        /// </summary>
        protected void CmPaste(object sender, System.EventArgs args)
        {
            // The whole paste, including object creation, the rescan and the selection command, is
            // wrapped in one undo group.
            diagram.UndoManager.StartGroup();
            try
            {
                AlfaDiagramObjectArray selected = PasteNativeObjects();
                if (selected != null && selected.Count > 0)
                {
                    // A rescan runs after the objects are added. Pasted objects that then fail the
                    // edit check are dropped from the new selection.
                    CmDiagramRescan(null, null);

                    // The loop runs backwards so that RemoveAt does not shift elements that have
                    // not been visited yet.
                    for (int i = selected.Count - 1; i >= 0; i--)
                    {
                        if (!selected[i].IsValid(AlfaDiagramObjectCheck.ForEdit))
                        {
                            selected.RemoveAt(i);
                        }
                    }
                    if (selected.Count > 0)
                    {
                        // The selection is recorded as an undo command and then executed, and the
                        // markers are drawn for the new selection.
                        AlfaDiagramCommandSelect c = new AlfaDiagramCommandSelect(diagram, selected, true);
                        diagram.UndoManager.AddCommand(c);
                        c.Execute();
                        GetControlGraphics();
                        try
                        {
                            DrawMarkers();
                        }
                        finally
                        {
                            ReleaseControlGraphics();
                        }
                    }
                }
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
            }
        }



        /// <summary>
        /// Handles the Save As... command.
        /// </summary>
        protected void CmSaveAs(object sender, EventArgs ev)
        {
            ResetStatusPanel();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The dialog offers image types plus XML. The branch taken below depends on the chosen
            // file's extension, compared in lowercase.
            string s = Tr.Translate("All Pictures") + " (*.png;*.emf;*.jpeg;*.jpg;*.tiff;*.tif;*.bmp;*.dib)|*.png;*.emf;*.jpeg;*.jpg;*.tiff;*.tif;*.bmp;*.dib";
            s = s + "|XML File (*.xml)|*.xml";
            saveFileDialog.Filter = s;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string fileName = saveFileDialog.FileName;
            FileInfo d = new FileInfo(fileName);
            Cursor oldCursor = null;
            try
            {
                oldCursor = Cursor;
                Cursor = Cursors.WaitCursor;

                var ext = d.Extension.ToLowerInvariant();
                // XML export writes the main diagram as a UTF-8 document, and the writer is closed
                // even if writing fails.
                if (ext == ".xml")
                {
                    AlfaXmlWriter writer = null;
                    try
                    {
                        writer = new AlfaXmlWriter(saveFileDialog.FileName, System.Text.Encoding.UTF8);
                        writer.WriteStartDocument();
                        mainDiagram.WriteXml(writer);
                        writer.WriteEndDocument();
                    }
                    finally
                    {
                        if (writer != null)
                        {
                            writer.Close();
                        }
                    }
                    // Each branch returns from inside the try, and the finally block still
                    // restores the cursor.
                    return;
                }

                if (ext == ".png")
                {
                    // PNG uses the bitmap form of the diagram image.
                    var image = GetDiagramImage(false);
                    image.Save(fileName, ImageFormat.Png);
                    image.Dispose();
                    return;
                }

                if (ext == ".emf")
                {
                    var image = GetDiagramImage(true);
                    // The EMF handle is copied straight to a file through Win32. The temporary
                    // copy's handle is deleted right away, and then the source handle and the
                    // returned image are released.
                    IntPtr emf = ((Metafile)image).GetHenhmetafile();
                    AlfaWin32.DeleteEnhMetaFile(
                        AlfaWin32.CopyEnhMetaFile(emf, fileName));
                    AlfaWin32.DeleteEnhMetaFile(emf);
                    image.Dispose();
                    return;
                }

                // Other extensions go to ParseImageFormat with their original case. An extension
                // it does not recognise yields null and an error message.
                var imgmt = AlfaImage.ParseImageFormat(d.Extension);
                if (imgmt == null)
                {
                    AlfaGui.ShowError(Tr.Translate("Unknown image format: " + d.Extension));
                    return;
                }

                var bitmap = GetDiagramImage(false);
                bitmap.Save(fileName, imgmt);
                bitmap.Dispose();
                return;
            }
            catch (Exception e)
            {
                // Export errors are shown to the user and not rethrown.
                AlfaGui.ShowError(this, e);
            }
            finally
            {
                if (oldCursor != null)
                {
                    this.Cursor = oldCursor;
                }
            }
        }


        /// <summary>
        /// Command Handler of the "Reset Background Shape" command
        /// </summary>
        protected void CmResetItemsBackgroundShape(object sender, System.EventArgs ev)
        {
            // For each user item whose toolbox diagram has a visible background shape, that shape
            // is applied to the item and both the item and the diagram are marked modified. No
            // undo command is recorded.
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject o = diagram.Objects[i];
                if (o is AlfaDiagramUserItem)
                {
                    AlfaDiagramUserItem it = (AlfaDiagramUserItem)o;
                    AlfaDiagram toolBoxDiagram = it.FindToolboxDiagram();
                    if (toolBoxDiagram != null && toolBoxDiagram.VisibleBackgroundShape)
                    {
                        it.VisibleBackgroundShape = true;
                        it.SetShapeAttributes(toolBoxDiagram.BackgroundShape);
                        it.Modified = true;
                        diagram.Modified = true;
                    }
                }
            }
        }


        /// <summary>
        /// Command Handler of the "Set View Settings" command
        /// </summary>
        protected void CmSetViewSettings(object sender, System.EventArgs ev)
        {
            AlfaDiagramDescription dd = diagram.DiagramDef;
            AlfaNodeDescriptionArray nodes = dd.Nodes;
            AlfaToStringArray allArray = new AlfaToStringArray();
            // The list holds every node type, each node's groups and every connection type, each
            // wrapped with its display name. It is then sorted.
            for (int i = 0; i < nodes.Count; i++)
            {
                AlfaNodeDescription node = nodes[i];
                AlfaToString ts = new AlfaToString(node, node.ShowName);
                allArray.Add(ts);
                for (int j = 0; j < node.Groups.Count; j++)
                {
                    AlfaNodeGroup g = node.Groups[j];
                    ts = new AlfaToString(g, g.ShowName);
                    allArray.Add(ts);
                }
            }
            AlfaConnectionDescriptionArray connections = dd.Connections;
            for (int i = 0; i < connections.Count; i++)
            {
                AlfaConnectionDescription conn = connections[i];
                AlfaToString ts = new AlfaToString(conn, conn.ShowName);
                allArray.Add(ts);
            }
            allArray.Sort();
            // The view settings store the hidden entries, so the entries preselected in the dialog
            // are all entries minus the hidden ones.
            AlfaToStringArray hidden = diagram.ViewSettings.GetToStringObjects();
            AlfaToStringArray shown = allArray.Difference(hidden);

            AlfaSelectObjectsDlg l = new AlfaSelectObjectsDlg(allArray, shown);
            l.ShowDialog(this);
            l.Dispose();
            // Nothing changes unless the dialog returned OK.
            if (l.DialogResult != DialogResult.OK)
            {
                return;
            }
            ArrayList ls = l.Selection;
            shown.Clear();
            for (int i = 0; i < ls.Count; i++)
            {
                shown.Add(ls[i] as AlfaToString);
            }
            // The old settings are captured before the new hidden set, all entries minus the
            // user's selection, is stored. The undo command can then switch between the old and
            // new strings.
            AlfaStrArray oldSettings = diagram.ViewSettings.GetObjectStrings();
            diagram.ViewSettings.SetToStringObjects(allArray.Difference(shown));
            bool oldLayoutMode = diagram.LayoutMode;
            // The rescan runs with layout mode off inside one undo group, and layout mode is
            // restored in finally.
            diagram.LayoutMode = false;
            diagram.UndoManager.StartGroup();
            try
            {
                AlfaDiagramCommandDiagramViewSettings c =
                    new AlfaDiagramCommandDiagramViewSettings(diagram, oldSettings, diagram.ViewSettings.GetObjectStrings());
                diagram.UndoManager.AddCommand(c);
                diagram.Dirty = true;
                diagram.Engine.Rescan();
                // The selection is checked after the rescan, before the window is repainted.
                CheckSelection();
                UpdateDiagramWindow();
                Modified = true;
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                diagram.LayoutMode = oldLayoutMode;
            }
        }


        /// <summary>
        /// Command Handler of the "Send To Back" command
        /// </summary>
        protected void CmSendToBack(object sender, System.EventArgs args)
        {
            if (state.Selected.Count == 0)
            {
                return;
            }
            diagram.UndoManager.StartGroup();

            // Each object from GetOrderedList is moved to index 0 in turn, so the order among them
            // is reversed. For example, [A, B] ends as B at index 0 followed by A.
            AlfaDiagramObjectArray objs = diagram.GetOrderedList(state.Selected);
            for (int i = 0; i < objs.Count; i++)
            {
                var o = objs[i];
                o.MoveToIndex(0, true);
            }
            // The moves form one undo group.
            diagram.UndoManager.CloseGroup();
            Modified = true;
            UpdateDiagramWindow();
        }
    }
}
