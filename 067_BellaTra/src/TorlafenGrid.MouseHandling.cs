/*
 * Handles mouse input on the grid's panels, together with the row and column geometry those
 * handlers need. OnMouseDown hit-tests the clicked panel with GetHit, stores the result in curHit
 * and dispatches on the button and hit position. A right click builds a context menu whose
 * commands share a single-item clipboard. A left click sorts, selects, records a drag box, starts
 * a row or column resize by clipping the cursor, or opens a cell editor. OnMouseUp completes any
 * resize recorded in curHit and then clears it. Row heights are kept in rowHeightTable in units of
 * defRowHeight, and pixel offsets are summed from the current yScroll and xScroll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using QuanoLix;
using AlfaCore;
using System.Drawing.Drawing2D;

namespace BellaTra {
  public partial class AlfaGrid : System.Windows.Forms.UserControl
  {
    #region Event Handlers
    /// <summary>
    /// Builds and shows a context menu for a right click. On a column header it offers Hide, one
    /// Unhide entry per hidden column, Copy, and Paste when a column is on the clipboard. On a data
    /// cell it offers row Copy and Paste. Each entry's Tag carries the column info or row the
    /// command acts on. Every path returns false.
    /// </summary>
    protected virtual bool RightMouseDown(object sender, System.Windows.Forms.MouseEventArgs e, GridHit aHit) {
      if (aHit.Position == GridPosition.ColHeader && aHit.ColInfo != null) {
        if (ds == null || ds.Info == null || aHit.ColInfo == null) {
          return false;
        }

        AlfaDataSetColInfoArray hiddenColumns = ds.Info.GetHiddenColumns();
        this.currentContextMenu = new AlfaContextMenu();

        // Hide is offered only while the hidden count stays below the column count minus one. E.g.
        // with 5 columns and 3 hidden, 3 < 4 allows hiding the clicked column, which still leaves
        // one column shown.
        if (aHit.ColInfo.CanHide && hiddenColumns.Count < (ds.Info.Columns.Count - 1)) {
          AlfaUniEntry entry = new AlfaUniEntry("hideColumn", Tr.Translate("Hide"), null, false);
          entry.Handler += new ActionHandler(CmHideColumn);
          entry.Tag = aHit.ColInfo;
          this.currentContextMenu.AddEntry(entry);
        }

        if (hiddenColumns.Count > 0) {
          // A separator is added only when entries already exist, so the menu never starts with
          // one.
          if (this.currentContextMenu.Entries.Count > 0) {
            this.currentContextMenu.AddSeparator();
          }
          for (int i = 0; i < hiddenColumns.Count; i++) {
            // Each entry name gets the loop index as a suffix, so every unhide entry has a
            // distinct name.
            AlfaUniEntry entry = new AlfaUniEntry("unhideColumn" + i.ToString(), Tr.Translate("Unhide") + " '" + hiddenColumns[i].ShowName + "'", null, false);
            entry.Handler += new ActionHandler(CmUnhideColumn);
            entry.Tag = hiddenColumns[i];
            this.currentContextMenu.AddEntry(entry);
          }
        }

        if (aHit.ColInfo.CanCopy) {
          if (this.currentContextMenu.Entries.Count > 0) {
            this.currentContextMenu.AddSeparator();
          }
          AlfaUniEntry entry = new AlfaUniEntry("CopyColumn", Tr.Translate("Copy Column Values"), null, false);
          entry.Handler += new ActionHandler(CmCopyColumn);
          entry.Tag = aHit.ColInfo;
          this.currentContextMenu.AddEntry(entry);
        }
        // Paste appears only when the clipboard's first item is a column info. A copied row does
        // not enable column paste.
        if (aHit.ColInfo.CanPaste && clipboard.Count != 0 && clipboard[0] is AlfaDataSetColInfo) {
          AlfaUniEntry entry = new AlfaUniEntry("PasteIntoColumn", Tr.Translate("Paste Column Values"), null, false);
          entry.Handler += new ActionHandler(CmPasteIntoColumn);
          entry.Tag = aHit.ColInfo;
          this.currentContextMenu.AddEntry(entry);
        }

        // A header menu with no entries is not shown.
        if (this.currentContextMenu.Entries.Count == 0) {
          return false;
        }

        this.currentContextMenu.Show((Control)sender, new Point(e.X, e.Y));
      }

      if (aHit.Position == GridPosition.DataCell) {
        var cellInfo = this.GetCellInfo(aHit.Row, aHit.Col);
        if (cellInfo != null)
        {
          this.currentContextMenu = new AlfaContextMenu();

          if (cellInfo.CanCopy)
          {
            if (this.currentContextMenu.Entries.Count > 0)
            {
              this.currentContextMenu.AddSeparator();
            }
            AlfaUniEntry entry = new AlfaUniEntry("CopyRow", Tr.Translate("Copy Row Values"), null, false);
            entry.Handler += new ActionHandler(CmCopyRow);
            // The Tag holds the row object itself, not its index. CmPasteIntoRow later finds the
            // index again through ds.Rows.
            entry.Tag = ds[aHit.Row];
            this.currentContextMenu.AddEntry(entry);
          }
          if (cellInfo.CanPaste && clipboard.Count != 0 && clipboard[0] is AlfaDataSetRow)
          {
            AlfaUniEntry entry = new AlfaUniEntry("PasteIntoRow", Tr.Translate("Paste Row Values"), null, false);
            entry.Handler += new ActionHandler(CmPasteIntoRow);
            entry.Tag = ds[aHit.Row];
            this.currentContextMenu.AddEntry(entry);
          }

          // Once a cell menu has been shown, OnMouseRightClick is not raised.
          if (this.currentContextMenu.Entries.Count != 0) {
            this.currentContextMenu.Show((Control)sender, new Point(e.X, e.Y));
            return false;
          }
        }

        // Without a cell menu, the right click is forwarded only for a selected row. OnMouseDown
        // selects an unselected clicked row before calling this method.
        if (this.OnMouseRightClick != null && aHit.Row != -1 && this.ds[aHit.Row].IsSelected) {
          this.OnMouseRightClick(sender, e);
        }
      }
      return false;
    }

    /// <summary>
    /// The column's position and width change the layout, so the horizontal scroll range and the
    /// hot spots are rebuilt before the repaint.
    /// </summary>
    private void CmHideColumn(AlfaUniEntry anEntry) {
      (anEntry.Tag as AlfaCore.AlfaDataSetColInfo).Hide();
      InitHorScroll();
      InitHotSpots();
      Refresh();
    }

    /// <summary>
    /// The horizontal scroll range and hot spots are rebuilt because the unhidden column takes
    /// space again.
    /// </summary>
    private void CmUnhideColumn(AlfaUniEntry anEntry) {
      (anEntry.Tag as AlfaCore.AlfaDataSetColInfo).Unhide();
      InitHorScroll();
      InitHotSpots();
      Refresh();
    }

    /// <summary>
    /// The clipboard holds one item, so copying a column discards any copied row. Only the column
    /// info is stored, and its values are read when pasting.
    /// </summary>
    private void CmCopyColumn(AlfaUniEntry anEntry) {
      AlfaCore.AlfaDataSetColInfo aColInfo = anEntry.Tag as AlfaCore.AlfaDataSetColInfo;
      this.clipboard.Clear();
      this.clipboard.Add(aColInfo);
    }

    /// <summary>
    /// Copies the source column's current values into the target column, row by row, skipping cells
    /// that have no cell info or are read-only.
    /// </summary>
    private void CmPasteIntoColumn(AlfaUniEntry anEntry) {
      if (clipboard.Count == 0 || !(clipboard[0] is AlfaDataSetColInfo)) {
        return;
      }

      AlfaCore.AlfaDataSetColInfo sourceInfo = (AlfaCore.AlfaDataSetColInfo)clipboard[0];
      AlfaCore.AlfaDataSetColInfo targetInfo = anEntry.Tag as AlfaCore.AlfaDataSetColInfo;

      // Check handmade columns
      if (sourceInfo.ColIndex == -1 || targetInfo.ColIndex == -1) {
        return;
      }

      // Only top-level rows (Level 0) start a walk. GetAllChildRows fills a fresh array for each
      // of them, and the target cells of that array's rows are updated.
      for (int rowIndex = 0; rowIndex < this.ds.Count; rowIndex++) {
        if (this.ds[rowIndex].Level == 0) {
          AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
          this.ds[rowIndex].GetAllChildRows(rows);
          for (int i = 0; i < rows.Count; i++) {
            AlfaCore.AlfaDataSetCellInfo cellInfo = rows[i].GetCellInfo(targetInfo.ColIndex);
            if (cellInfo != null && !cellInfo.ReadOnly) {
              AlfaValue aValue = rows[i][sourceInfo.ColIndex];
              // The existing target value object is updated through Set; it is not replaced in the
              // row.
              rows[i][targetInfo.ColIndex].Set(aValue);
            }
          }
        }
      }

      // Any row may have changed, so the whole grid is refreshed.
      Refresh();
    }

    private void CmCopyRow(AlfaUniEntry anEntry) {
      AlfaCore.AlfaDataSetRow aRow = anEntry.Tag as AlfaCore.AlfaDataSetRow;
      this.clipboard.Clear();
      this.clipboard.Add(aRow);
    }

    /// <summary>
    /// Copies values by position, from index 0 up to the source row's value count, skipping target
    /// cells that lack cell info or are read-only. Only the target row is repainted afterwards.
    /// </summary>
    private void CmPasteIntoRow(AlfaUniEntry anEntry) {
      if (clipboard.Count == 0 || !(clipboard[0] is AlfaDataSetRow)) {
        return;
      }

      AlfaCore.AlfaDataSetRow sourceRow = (AlfaCore.AlfaDataSetRow)clipboard[0];
      AlfaCore.AlfaDataSetRow targetRow = anEntry.Tag as AlfaCore.AlfaDataSetRow;

      for (int i = 0; i < sourceRow.Values.Count; i++) {
        var cellInfo = targetRow.GetCellInfo(i);
        if (cellInfo != null && !cellInfo.ReadOnly) {
          targetRow[i].Set(sourceRow[i]);
        }
      }

      RepaintRow(ds.Rows.IndexOf(targetRow));
    }

    /// <summary>
    /// Hook for derived grids. Returning true stops OnMouseDown's default left-button handling;
    /// this base version returns false.
    /// </summary>
    protected virtual bool LeftMouseDown(object sender, System.Windows.Forms.MouseEventArgs e, GridHit aHit) {
      return false;
    }
    private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {

      Panel objPanel = (Panel)sender;

      // The clicked panel is recorded as SelectedPanel before any other handling.
      SelectedPanel = (Panel)sender;

      base.OnMouseDown(e);

      // An open editor is closed first. If the grid is still in edit mode afterwards, the click is
      // ignored.
      if (this.IsEditMode) {
        this.EndEdit(1, 0);
      }

      if (this.IsEditMode) {
        return;
      }

      if (ds == null) {
        return;
      }

      Point ptMouse = new Point(e.X, e.Y);

      GridHit aHit = GetHit(objPanel, ptMouse);

      // curHit keeps this hit until OnMouseUp, which uses it to complete a row or column resize.
      curHit = aHit;

      // Right button logic
      if (e.Button == MouseButtons.Right) {
        this.Cursor = System.Windows.Forms.Cursors.Default;
        if (aHit != null) {
          // A right click on a grid line must not act as a resize, so the position is cleared in
          // both the local hit and curHit.
          if (aHit.Position == GridPosition.VerGrid || aHit.Position == GridPosition.HorGrid) {
            aHit.Position = GridPosition.None;
            this.curHit.Position = GridPosition.None;
          }
        }
        this.focusCell = new Point(aHit.Col, aHit.Row);

        // Right-clicking an unselected row selects it first, so the menu commands and
        // OnMouseRightClick act on that row. An already selected row keeps the current selection.
        if (aHit != null && aHit.Row != -1 && ds[aHit.Row].IsSelected == false) {
          SelectRow(objPanel, aHit.Row);
        }
        RightMouseDown(sender, e, aHit);
        return;
      }

      // Left button logic
      if (e.Button == MouseButtons.Left && LeftMouseDown(sender, e, aHit)) {
        return;
      }

      if (e.Button != MouseButtons.Left) {
        return;
      }

      // On the admin panel of a tree dataset, a left click only toggles the clicked row and passes
      // the click point along. Nothing else happens.
      if (objPanel == this.adminDataPanel && ds.IsTree) {
        int iRow = aHit.Row;
        if (iRow != -1) {
          this.ToggleRow(iRow, new Point(e.X, e.Y));
        }
        return;
      }

      if (aHit.Position == GridPosition.None) {
        return;
      }

      // ROW BUTTON
      if (aHit.Position == GridPosition.RowButton || aHit.Position == GridPosition.HeaderRowButton) {
        // Only a data row button selects its row. A header row button just raises
        // OnRowButtonClick.
        if (aHit.Position == GridPosition.RowButton) {
          this.SelectRow(aHit.HotSpot.Panel, aHit.Row);
        }
        if (OnRowButtonClick != null) {
          OnRowButtonClick(aHit.HotSpot.Button, aHit.Row);
        }
        return;
      }

      // COLUMN HEADER
      if (aHit.Position == GridPosition.ColHeader) {
        if (aHit.ColInfo != null) {
          // With AllowSort a header click sorts by that column. Otherwise it selects the column in
          // dataPanel2 using the dataset column index.
          if (AllowSort) {
            SortDataSet(aHit.ColInfo);
          } else {
            SelectCol(dataPanel2, 0, aHit.ColInfo.ColIndex);
          }
        }
        return;
      }

      // HORSONTAL GRID LINE
      if (aHit.Position == GridPosition.HorGrid) {

        // Row resize: the cursor is clipped from one default row height below the row's top. E.g.
        // a row at offset 40 with defRowHeight 20 clips from y 60 downward, so the row cannot be
        // dragged below one unit.
        int rowOffset = GetRowOffset(aHit.Row) + defRowHeight;

        Rectangle clipreg = new Rectangle(1,
                                          rowOffset,
                                          objPanel.Width, objPanel.Height - rowOffset);

        Cursor.Clip = objPanel.RectangleToScreen(clipreg);
        return;
      }

      // VERTICAL GRID LINE
      if (aHit.Position == GridPosition.VerGrid) {
        // Column resize: the clip starts one defRowHeight right of the column's left edge, which
        // acts as the minimum width while dragging.
        int colOffset = GetColOffset(aHit.Col) + defRowHeight;

        Rectangle clipreg = new Rectangle(colOffset,
                                          1,
                                          objPanel.Width - colOffset, objPanel.Height);


        if (sender == this.headerPanel1 && this.gridPanel2.Visible) {
          clipreg.Width = clipreg.Width + this.gridPanel2.Width;
        }

        // On headerPanel1 the clip width becomes the panel widths minus all fixed column widths,
        // plus the dragged column's width, minus three defRowHeight. E.g. panels 300 and 500,
        // fixed columns 100 and 80, dragged column 100, defRowHeight 20: 800 - 180 + 100 - 60 =
        // 660.
        if (sender == this.headerPanel1) {
          int panelWidths = objPanel.Width;

          if (this.gridPanel2.Visible) {
            panelWidths += this.gridPanel2.Width;
          }

          for (int i = 0; i < this.FixedColCount; i++) {
            panelWidths -= GetColWidth(i);
          }
          int right = panelWidths + GetColWidth(aHit.Col) - (this.DefRowHeight * 3);
          clipreg.Width = right;
        }

        // Cursor.Clip works in screen coordinates, so the panel rectangle is converted first.
        // OnMouseUp releases the clip.
        Cursor.Clip = objPanel.RectangleToScreen(clipreg);
        return;
      }

      // When drag is allowed, create a box that allows to catch the drag event
      this.CreateDragBoxInfo(sender, e, aHit);

      // HEADER ROW CELL
      if (aHit.Position == GridPosition.HeaderRowCell) {
        // A header-row cell click clears the row selection and edits the header value, after the
        // drag box has been recorded.
        OnHeaderRowMouseClick(objPanel, aHit);
        return;
      }

      // DATA CELL or DataSetCell
      this.OnCellMouseClick(objPanel, aHit.Row, aHit.Col, ptMouse);
      return;
    }

    /// <summary>
    /// Records a rectangle of the system drag size centred on the press point, plus the row under
    /// it. E.g. a DragSize of 4x4 at (100,50) gives a box at (98,48) sized 4x4. Both stay set until
    /// ClearDragInfo runs on mouse-up or when a drag stops continuing.
    /// </summary>
    protected void CreateDragBoxInfo(object sender, MouseEventArgs e, GridHit aHit) {
      // When drag is allowed, create a box that allows to catch the drag event
      if (this.bAllowDrag) {
        Size sz = SystemInformation.DragSize;
        dragBox = new Rectangle(new Point(e.X - (sz.Width / 2), e.Y - (sz.Height / 2)), sz);
        dragRow = aHit.Row;
      }
    }

    protected void ClearDragInfo() {
      dragBox = Rectangle.Empty;
      dragRow = -1;
    }

    /// <summary>
    /// Deselects and repaints every selected data row, then opens an editor on the clicked
    /// header-row value. The display column aHit.Col is mapped through endColumns to the dataset
    /// column index used to read the value, while the cell info lookup takes the display column.
    /// </summary>
    protected virtual void OnHeaderRowMouseClick(Panel aPanel, GridHit aHit) {
      // Clear row selection
      for (int i = 0; i < ds.Count; i++) {
        if (ds[i].IsSelected) {
          ds[i].IsSelected = false;
          RepaintRow(i);
        }
      }

      int colIndex = ((AlfaDataSetColInfo)this.endColumns[aHit.Col]).ColIndex;
      AlfaValue aValue = ds.HeaderRows[aHit.Row][colIndex];
      AlfaDataSetCellInfo aCellInfo = GetHeaderRowCellInfo(ds.HeaderRows[aHit.Row], aHit.Col);

      this.EditCellValue(aPanel, aCellInfo, aValue);
    }

    /// <summary>
    /// Handles a left click on a data cell. It selects the cell or row, raises the click events,
    /// and then either follows a link hot spot, navigates a picture, or opens an editor on an
    /// editable visible value.
    /// </summary>
    protected virtual void OnCellMouseClick(Panel aPanel, int iRow, int iCol, Point aClickPoint) {
      if (iRow == -1) {
        return;
      }

      if (ds.Count == 0) {
        return;
      }

      // When no column was hit (iCol -1), the whole row is selected and nothing more happens.
      if (iCol == -1) {
        SelectRow(aPanel, iRow);
        return;
      }

      AlfaCore.AlfaDataSetCellInfo aCellInfo = GetCellInfo(iRow, iCol);
      AlfaCore.AlfaDataSetColInfo aColInfo = null;

      // Any failure reading endColumns is logged at debug level and leaves aColInfo null, which
      // ends the click.
      try {
        aColInfo = (AlfaCore.AlfaDataSetColInfo)endColumns[iCol];
      } catch (Exception ex) {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
      }

      if (aColInfo == null) {
        return;
      }

      int colIndex = aColInfo.ColIndex;
      bool bCtrl = (ModifierKeys & Keys.Control) == Keys.Control;
      bool bShift = (ModifierKeys & Keys.Shift) == Keys.Shift;
      bool bAlt = (ModifierKeys & Keys.Alt) == Keys.Alt;

      ChangeFocusCellRow(-1, true);
      focusCell = new Point(iCol, iRow);

      // bAllowCellSelection chooses between selecting the single cell and selecting the whole row.
      if (bAllowCellSelection) {
        SelectCell(aPanel, iRow, iCol);
      } else {
        SelectRow(aPanel, iRow);
      }

      // With inline navigation, a single click raises OnMasterMouseDblClick and skips the
      // remaining events, hot spots and editing.
      if (ds.InlineNavigation && this.OnMasterMouseDblClick != null) {
        this.OnMasterMouseDblClick();
        return;
      }

      if (GridSelMode == GridSelectionMode.Vertical && this.OnDataColSelect != null)
      {
        this.OnDataColSelect(iCol, this.isColumnSelected);
      }

      // The value is read by dataset column index while iCol is a display position.
      // OnMasterMouseClick receives the row's Reference, that index and the Ctrl, Shift and Alt
      // states.
      AlfaValue aValue = ds[iRow][colIndex];
      if (this.OnMasterMouseClick != null) {
        this.OnMasterMouseClick(ds[iRow].Reference, iRow, colIndex, bCtrl, bShift, bAlt);
      }

      // For a link cell, the hot spot spans the cell's draw width, including any spanned columns.
      // A click inside it raises OnClickHotSpot and OnSelectCell and skips editing. Without an
      // OnClickHotSpot handler, handling continues below.
      if (aCellInfo.SubType == AlfaDataSetColSubType.Link ||
          aCellInfo.SubType == AlfaDataSetColSubType.Link ||
          aCellInfo.SubType == AlfaDataSetColSubType.Link) {
        int top = GetRowOffset(iRow);
        int left = GetColOffset(iCol);
        int width = GetCellDrawWidth(iCol, aCellInfo);

        Rectangle hotSpotRect = new Rectangle(left, top, width, GetRowHeight(iRow));

        if (PointInHotSpot(hotSpotRect, aClickPoint)) {
          if (this.OnClickHotSpot != null) {
            this.OnClickHotSpot(iRow, colIndex, aCellInfo.SubType);
            if (this.OnSelectCell != null) {
              this.OnSelectCell(iRow, colIndex);
            }
            return;
          }
        }
      }

      // Picture cells never open an editor. An undefined value does nothing. A Picture-typed value
      // sends the first entry of its datum split on '|' to OnDataSetNavigateToUrl. A Reference
      // value sends its image object to OnDataSetNavigateToObject.
      if (aCellInfo.SubType == AlfaDataSetColSubType.Picture) {
        if (!aValue.Defined()) {
          return;
        }

        switch (aValue.Type) {
          case AlfaValueType.Picture:
            string strValue = ((AlfaCore.AlfaStrValue)aValue).Datum;
            if (this.OnDataSetNavigateToUrl != null) {
              AlfaStrArray objList = new AlfaStrArray(strValue, '|');
              this.OnDataSetNavigateToUrl(objList[0]);
            }
            break;
          case AlfaValueType.Reference:
            AlfaRefImage imgValue = ((AlfaCore.AlfaRefImageValue)aValue).Datum;
            if (this.OnDataSetNavigateToObject != null) {
              this.OnDataSetNavigateToObject(imgValue);
            }
            break;
          default:
            break;
        }
        return;
      }

      // Values that are not shown, or are read-only, are not edited.
      if (aCellInfo.ShowValue == false) {
        return;
      }

      if (aCellInfo.ReadOnly) {
        return;
      }

      this.EditCellValue(aPanel, aCellInfo, aValue);
    }

    private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
      // Drag tracking, the panel cursor and the resize clip are reset on every button release,
      // before the left-button check.
      this.ClearDragInfo();
      ((Panel)sender).Cursor = Cursors.Default;
      Cursor.Clip = new Rectangle(0, 0, 0, 0);  // Remove clip

      if (e.Button != MouseButtons.Left) {
        return;
      }

      if (ds == null) {
        return;
      }

      // Completes a row resize. The new height is the hit Y minus the row's top, which
      // SetRowHeight rounds up to whole default rows. The height table, scroll range and hot spots
      // are then rebuilt, and the previous top row is restored.
      if (this.curHit != null && this.curHit.Position == GridPosition.HorGrid) {
        // Reset row height
        int yOffs = GetRowOffset(this.curHit.Row);
        int oldyScroll = yScroll;

        this.SetRowHeight(this.curHit.Row, this.curHit.Y - yOffs);

        this.InitRowHeightTable();
        this.InitVerScroll();
        this.MakeRowVisible(oldyScroll);
        this.InitHotSpots();

        this.rowOverInfo.Clear();

        this.Refresh();
      }

      if (this.curHit != null && this.curHit.Position == GridPosition.VerGrid) {
        // Reset col xwidth
        int xOffs = GetColOffset(this.curHit.Col);
        // The saved position is an absolute column index (xScroll plus the fixed columns), because
        // MakeColVisible subtracts FixedColCount again.
        int oldxScroll = xScroll + FixedColCount;

        this.SetColWidth(this.curHit.Col, this.curHit.X - xOffs);

        // Resizing a fixed column changes the left panel, so that panel is initialised again.
        if (this.curHit.Col < FixedColCount) {
          InitLeftPanel();
        }

        this.InitHorScroll();
        this.MakeColVisible(oldxScroll);
        this.InitHotSpots();

        this.rowOverInfo.Clear();
        this.Refresh();
      }

      // curHit is cleared so the next press starts without a pending resize.
      this.curHit = null;
    }

    /// <summary>
    /// A click on the admin header of a tree dataset clears the row selection. When the click hits
    /// one of the TreeLevel boxes laid out along the bottom edge, the tree is set to that level.
    /// </summary>
    private void OnClickAdminHeader(object sender, System.Windows.Forms.MouseEventArgs e) {
      if (this.IsEditMode) {
        this.EndEdit(1, 0);
      }

      if (ds == null) {
        return;
      }

      if (!ds.IsTree) {
        return;
      }

      if (ds.Info == null) {
        return;
      }

      ds.ClearSelect();
      selectionBaseRow = -1;

      if (this.OnSelectRow != null)
      {
        this.OnSelectRow(-1, -1);
      }

      int levels = ds.Info.TreeLevel;
      // Boxes are 2 pixels smaller than treeBoxSize, separated by 2-pixel gaps, starting at
      // treeBoxOffset. With treeBoxSize 12 and offset 4, each box is 10 wide: box 0 starts at x 4
      // and box 1 at x 16.
      Size adjTreeBoxSize = new Size(treeBoxSize.Width - 2, treeBoxSize.Height - 2);
      int left = treeBoxOffset;
      int right = left + adjTreeBoxSize.Width;
      // Each box's top sits so that its bottom lies 1 pixel above the panel's bottom edge. Clicks
      // above it are ignored.
      int top = ((Panel)this.adminHeaderPanel).Height - adjTreeBoxSize.Height - 1;
      int bottom = top + adjTreeBoxSize.Height;

      // Check if clicked in tree box rectangle
      if (e.Y < top) {
        return;
      }
      Point aPoint = new Point(e.X, e.Y);
      int clickedLevel = -1;

      for (int i = 0; i < levels; i++) {
        Rectangle rect = new Rectangle(left, top, right - left, bottom - top);
        if (rect.Contains(aPoint)) {
          clickedLevel = i;
          break;
        }
        left = left + adjTreeBoxSize.Width + 2;
        right = left + adjTreeBoxSize.Width;
      }

      // A registered OnSetDataSetTreeLevel handler takes over the level change entirely. Otherwise
      // level 0 collapses every row, and level n collapses every row and then expands levels 0
      // through n-1 in turn.
      if (clickedLevel != -1) {
        if (OnSetDataSetTreeLevel != null) {
          this.OnSetDataSetTreeLevel(clickedLevel);
        } else {
          if (clickedLevel == 0) {
            ds.ClearCellSelection();
            ds.CollapseAllRows();
          } else {
            ds.ClearCellSelection();
            ds.CollapseAllRows();
            for (int level = 0; level < clickedLevel; level++) {
              // Iterating from the last row backwards keeps lower indexes stable if ExpandRow adds
              // rows after the expanded one.
              for (int i = ds.Count - 1; i >= 0; i--) {
                if (ds[i].Level == level) {
                  ds.ExpandRow(i);
                }
              }
            }
          }
        }
        // The visible rows have changed, so the height table, scroll range and hot spots are
        // rebuilt while the current top row is kept.
        int oldyScroll = yScroll;
        this.InitRowHeightTable();
        this.InitVerScroll();
        this.MakeRowVisible(oldyScroll);
        this.InitHotSpots();
        this.Refresh();
      }
    }

    private void OnDataHeaderMouseClick(object sender, System.Windows.Forms.MouseEventArgs e) {
      if (e.Button != MouseButtons.Left) {
        return;
      }

      Panel objPanel = (Panel)sender;

      Point ptMouse = new Point(e.X, e.Y);

      GridPosition aPosition = GetHit(objPanel, ptMouse).Position;
    }

    /// <summary>
    /// Hook for derived grids. Returning true suppresses OnMasterMouseDblClick for a data-cell
    /// double click.
    /// </summary>
    protected virtual bool MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e, GridHit aHit) {
      return false;
    }

    /// <summary>
    /// A left double click on a data cell goes to the hook and then to OnMasterMouseDblClick. Any
    /// exception is logged at debug level and not rethrown.
    /// </summary>
    private void OnMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e) {
      try {
        if (ds == null || ds.Count == 0) {
          return;
        }

        if (e.Button != System.Windows.Forms.MouseButtons.Left) {
          return;
        }

        Panel objPanel = (Panel)sender;

        GridHit aHit = GetHit(objPanel, new Point(e.X, e.Y));

        if (aHit.Position == GridPosition.DataCell) {
          if (MouseDoubleClick(sender, e, aHit)) {
            return;
          }
          if (this.OnMasterMouseDblClick != null) {
            this.OnMasterMouseDblClick();
          }
        }
      } catch (Exception ex) {
        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
      }
    }

    /// <summary>
    /// Any drag action other than Continue, whether a drop or a cancel, clears the drag box and
    /// row.
    /// </summary>
    private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e) {
      if (e.Action != DragAction.Continue) {
        ClearDragInfo();
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Walks rows from yScroll, summing their heights, and returns true if iRow is reached before
    /// the sum exceeds the data panel height. E.g. a panel 100 high with 20-pixel rows and yScroll
    /// 0: row 5's top is exactly 100, so it still counts as visible. Rows above yScroll never do.
    /// </summary>
    public bool IsRowVisible(int iRow) {
      if (iRow < yScroll) {
        return false;
      }

      Panel objPanel = GetDataPanel();
      int top = 0;


      for (int i = yScroll; i < ds.Count; i++) {
        if (i == iRow) {
          return true;
        }
        top += GetRowHeight(i);
        if (top > objPanel.Height) {
          break;
        }
      }
      return false;
    }

    /// <summary>
    /// Does nothing when the vertical scrollbar is disabled or the row already shows. A row at or
    /// past bottomRow scrolls to bottomRow; any other row becomes the top row.
    /// </summary>
    public void ScrollRowInView(int iRow) {
      if (!vScrollBar.Enabled) {
        return;
      }

      if (IsRowVisible(iRow)) {
        return;
      }

      if (iRow >= this.bottomRow) {
        iRow = this.bottomRow;
        yScroll = iRow;
        vScrollBar.Value = iRow;
        return;
      }

      Panel objPanel = GetDataPanel();
      if (objPanel == null) {
        return;
      }
      int top = 0;

      for (int i = yScroll; i < ds.Count; i++) {
        if (i == iRow) {
          return;
        }

        top += GetRowHeight(i);
        if (top >= objPanel.Height) {
          break;
        }
      }

      if (iRow >= bottomRow) {
        iRow = bottomRow;
      }

      yScroll = iRow;
      vScrollBar.Value = iRow;
    }

    /// <summary>
    /// Takes an absolute column index and turns it into a scroll position by subtracting
    /// FixedColCount. It acts only while gridPanel2 is visible and the result is within the
    /// scrollbar's Maximum.
    /// </summary>
    protected virtual void MakeColVisible(int iCol)
    {
      if (!hScrollBar.Enabled || !hScrollBar.Visible) {
        return;
      }

      if (gridPanel2.Visible) {
        iCol -= FixedColCount;

        if (iCol <= hScrollBar.Maximum) {
          xScroll = iCol;
          hScrollBar.Value = xScroll;
        }
      }
    }

    /// <summary>
    /// Clamps the row to bottomRow and sets yScroll. The scrollbar value is updated only when the
    /// row is within its Maximum.
    /// </summary>
    protected virtual void MakeRowVisible(int iRow) {
      if (!vScrollBar.Enabled || !vScrollBar.Visible) {
        return;
      }

      if (iRow >= bottomRow) {
        iRow = bottomRow;
      }

      yScroll = iRow;

      if (iRow <= vScrollBar.Maximum) {
        vScrollBar.Value = iRow;
      }
    }

    /// <summary>
    /// Counts display units from iStartRow to iEndRow inclusive. Each row counts one, and each tall
    /// row in rowHeightTable adds its unit height minus one. E.g. rows 2 to 5 with row 3 three
    /// units tall give 4 + 2 = 6.
    /// </summary>
    private int GetVirtualRowsCount(int iStartRow, int iEndRow) {
      int rows = iEndRow - iStartRow + 1;

      IDictionaryEnumerator rowHeights = rowHeightTable.GetEnumerator();
      while (rowHeights.MoveNext()) {
        int iRow = (int)rowHeights.Key;
        if (iRow >= iStartRow && iRow <= iEndRow) {
          rows += (int)rowHeights.Value - 1;
        }
      }

      return rows;
    }

    /// <summary>
    /// Heights are stored in whole units of defRowHeight, rounded up: 45 pixels with defRowHeight
    /// 20 gives 3. Only rows taller than one unit are kept in rowHeightTable and receive a RowID
    /// from the rowId counter. Returning a row to one unit removes its entry and resets its RowID
    /// to -1.
    /// </summary>
    protected void SetRowHeight(int iRow, int aHeight) {
      // Convert to # of rows.
      aHeight = (int)Math.Ceiling((double)aHeight / (double)defRowHeight);

      // Is it already virtual?
      if (rowHeightTable[iRow] != null) {
        if (aHeight == 1) {
          rowHeightTable.Remove(iRow);
          ds[iRow].Height = 1;
          ds[iRow].RowID = -1;
        } else {
          rowHeightTable[iRow] = aHeight;
          ds[iRow].Height = aHeight;
        }
      } else // The Row was a regular row not a virtual row
              {
        if (aHeight == 1) {
          return;
        } else {
          rowHeightTable.Add(iRow, aHeight);
          ds[iRow].Height = aHeight;
          ds[iRow].RowID = rowId++;
        }
      }
    }

    /// <summary>
    /// Returns pixels: defRowHeight for an ordinary row, units times defRowHeight for a row in
    /// rowHeightTable, and 0 at or past RowCount.
    /// </summary>
    protected int GetRowHeight(int iRow) {
      if (iRow >= RowCount) {
        return 0;
      }

      object height = rowHeightTable[iRow];
      if (height == null) {
        return defRowHeight;
      } else {
        return (int)height * defRowHeight;
      }

    }

    /// <summary>
    /// iCol is a display position in endColumns, and the width is the column info's stored
    /// rectangle width.
    /// </summary>
    protected int GetColWidth(int iCol) {
      return ((AlfaDataSetColInfo)endColumns[iCol]).Rectangle.Width;
    }

    /// <summary>
    /// A spanned cell adds the widths of the following columns, clamped to the end of endColumns.
    /// E.g. with 7 columns, iCol 5 and ColSpan 3, only column 6 is added.
    /// </summary>
    private int GetCellDrawWidth(int iCol, AlfaCore.AlfaDataSetCellInfo aCellInfo) {
      if (aCellInfo.ColSpan == 1) {
        return ((AlfaCore.AlfaDataSetColInfo)endColumns[iCol]).Rectangle.Width;
      } else  // DATA is the in the spanned cell
      {
        int width = ((AlfaCore.AlfaDataSetColInfo)endColumns[iCol]).Rectangle.Width;
        int colSpan = Math.Min(endColumns.Count, iCol + aCellInfo.ColSpan);
        for (int i = iCol + 1; i < colSpan; i++) {
          width += GetColWidth(i);
        }

        return width;
      }
    }

    /// <summary>
    /// When a fixed column changes, gridPanel1 is resized to the sum of all fixed column widths.
    /// </summary>
    private void SetColWidth(int iCol, int aWidth) {
      this.ds.SetColumnNewWidth(iCol, aWidth);

      // Left panel needs width updates
      if (iCol < FixedColCount) {
        int panelWidth = 0;
        for (int i = 0; i < FixedColCount; i++) {
          panelWidth += ((AlfaDataSetColInfo)endColumns[i]).Rectangle.Width;
        }
        gridPanel1.Width = panelWidth;
      }
    }

    /// <summary>
    /// Returns the first row, counting from yScroll, whose bottom edge reaches yPos, or -1 if the
    /// rows run out first.
    /// </summary>
    private int GetStartRow(int yPos) {
      int pos = 0;

      for (int i = yScroll; i < RowCount; i++) {
        pos += GetRowHeight(i);
        if (pos >= yPos) {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Scans up to the displayed row count, which is MaxRowsShow when set and not above RowCount,
    /// otherwise RowCount. Returns the first row whose top is at or below aBottom, or else the last
    /// displayed row.
    /// </summary>
    private int GetEndRow(int iStartRow, int aBottom) {
      int displayedRowCount = MaxRowsShow >= 0 && maxRowsShow <= RowCount ? MaxRowsShow : RowCount;

      int pos = GetRowOffset(iStartRow);

      for (int i = iStartRow; i < displayedRowCount; i++) {
        int height = GetRowHeight(i);
        if (pos >= aBottom) {
          return i;
        }
        pos += height;
      }

      return (MaxRowsShow >= 0 && maxRowsShow <= RowCount ? MaxRowsShow : RowCount) - 1;
    }

    /// <summary>
    /// For the scrolling panels the scan starts after the fixed columns, at the horizontal scroll
    /// position. For the fixed panels it covers columns 0 to FixedColCount-1. Returns the first
    /// column whose right edge reaches aViewPortLeft, or -1.
    /// </summary>
    private int GetStartCol(Panel aPanel, int aViewPortLeft) {
      int xOffs; // horizontal position

      if (aPanel == this.dataPanel2 || aPanel == this.headerPanel2) {
        int colCount = ColCount;
        int iStart = this.FixedColCount + xScroll;
        xOffs = 0;
        for (int i = iStart; i < colCount; i++) {
          int width = GetColWidth(i);
          if (xOffs + width >= aViewPortLeft) {
            return i;
          }

          xOffs = xOffs + GetColWidth(i);
        }
        return -1;
      } else {
        xOffs = 0;
        for (int i = 0; i < FixedColCount; i++) {
          int width = GetColWidth(i);
          if (xOffs + width >= aViewPortLeft) {
            return i;
          }

          xOffs = xOffs + GetColWidth(i);
        }
        return -1;
      }
    }

    /// <summary>
    /// Returns the first column whose left edge is at or past aRightPos, or the last column if none
    /// is.
    /// </summary>
    private int GetEndCol(int iStartCol, int aRightPos) {
      int colCount = ColCount;
      int xOffs = GetColOffset(iStartCol);

      for (int i = iStartCol; i < colCount; i++) {
        if (xOffs >= aRightPos) {
          return i;
        }

        xOffs = xOffs + GetColWidth(i);
      }

      return colCount - 1;
    }

    /// <summary>
    /// Pixel top of a row relative to the first visible row, yScroll. Rows at or above yScroll give
    /// 0.
    /// </summary>
    protected int GetRowOffset(int iRow) {
      int yOffs = 0; // vertical position

      for (int i = yScroll; i < iRow; i++) {
        yOffs += GetRowHeight(i);
      }

      return yOffs;
    }

    /// <summary>
    /// Scrolling columns are measured from the first visible scrolled column (FixedColCount +
    /// xScroll), and fixed columns from column 0. E.g. with 2 fixed columns and xScroll 3, column
    /// 7's offset is the widths of columns 5 and 6.
    /// </summary>
    protected int GetColOffset(int iCol) {
      int xOffs; // horizontal position: left of column()

      if (iCol >= FixedColCount) {
        xOffs = 0;
        for (int i = FixedColCount + xScroll; i < iCol; i++) {
          xOffs = xOffs + GetColWidth(i);
        }
      } else {
        xOffs = 0;
        for (int i = 0; i < iCol; i++) {
          xOffs = xOffs + GetColWidth(i);
        }
      }

      return xOffs;
    }

    /// <summary>
    /// Gives the cell's rectangle in the coordinates of the panel that draws it. The width is the
    /// single column's width and ignores any span, unlike GetCellDrawWidth.
    /// </summary>
    public Rectangle GetCellRectangle(int iRow, int iCol) {
      int left = GetColOffset(iCol);
      int top = GetRowOffset(iRow);
      int width = GetColWidth(iCol);
      int height = GetRowHeight(iRow);

      Rectangle retRect = new Rectangle(left, top, width, height);

      return retRect;
    }
    #endregion
  }

}
