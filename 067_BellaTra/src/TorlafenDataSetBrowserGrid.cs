/*
 * Shows an AlfaDataSet in an editable grid and turns the user's clicks, keys and edits into
 * dataset selection, sorting, value changes and events. SetDataSet must run before any drawing or
 * input handling. It builds column headers, either nested from the dataset's column info or flat
 * from its column names, builds row-number and tree-toggle row headers, sizes the columns and
 * copies the dataset's selection into the grid. The draw overrides then paint each cell by
 * layering colors and fonts from the scheme, dataset, column, row and cell info. The mouse and key
 * overrides map grid cells to dataset rows through firstRow and keep the dataset selection flags
 * and the grid's SelRows in step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;

namespace BellaTra
{
	/// <summary>
	/// Grid to visualize the contents of a caption datum.
	/// </summary>
	public class AlfaDataSetBrowserGrid : CompositeHeadersGrid
	{
		/// <summary>
		/// Raised on a left click in a data cell with the row's reference, dataset row, data column
		/// and the Alt, Control and Shift key states.
		/// </summary>
		public event MasterClickEventHandler OnMasterMouseClick;
		/// <summary>
		/// Raised with a dataset row index and -1 whenever a row or a range of rows becomes
		/// selected, but not when Control-click deselects a row.
		/// </summary>
		public event DataSetSelectEventHandler OnSelectRow;
		public event MasterDblClickEventHandler OnMasterMouseDblClick;
		/// <summary>
		/// Raised with the dataset row when the user clicks the tree column of a row that has
		/// children; the handler is expected to expand or collapse it.
		/// </summary>
		public event ToggleDataSetRowEventHandler OnToggleDataSetRow;
		/// <summary>
		/// Receives the first '|'-separated part of a HotSpot cell's string value when that cell is
		/// clicked.
		/// </summary>
		public event DataSetNavigateToUrlEventHandler OnDataSetNavigateToUrl;
		public event DataSetStartDragEventHandler OnStartDrag;
		/// <summary>
		/// Raised for clicks on Action subtype columns with the dataset row, data column and
		/// subtype.
		/// </summary>
		public event DataSetHotSpotEventHandler OnClickHotSpot;

		/// <summary>
		/// Supplies the icon manager used to draw Picture subtype cells.
		/// </summary>
		private AlfaModelSource ms;
		private AlfaDataSet dataSet;
		/// <summary>
		/// Set by SetDataSet and OnResize; OnPaint clears it and fits the columns to the client
		/// width at most once per set.
		/// </summary>
		private bool bRecalculate = true;
		private bool bAllowDrag;
		private bool bShowReferences;
		/// <summary>
		/// Dataset index of the first row shown in the grid; adding it to a grid data row gives the
		/// dataset row.
		/// </summary>
		private int firstRow;

		/// <summary>
		/// Number of column-header rows at the top of the grid, the tree depth of the column info;
		/// grid rows below this index hold data.
		/// </summary>
		private int iColHeaders = 1;
		/// <summary>
		/// Whether the leading row-number column exists; it shifts the tree column from 0 to 1.
		/// </summary>
		private bool bRowHeader = true;
		/// <summary>
		/// Width of one character in pixels, half the font height, used to turn column widths given
		/// in characters into pixels.
		/// </summary>
		private int charWidth = 6;

		private ImageList imageList;
		/// <summary>
		/// Remembered column widths, restored by SetColumnWidths when their count matches the
		/// current column count.
		/// </summary>
		private BrowserGeometry geometry = new BrowserGeometry();
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Only exposed through RestoreScrollOnRescan; nothing in this class assigns it after
		/// initialization.
		/// </summary>
		private bool bRestoreScroll = true;
		/// <summary>
		/// Grid row under the mouse pointer, or -1 when there is none; cells in this row are
		/// painted with the hover text color.
		/// </summary>
		private int curRow = -1;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="aMS">The data model.</param>
		public AlfaDataSetBrowserGrid(AlfaModelSource aMS)
		{
			// SetDefaultValues assigns DataSet = null, which runs SetDataSet on an empty grid, so
			// the model source and the zero sizes are set first.
			ms = aMS;
			RowCount = 0;
			ColCount = 0;
			SetDefaultValues();

			InitializeImageList();
		}

		/// <summary>
		/// Disposes the component container and the image list along with the base grid.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				if (imageList != null)
				{
					imageList.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets or sets wether references are visible.
		/// </summary>
		public bool ShowReferences
		{
			get { return bShowReferences; }
			set { bShowReferences = value; }
		}

		///<summary>
		/// Gets or sets wether objects can be dragged.
		/// </summary>
		public bool AllowDrag
		{
			get { return bAllowDrag; }
			set { bAllowDrag = value; }
		}

		/// <summary>
		/// Calculates the tree column.
		/// </summary>
		public int TreeColumn
		{
			// Returns -1 when there is no dataset or it is not a tree; otherwise returns 0, or 1
			// when the row-number column comes first.
			get
			{
				int col = -1;
				if ((dataSet != null) && dataSet.IsTree)
				{
					col = 0;
					if (bRowHeader)
					{
						col++;
					}
				}
				return col;
			}
		}

		/// <summary>
		/// Gets the number of headers in the column horizontal header.
		/// </summary>
		public int ColHeadersCount
		{
			get { return iColHeaders; }
		}

		/// <summary>
		/// Gets the image width.
		/// </summary>
		public int ImageWidth
		{
			// Every image in the list has this width; it is the indent step for tree toggle icons.
			get { return imageList.ImageSize.Width; }
		}

		/// <summary>
		/// Gets or sets the active data set.
		/// </summary>
		public AlfaDataSet DataSet
		{
			get { return dataSet; }
			// Shows every row from the start, so a dataset with 25 rows becomes SetDataSet(value,
			// 0, 25), and null shows 0 rows.
			set
			{
				int theRows = value?.Count ?? 0;
				SetDataSet(value, 0, theRows);
			}
		}

		/// <summary>
		/// Gets if the horizontal slider is restored if the present dataset is refreshed.
		/// </summary>
		public bool RestoreScrollOnRescan
		{
			get { return bRestoreScroll; }
		}

		/// <summary>
		/// Calculates the browser headers based in columns.
		/// </summary>
		/// <param name="aDataset">The data set.</param>
		/// <param name="aFirstRow">The data set first visible row.</param>
		/// <param name="aRowsToShow">The data set rows number.</param>
		public void SetDataSet(AlfaDataSet aDataset, int aFirstRow, int aRowsToShow)
		{
			// aFirstRow is the dataset index of grid data row 0, and aRowsToShow becomes
			// DataRowsCount, which lets a caller page through a large dataset.
			firstRow = aFirstRow;
			int rows = aRowsToShow;
			// Row-number column and a single header row are the defaults, overridden below when
			// the dataset carries column info.
			bRowHeader = true;
			iColHeaders = 1;

			dataSet = aDataset;
			bRecalculate = true;

			BeginUpdate();

			// Minimum scroll positions are read before the grid is cleared so that, after
			// rebuilding, the scroll is moved only if that minimum changed.
			int orgMinHorScroll = GetHorizontalMinFirstScroll();
			int orgMinVertScroll = GetVerticalMinFirstScroll();

			// Headers, merged regions and contents from the previous dataset are removed before
			// anything is rebuilt.
			ClearContents();
			if (dataSet != null)
			{
				AlfaDataSetInfo info = dataSet.Info;
				if (info != null)
				{
					// An exception here is only logged, so the grid keeps whatever headers were
					// built before the failure.
					try
					{
						DefRowHeight = info.RowHeight;

						if (!info.ShowRowNumbers)
						{
							bRowHeader = false;
						}

						// With nested column info the header gets one row per tree level, for
						// example 2 when top columns have one layer of children.
						iColHeaders = info.TreeDepth();

						// Each top-level column is added with its children recursively, so the end
						// (leaf) columns become the data columns in order.
						for (int j = 0; j < info.Columns.Count; j++)
						{
							AlfaDataSetColInfo alfaDataSetColInfo = info.Columns[j];
							CreateColHeaders(alfaDataSetColInfo, null);
						}

						FrozenColsCount = info.FixedColCount;
						FocusInFrozenCols = false;
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Data, ex.Message, ex);
					}
				}
				else
				{
					// Flat layout: one header cell per dataset column name, with the name kept in
					// Tag for DrawColumnHeaderCell.
					for (int j = 0; j < dataSet.Columns.Count; j++)
					{
						string header = dataSet.Columns[j];
						GridHeaderCell gridHeaderCell = ColumnsHeader.CreateCell(null);
						gridHeaderCell.Tag = header;
					}
				}
				CreateRowHeaders();

				// Must be set before ApplyHeaders so the grid knows how many data rows to lay out
				// under the headers.
				DataRowsCount = rows;
				ApplyHeaders();
				// Header row heights come from the first column's chain; without column info only
				// row 0 is set to the font height plus 6 pixels.
				if ((info != null) && (info.Columns.Count > 0))
				{
					SetColHeaderHight(info.Columns[0], 0);
				}
				else
				{
					SetRowHeight(0, this.Font.Height + 6);
				}

				SetColumnWidths();
				RowHighlightingColor = ColorTranslator.FromHtml("#E8F3FF");

				// Rows already flagged as selected in the dataset are mirrored into the grid's row
				// selection.
				for (int i = 0; i < dataSet.Count; ++i)
				{
					if (dataSet.Rows[i].IsSelected)
					{
						AddSelRow(i);
					}
				}
			}

			int newMinHorScroll = GetHorizontalMinFirstScroll();
			int newMinVertScroll = GetVerticalMinFirstScroll();
			if (newMinHorScroll != orgMinHorScroll)
			{
				horDim.FirstScroll = newMinHorScroll;
			}
			if (newMinVertScroll != orgMinVertScroll)
			{
				vertDim.FirstScroll = newMinVertScroll;
			}
			EndUpdate();
			// Only an empty grid is repainted explicitly here.
			if (dataSet == null)
			{
				RepaintTable();
			}
		}
		
		private void CheckGeometry()
		{
			// Resets the stored widths when geometry reports that the dataset differs from the one
			// it was built for.
			if (geometry.Changed(dataSet))
			{
				geometry.Set(dataSet);
			}
		}

		/// <summary>
		/// Builds the repeating row-header cells: one for row numbers when bRowHeader is set, and
		/// for a tree dataset a tree-toggle cell, nested under the row-number cell when that
		/// exists.
		/// </summary>
		private void CreateRowHeaders()
		{
			GridHeaderCell rowOrderHeaderCell = null;
			if (bRowHeader)
			{
				rowOrderHeaderCell = RowsHeader.CreateCell(null);
				rowOrderHeaderCell.Repeating = true;
			}
			if (dataSet.IsTree)
			{
				if (rowOrderHeaderCell == null)
				{
					rowOrderHeaderCell = RowsHeader.CreateCell(null);
					rowOrderHeaderCell.Repeating = true;
				}
				else
				{
					// Nested under the row-number cell, this cell sits at hierarchy depth 1, which
					// DrawRowHeaderCell matches against TreeColumn.
					GridHeaderCell iconHeaderCell = RowsHeader.CreateCell(rowOrderHeaderCell);
				}
			}
		}

		/// <summary>
		/// Sets grid default row settings.
		/// </summary>
		private void SetDefaultValues()
		{
			AllowColResize = true;
			AllowRowResize = true;
			BackColor = SystemColors.Window;
			BorderStyle = System.Windows.Forms.BorderStyle.None;
			ColCount = 0;
			ColHeaderType = GridHeaderType.Flat;
			ColHighlighting = GridHighlighting.None;
			ColHighlightingColor = Color.PowderBlue;
			ColSelectionType = GridSelectionType.None;
			// Goes through the DataSet setter, so it runs SetDataSet(null, 0, 0) and leaves an
			// empty grid.
			DataSet = null;
			DefColWidth = 60;
			Dock = System.Windows.Forms.DockStyle.Fill;
			Font = AlfaGuiScheme.CurrentScheme.DSFont.CreateFont();
			DefRowHeight = 18;
			GridInColHeader = true;
			GridInRowHeader = true;
			HorGrid = true;
			HorGridColor = AlfaGuiScheme.CurrentScheme.DSGridColor;
			HorGridFrame = false;
			HorGridFramePenWidth = 2;
			HorGridStyle = GridLinesStyle.Dotted;
			HorScrollMode = GridScrollMode.Smart;
			HorScrollStep = 4;
			Location = new System.Drawing.Point(20, 20);
			Name = "grid";
			RowCount = 0;
			RowHeaderType = GridHeaderType.Flat;
			// Several rows may be selected; SelectRowInternal and Ctrl+A only do range and add-to
			// selection in this mode.
			RowSelectionType = GridSelectionType.Multi;
			SelBgColor = AlfaGuiScheme.CurrentScheme.DSBackSelColor;
			SelForeColor = AlfaGuiScheme.CurrentScheme.DSForeSelColor;
			TextColor = AlfaGuiScheme.CurrentScheme.DSForeColor;
			ShowReferences = false;
			Size = new System.Drawing.Size(784, 347);
			TabIndex = 1;
			VertGrid = true;
			VertGridColor = AlfaGuiScheme.CurrentScheme.DSGridColor;
			VertGridFrame = false;
			VertGridFramePenWidth = 2;
			VertGridStyle = GridLinesStyle.Dotted;
			VertScrollMode = GridScrollMode.Element;
			VertScrollStep = 1;
			// Example: a font 14 pixels high gives charWidth 7.
			charWidth = (int)(Font.GetHeight() * 0.5F);
		}

		/// <summary>
		/// Adds a merged header region over all leaf columns under aColInfo in row aRow, starting
		/// at column aCol, then recurses into the children one row lower. A group with three leaves
		/// at column 2 merges columns 2 to 4 and returns 5. A column without children adds no
		/// region.
		/// </summary>
		private int CreateHeaderRegions(AlfaDataSetColInfo aColInfo, int aRow, int aCol)
		{
			if (aColInfo.Columns.Count == 0)
			{
				return 0;
			}

			AlfaDataSetColInfoArray leafColumns = new AlfaDataSetColInfoArray();
			aColInfo.GetEndColumns(leafColumns);
			MergedRegion region;
			region = new MergedRegion(new System.Drawing.Point(aCol, aRow), new System.Drawing.Point(aCol + leafColumns.Count - 1, aRow));
			region.DrawCells = false;
			region.VertGrid = false;
			MergedRegions.Add(region);

			int newCol = aCol;
			for (int i = 0; i < aColInfo.Columns.Count; i++)
			{
				AlfaDataSetColInfo child = aColInfo.Columns[i];
				newCol = CreateHeaderRegions(child, aRow + 1, newCol);
			}
			return aCol + leafColumns.Count;
		}

		///<summary>
		/// Creates the dataset column headers.
		/// </summary>
		/// <param name="aColInfo">Column information.</param>
		/// <param name="aParent">Parent datum.</param>
		private void CreateColHeaders(AlfaDataSetColInfo aColInfo, GridHeaderCell aParent)
		{
			// Each header cell keeps its column info in Tag; children become child cells so the
			// header tree matches the column tree.
			GridHeaderCell currentColumn = ColumnsHeader.CreateCell(aParent);
			currentColumn.Tag = aColInfo;
			for (int i = 0; i < aColInfo.Columns.Count; i++)
			{
				AlfaDataSetColInfo child = aColInfo.Columns[i];
				CreateColHeaders(child, currentColumn);
			}
		}

		/// <summary>
		/// Sets the column headers's height
		/// </summary>
		/// <param name="aColInfo">Column information.</param>
		/// <param name="aRow">Column headers number.</param>
		private void SetColHeaderHight(AlfaDataSetColInfo aColInfo, int aRow)
		{
			// Header row height is the column's Height in lines times the font height plus 6; for
			// example 2 lines at 13 pixels give 32. A caption font, when set, supplies the line
			// height instead.
			int height = (int)(aColInfo.Height * Font.GetHeight() + 6);
			if (aColInfo.CaptionFont != null)
			{
				height = (int)(aColInfo.Height * aColInfo.CaptionFont.GetHeight() + 6);
			}
			SetRowHeight(aRow, height);
			// Only the first child is followed, so each deeper header row takes its height from
			// the first column at that level.
			if (aColInfo.Columns.Count > 0)
			{
				SetColHeaderHight(aColInfo.Columns[0], aRow + 1);
			}
		}

		///<summary>
		/// Sets the browser columns width
		/// <para>Uses column information to set the column width.</para>
		/// </summary>
		private void SetColumnWidths()
		{
			if (dataSet == null)
			{
				return;
			}

			CheckGeometry();
			// Saved widths are used only when they cover exactly the current columns; otherwise
			// the defaults are calculated again.
			if (geometry.Initialized && (geometry.ColWidths.Count == ColCount))
			{
				RestoreColWidth();
			}
			else
			{
				SetDefaultColWidth();
			}
		}

		private void RestoreColWidth()
		{
			// Repeats the count check so it is safe to call on its own.
			if (geometry.ColWidths.Count == ColCount)
			{
				for (int i = 0; i < ColCount; i++)
				{
					SetColWidth(i, (int)geometry.ColWidths[i]);
				}
			}
		}

		/// <summary>
		/// Sets each data column width from column info or from the value type of the first row,
		/// then sizes the row-number and tree columns as a percentage of the total data width.
		/// </summary>
		private void SetDefaultColWidth()
		{
			if (dataSet == null)
			{
				return;
			}

			AlfaDataSetInfo info = dataSet.Info;
			// Data columns start after the row-number and tree columns, so their grid index is
			// firstCol + j.
			int firstCol = FirstDataCol;
			int totalWidth = 0;
			if (info != null)
			{
				try
				{
					//Gets the last header columns.
					AlfaDataSetColInfoArray colInfoArray = info.GetEndColumns();
					//calculates the widths of the fixed columns
					for (int j = 0; j < info.FixedColCount; j++)
					{
						int width = colInfoArray[j].Width;
						// In the Resizable layout, widths are counts of characters; for example a
						// width of 10 with charWidth 7 becomes 70 pixels. Other layouts use the
						// value as pixels.
						if (info.Layout == AlfaDataSetLayout.Resizable)
						{
							width = width * charWidth;
						}
						SetColWidth(firstCol + j, width);
						totalWidth += width;
					}

					//calculates the widths of the rest columns
					for (int j = info.FixedColCount; j < colInfoArray.Count; j++)
					{
						int width = colInfoArray[j].Width;
						if (info.Layout == AlfaDataSetLayout.Resizable)
						{
							width = width * charWidth;
						}
						SetColWidth(firstCol + j, width);
						totalWidth += width;
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Data, ex.Message, ex);
				}
			}
			else
			{
				for (int j = 0; j < DataSet.Columns.Count; j++)
				{
					AlfaValue value = new AlfaStrValue();
					// With an empty dataset the column is treated as a string, since value stays
					// the new AlfaStrValue.
					if (dataSet.Count > 0)
					{
						value = dataSet[0].Values[j];
					}
					string col = DataSet.Columns[j];
					switch (value.Type)
					{
						case AlfaValueType.String:
							// String columns are at least 64 wide; a longer column name gives its
							// character count as the width.
							SetColWidth(firstCol + j, Math.Max(64, col.Length));
							break;
						case AlfaValueType.Boolean:
						// (case AlfaValueType.String stood here a second time; String is handled above)
						case AlfaValueType.Unknown:
						case AlfaValueType.MonthYear:
						case AlfaValueType.Real:
						case AlfaValueType.Time:
							SetColWidth(firstCol + j, 14);
							break;
						case AlfaValueType.Memo:
							SetColWidth(firstCol + j, 30);
							break;
						// Other types keep whatever width the grid already has, which still adds
						// to totalWidth below.
						default:
							break;
					}
					totalWidth += GetColWidth(firstCol + j);
				}
			}

			// The leading columns come before FirstDataCol, so indexing restarts at 0.
			firstCol = 0;
			//Calculates the width of the order column
			if (bRowHeader)
			{
				// Row-number column is 4% of the data width; for example 500 pixels of data
				// columns give 20.
				SetColWidth(firstCol++, (int)(((double)totalWidth / 100) * 4));
			}

			//Calculates the width of the image column
			if (dataSet.IsTree)
			{
				if (dataSet.Info != null)
				{
					// Tree column widens 4% per tree level: TreeLevel 2 with 500 pixels gives 40;
					// without column info a fixed 6% (30 pixels) is used.
					SetColWidth(firstCol++, (int)(((double)totalWidth / 100) * dataSet.Info.TreeLevel * 4));
				}
				else
				{
					SetColWidth(firstCol++, (int)(((double)totalWidth / 100) * 6));
				}
			}
		}

		/// <summary>
		/// Selection of the PG.
		/// </summary>
		public AlfaRefArray Selection
		{
			// Built from the dataset's selection flags rather than from grid cells, so it includes
			// selected rows outside the displayed range.
			get
			{
				AlfaRefArray sel = new AlfaRefArray(RowSelCount);
				if (dataSet == null)
				{
					return sel;
				}

				for (int i = 0; i < dataSet.Rows.Count; i++)
				{
					if (dataSet.Rows[i].IsSelected)
					{
						sel.Add(dataSet.Rows[i].Reference);
					}
				}
				return sel;
			}
		}

		private int GetDsRow(int aGridRow)
		{
			// Turns a grid row into a dataset row: the base grid gives the data row below the
			// headers and firstRow is added.
			return GetDsRowFromDataRow(GetDataRow(aGridRow));
		}

		private int GetDsRowFromDataRow(int aDataRow)
		{
			return aDataRow + firstRow;
		}

		private int GetDsCol(int aGridCol)
		{
			// Columns map one to one, so this is the grid's data column; it is negative for the
			// row-number and tree columns.
			return GetDataCol(aGridCol);
		}

		private void AddSelRow(int dsRow)
		{
			// Reverse of GetDsRowFromDataRow: dataset row 12 with firstRow 10 selects grid data
			// row 2.
			SelectDataRow(dsRow - firstRow);
		}

		/// <summary>
		/// Checks if the cell is in the header.
		/// </summary>
		/// <param name="aCell">Cell information.</param>
		/// <returns>True if is in the header.</returns>
		private bool IsColHeaderRow(GridCell aCell)
		{
			// With two header rows, grid rows 0 and 1 are headers and row 2 is the first data row.
			return (aCell.Row - iColHeaders) < 0;
		}

		/// <summary>
		/// Checks is it's time to draw images.
		/// </summary>
		/// <param name="aCol">Column number.</param>
		/// <returns></returns>
		private bool IsTreeColumn(int aCol)
		{
			return TreeColumn == aCol;
		}

		/// <summary>
		/// Checks if is the order column.
		/// </summary>
		/// <param name="aCol">Column to check.</param>
		/// <returns>True if is the order column.</returns>
		private bool IsOrderColumn(int aCol)
		{
			if (!bRowHeader)
			{
				return false;
			}

			return aCol == 0;
		}

		/// <summary>
		/// Draws a header cell in the ColumnsHeader.
		/// </summary>
		/// <param name="graph">Drawing object.</param>
		/// <param name="aRegion">Local region.</param>
		/// <param name="cellObject">Cell to represent.</param>
		/// <param name="cell">The cell.</param>
		/// <param name="cellRect">Cell position and size.</param>
		protected override void DrawColumnHeaderCell(Graphics graph, MergedRegion aRegion, GridHeaderCell cellObject, GridCell cell, Rectangle cellRect)
		{
			// Header text is painted in the scheme's header color unless the column turns out to
			// be not accessible.
			textColor = AlfaGuiScheme.CurrentScheme.DSHeaderForeColor1;
			DrawColumnHeaderShape(graph, cellRect, false);

			// Default name used for the sort arrow check; leaf columns in the column-info layout
			// replace it below.
			string colName = dataSet.Columns[(int)cellObject.DataPosition];
			// A bold copy of the grid font; every font replacing it below is disposed before the
			// variable is reassigned, and the last one after drawing.
			Font normalFont = new Font(Font.FontFamily, Font.Size, FontStyle.Bold);

			if (cellObject.Tag is AlfaDataSetColInfo) //Column in column layout header
			{
				AlfaDataSetColInfo colInfo = (AlfaDataSetColInfo)cellObject.Tag;

				string text = colInfo.ShowName;
				if (colInfo.CaptionFont != null)
				{
					normalFont.Dispose();
					normalFont = new Font(colInfo.CaptionFont, colInfo.CaptionFont.Style);
				}

				//Gets the first header title.
				if ((colInfo.Columns.Count == 0) && (colInfo.ColIndex < dataSet.Columns.Count))
				{
					colName = dataSet.Columns[colInfo.ColIndex];
					if (dataSet.SortColumns.IndexOf(colName) != -1)
					{
						Font italicFont = new Font(normalFont.Name, normalFont.Size, normalFont.Style | FontStyle.Italic);
						normalFont.Dispose();
						normalFont = italicFont;
					}
				}

				if ((colInfo.Accessibility == AlfaAccessibility.NotAccessible) || (colInfo.Accessibility == AlfaAccessibility.NotAccessible))
				{
					textColor = Color.Gray;
				}

				// Caption alignment comes from column info; any other alignment value draws no
				// text.
				switch (colInfo.CaptionAlignment)
				{
					case QuanoLix.HorizontalAlignment.Left:
						DrawTextLeft(graph, normalFont, cellRect, text);
						break;

					case QuanoLix.HorizontalAlignment.Center:
						DrawTextCenter(graph, normalFont, cellRect, text);
						break;

					case QuanoLix.HorizontalAlignment.Right:
						DrawTextRight(graph, normalFont, cellRect, text);
						break;
				}

			}
			else if (cellObject.Tag is string) //Column in flat layout header
			{
				// Flat headers always draw the name centered, in italics when it is a sort column.
				colName = (string)cellObject.Tag;
				if (dataSet.SortColumns.IndexOf(colName) != -1)
				{
					Font italicFont = new Font(normalFont.Name, normalFont.Size, normalFont.Style | FontStyle.Italic);
					normalFont.Dispose();
					normalFont = italicFont;
				}
				DrawTextCenter(graph, normalFont, cellRect, colName);
			}

			normalFont.Dispose();
			// Adds a sort arrow on the right of the column the dataset is sorted by: image 2 for
			// ascending, image 3 otherwise.
			if (dataSet.CurrentSortColumn == colName)
			{
				Image sortImage = imageList.Images[3];
				if (dataSet.SortOrder == SqlSortOrder.Ascending)
				{
					sortImage = imageList.Images[2];
				}

				DrawImageRight(graph, cellRect, sortImage);
			}
		}

		/// <summary>
		/// Draws a header cell in the RowsHeader.
		/// </summary>
		/// <param name="graph">Drawing object.</param>
		/// <param name="aRegion">Local region.</param>
		/// <param name="cellObject">Cell to represent.</param>
		/// <param name="gridCell">The cell.</param>
		/// <param name="cellRect">Cell position and size.</param>
		protected override void DrawRowHeaderCell(Graphics graph, MergedRegion aRegion, GridHeaderCell cellObject, GridCell gridCell, Rectangle cellRect)
		{
			textColor = AlfaGuiScheme.CurrentScheme.DSForeColor;
			// Only cells with a hierarchical position are drawn; HierarchicalPos[0] is the grid
			// data row and the last index is the cell's depth in the row header.
			if (cellObject.HierarchicalPos.Length != 0)
			{
				AlfaDataSetInfo dataSetInfo = dataSet.Info;
				Font orgFont = Font;
				// Depth 0 is the row-number cell when bRowHeader is set, and depth 1 is the tree
				// cell under it; without row numbers the tree cell is at depth 0.
				int headerPos = cellObject.HierarchicalPos.Length - 1;
				int dataRow = GetDsRowFromDataRow(cellObject.HierarchicalPos[0]);
				bool bSel = IsRowSelected(cellObject.AbsolutePosition);

				if (bSel)
				{
					textColor = AlfaGuiScheme.CurrentScheme.DSForeSelColor;
				}

				// A row under the mouse that is not selected uses the hover text color.
				if (!bSel && (curRow == gridCell.Row))
				{
					TextColor = AlfaGuiScheme.CurrentScheme.DSForeOverColor;
				}

				AlfaDataSetRowInfo rowInfo = dataSet[dataRow].RowInfo;
				// Row-header cells take the same selection and color rules as data cells, without
				// column or cell info.
				DrawCustomCellShape(graph, gridCell, cellRect, dataSetInfo, rowInfo, null, null);

				if (IsOrderColumn(headerPos))
				{
					if (bShowReferences)
					{
						DrawTextRight(graph, Font, gridCell, cellRect, dataSet[dataRow].Reference.ToString());
					}
					else
					{
						// Row numbers start at 1, so dataset row 0 shows "1"; with ShowReferences
						// the row's reference is shown instead.
						DrawTextRight(graph, Font, gridCell, cellRect, (dataRow + 1).ToString());
					}
				}
				else if (IsTreeColumn(headerPos))
				{
					AlfaDataSetRow dataSetRow = dataSet[dataRow];

					// Only rows with children get a toggle image; leaf rows leave the cell empty.
					if (dataSetRow.HasChildren)
					{
						int sWidth = dataSetRow.Level;

						int width = ImageWidth;
						// The image is centered vertically, for example an 18-pixel row with a
						// 16-pixel image starts 1 pixel below the top, and indented by one image
						// width per level: level 2 with 16-pixel images starts 32 pixels in.
						int top = cellRect.Top + ((cellRect.Height - imageList.ImageSize.Height) / 2);
						Rectangle imageRect = new Rectangle(cellRect.Left + (sWidth * width), top, cellRect.Width, cellRect.Height);
						// Image 0 is drawn for collapsed rows and image 1 for expanded rows.
						if (!dataSetRow.IsExpanded)
						{
							DrawImage(graph, imageRect, imageList.Images[0], true);
						}
						if (dataSetRow.IsExpanded)
						{
							DrawImage(graph, imageRect, imageList.Images[1], true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a header cell in the LeftTopArea.
		/// </summary>
		/// <param name="graph">Drawing object.</param>
		/// <param name="aRegion">Local region.</param>
		/// <param name="cellObject">Cell to represent.</param>
		/// <param name="cell">The cell.</param>
		/// <param name="cellRect">Cell position and size.</param>
		protected override void DrawLeftTopAreaCell(Graphics graph, MergedRegion aRegion, GridHeaderCell cellObject, GridCell cell, Rectangle cellRect)
		{
			// The corner cells above the row header get the header background; the tree column's
			// corner also shows the "+/-" label.
			if (IsOrderColumn(cellObject.AbsolutePosition))
			{
				DrawColumnHeaderShape(graph, cellRect, false);
				return;
			}

			if (IsTreeColumn(cellObject.AbsolutePosition))
			{
				DrawColumnHeaderShape(graph, cellRect, false);
				DrawTextCenter(graph, Font, cell, cellRect, "+/-");
				return;
			}
		}

		/// <summary>
		/// Draws a data cell.
		/// </summary>
		/// <param name="graph">Drawing object.</param>
		/// <param name="gridCell">Grid cell.</param>
		/// <param name="dataCell">Data cell.</param>
		/// <param name="aCellRect">Cell position and size.</param>
		public override void DrawDataCell(Graphics graph, GridCell gridCell, GridCell dataCell, Rectangle aCellRect)
		{
			// Any exception is logged and the cell is left partly drawn, so one bad value does not
			// stop the grid from painting.
			try
			{
				if (dataSet == null)
				{
					return;
				}
				textColor = AlfaGuiScheme.CurrentScheme.DSForeColor;

				// dataCell.Row counts rows below the headers, so firstRow gives the dataset row;
				// dataCol indexes the end columns of the column info.
				int dataRow = GetDsRowFromDataRow(dataCell.Row);
				int dataCol = dataCell.Col;
				AlfaDataSetInfo dataSetInfo = dataSet.Info;
				Font stdFont = Font;
				bool bSel = IsRowSelected(gridCell.Row);

				if (bSel)
				{
					textColor = AlfaGuiScheme.CurrentScheme.DSForeSelColor;
				}

				AlfaDataSetRowInfo rowInfo = dataSet[dataRow].RowInfo;
				AlfaDataSetCellInfo cellInfo = null;
				AlfaDataSetColInfo colInfo = null;
				if (dataSetInfo != null)
				{
					if (dataCol >= 0)
					{
						// A data column index picks the end column, whose ColIndex gives the
						// matching dataset value column.
						colInfo = dataSetInfo.GetEndColumns()[dataCol];
					}
				}

				if (colInfo == null)
				{
					cellInfo = dataSet.GetCellInfo(dataRow, dataCol);
				}
				else
				{
					cellInfo = dataSet.GetCellInfo(dataRow, colInfo.ColIndex);
				}
				// The background is painted before any content, so hidden cells still show their
				// colors.
				DrawCustomCellShape(graph, gridCell, aCellRect, dataSetInfo, rowInfo, colInfo, cellInfo);

				// Cells whose info hides the value keep only their background.
				if ((cellInfo != null) && (!cellInfo.ShowValue))
				{
					return;
				}

				AlfaValue fieldValue = null;
				if (colInfo != null)
				{
					if (colInfo.TextFont != null)
					{
						stdFont = colInfo.TextFont;
					}

					fieldValue = dataSet[dataRow].Values[colInfo.ColIndex];
				}
				else
				{
					fieldValue = dataSet[dataRow].Values[dataCol];
				}

				// Boolean cells stop here: when both the column and the cell info are read-only or
				// absent, a centered "x" appears only for true; if either is editable a check box
				// is drawn.
				if (fieldValue.Type == AlfaValueType.Boolean)
				{
					bool bValue = false;
					if (fieldValue.Defined())
					{
						bValue = ((AlfaBoolValue)fieldValue).Datum;
					}
					bool bDrawMark = true;
					if ((colInfo != null) && (!colInfo.ReadOnly))
					{
						bDrawMark = false;
					}
					if ((cellInfo != null) && (!cellInfo.ReadOnly))
					{
						bDrawMark = false;
					}

					if (bDrawMark)
					{
						if (bValue)
						{
							DrawTextCenter(graph, stdFont, aCellRect, "x");
						}
					}
					else
					{
						DrawBoolean(graph, aCellRect, bValue);
					}
					return;
				}

				// Undefined values with no translation draw nothing beyond the background.
				if ((!fieldValue.Defined()) && (!fieldValue.TranslationDefined()))
				{
					return;
				}
				#region Shows a icon
				// Color subtype: the string is parsed as an HTML color and the cell, shrunk 2
				// pixels on each side, is filled with it; unparsable text leaves the cell blank.
				if ((colInfo != null) && (fieldValue.Type == AlfaValueType.String) && (colInfo.SubType == AlfaDataSetColSubType.Color))
				{
					string icon = ((AlfaStrValue)fieldValue).Datum;
					Color dColor = Color.Empty;
					try
					{
						dColor = ColorTranslator.FromHtml(icon);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Data, ex.Message, ex);
					}
					if (dColor == Color.Empty)
					{
						return;
					}

					SolidBrush brush = new SolidBrush(dColor);
					Rectangle rect = aCellRect;
					rect.Inflate(-2, -2);
					RectangleF rectf = rect;
					graph.FillRectangle(brush, rectf);
					brush.Dispose();
					graph.Flush();
					return;
				}

				if ((colInfo != null) && (fieldValue.Type == AlfaValueType.String))
				{
					string icon = ((AlfaStrValue)fieldValue).Datum;
					string iconStr = "Icon:";
					// Values starting with "Icon:" in Picture columns have the prefix removed and
					// the rest looked up as an icon name; other string values fall through to text
					// drawing.
					if (icon.IndexOf(iconStr) == 0)
					{
						icon = icon.Substring(iconStr.Length);

						if (colInfo.SubType == AlfaDataSetColSubType.Picture)
						{
							AlfaIcon image = ms.IconManager.GetIcon(icon, AlfaIconType.Unknown);
							DrawCustomIcon(graph, aCellRect, colInfo, image);
							return;
						}
					}
				}

				if ((colInfo != null) && (fieldValue.Type == AlfaValueType.String) && (colInfo.SubType == AlfaDataSetColSubType.HotSpot))
				{
					// HotSpot values are split on '|': with two parts the second is shown,
					// otherwise the first, and a click navigates with the first part.
					AlfaStrArray s = new AlfaStrArray(((AlfaStrValue)fieldValue).Datum.Trim(), '|');
					if (s.Count == 0)
					{
						return;
					}

					if (s.Count == 2)
					{
						DrawTextLeft(graph, stdFont, aCellRect, s[1]);
					}
					else
					{
						DrawTextLeft(graph, stdFont, aCellRect, s[0]);
					}
					return;
				}
				#endregion

				QuanoLix.HorizontalAlignment assignAlignment = QuanoLix.HorizontalAlignment.Left;
				if (dataSetInfo != null)
				{
					// Alignment comes from the end column at the same data column index used for
					// colInfo.
					assignAlignment = dataSetInfo.GetEndColumns()[dataCol].Alignment;
				}
				string value = fieldValue.ToString();

				#region Manages alignment for moneys
				if (fieldValue.Defined() && (fieldValue.Type == AlfaValueType.Real))
				{
					// Defined real values are shown with two decimals and group separators and
					// right-aligned whatever the column says, for example 1234.5 becomes 1,234.50
					// under an English culture.
					value = ((AlfaRealValue)fieldValue).Datum.ToString("N2");
					assignAlignment = QuanoLix.HorizontalAlignment.Right;
				}
				#endregion

				#region Manages translations
				// A defined translation replaces the formatted value text.
				if (fieldValue.TranslationDefined())
				{
					value = fieldValue.ToTranslatedString();
				}
				#endregion

				#region Manages references
				// A reference is shown as the image of the matching row in its range: the cell's
				// range wins over the column's, and a reference not found keeps the default text.
				if (fieldValue.Type == AlfaValueType.Reference)
				{
					AlfaReference reference = ((AlfaRefValue)fieldValue).Datum;
					AlfaDataSet range = null;
					if (colInfo != null)
					{
						range = colInfo.Range;
					}
					if ((cellInfo != null) && (cellInfo.Range != null))
					{
						range = cellInfo.Range;
					}

					if (range != null)
					{
						int refPosition = range.Rows.IndexOf(reference);
						if (refPosition != -1)
						{
							value = range.GetRefImage(refPosition, " ").Image;
						}
					}
				}
				#endregion

				// Manages tree draw.
				if (dataSet.IsTree)
				{
					// Tree columns indent child rows by four spaces per level, so level 2 gets
					// eight leading spaces.
					int lvl = dataSet[dataRow].Level;
					if (lvl > 0)
					{
						if ((colInfo != null) && colInfo.IsTreeColumn)
						{
							value = new string(' ', 4 * lvl) + value;
						}
					}
				}

				#region Manages colors
				// Text colors apply in order column, row, cell, so the most specific
				// non-transparent color wins; selection and hover are applied last and override
				// them all.
				if ((colInfo != null) && (colInfo.FgColor != Color.Transparent))
				{
					TextColor = colInfo.FgColor;
				}
				if ((rowInfo != null) && (rowInfo.FgColor != Color.Transparent))
				{
					TextColor = rowInfo.FgColor;
				}
				if ((cellInfo != null) && (cellInfo.FgColor != Color.Transparent))
				{
					TextColor = cellInfo.FgColor;
				}

				// Fonts follow the same order: column text font, then row font, then cell font.
				if ((rowInfo != null) && (rowInfo.Font != null))
				{
					stdFont = rowInfo.Font;
				}
				if ((cellInfo != null) && (cellInfo.Font != null))
				{
					stdFont = cellInfo.Font;
				}

				if (bSel)
				{
					textColor = AlfaGuiScheme.CurrentScheme.DSForeSelColor;
				}

				if (!bSel && (curRow == gridCell.Row))
				{
					TextColor = AlfaGuiScheme.CurrentScheme.DSForeOverColor;
				}
				#endregion

				switch (assignAlignment)
				{
					case QuanoLix.HorizontalAlignment.Left:
						DrawTextLeft(graph, stdFont, aCellRect, value);
						break;

					case QuanoLix.HorizontalAlignment.Center:
						DrawTextCenter(graph, stdFont, aCellRect, value);
						break;

					case QuanoLix.HorizontalAlignment.Right:
						DrawTextRight(graph, stdFont, aCellRect, value);
						break;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Data, ex.Message, ex);
			}
		}

		/// <summary>
		/// Draws an icon.
		/// </summary>
		/// <param name="graph">Canvas.</param>
		/// <param name="aCellRect">Cell size and position.</param>
		/// <param name="aColInfo">Column information.</param>
		/// <param name="anIcon">The icon to show.</param>
		protected void DrawCustomIcon(Graphics graph, Rectangle aCellRect, AlfaDataSetColInfo aColInfo, AlfaIcon anIcon)
		{
			if (anIcon == null)
			{
				return;
			}
			// Vertically centered; horizontally placed by the column alignment, 1 pixel in from
			// the right edge for right alignment.
			int iLeft = aCellRect.Left;
			int iTop = aCellRect.Top + ((aCellRect.Height - anIcon.Image.Size.Height) / 2);

			switch (aColInfo.Alignment)
			{
				case QuanoLix.HorizontalAlignment.Left:
					iLeft = aCellRect.Left;
					break;

				case QuanoLix.HorizontalAlignment.Center:
					iLeft = aCellRect.X + ((aCellRect.Width - anIcon.Image.Size.Width) / 2);
					break;

				case QuanoLix.HorizontalAlignment.Right:
					iLeft = aCellRect.Right - anIcon.Image.Size.Width - 1;
					break;
			}
			
			// Draws a copy so the source icon is not altered: the bottom-left pixel's color
			// becomes transparent in the copy, which is disposed after drawing.
			Bitmap iconImage = new Bitmap(anIcon.Image);
			Color transparentColor = iconImage.GetPixel(0, iconImage.Height - 1);
			iconImage.MakeTransparent(transparentColor);
			Rectangle iconRect = new Rectangle(iLeft, iTop, anIcon.Image.Width + 1, anIcon.Image.Height + 1);
			DrawImage(graph, iconRect, iconImage, true);
			iconImage.Dispose();
		}

		#region Draw cells and headers

		/// <summary>
		/// Fills a column-header cell with the selection background or the scheme's header
		/// background.
		/// </summary>
		private void DrawColumnHeaderShape(Graphics g, RectangleF aCellRect, bool bSel)
		{
			SolidBrush brush;
			if (bSel)
			{
				brush = new SolidBrush(SelBgColor);
				g.FillRectangle(brush, aCellRect);
				brush.Dispose();
				g.Flush();
				return;
			}

			brush = new SolidBrush(AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1);
			g.FillRectangle(brush, aCellRect);
			brush.Dispose();
			g.Flush();
		}

		/// <summary>
		/// Calculates the color for a cell.
		/// </summary>
		/// <param name="g">Canvas.</param>
		/// <param name="aCell">Grid cell.</param>
		/// <param name="aCellRect">Size and position of the cell in the canvas.</param>
		/// <param name="anInfo">Information for the whole dataset.</param>
		/// <param name="aRowInfo">Information for a row.</param>
		/// <param name="aColInfo">Information for a column.</param>
		/// <param name="aCellInfo">Information for the current cell.</param>
		private void DrawCustomCellShape(Graphics g, GridCell aCell, RectangleF aCellRect, AlfaDataSetInfo anInfo, AlfaDataSetRowInfo aRowInfo, AlfaDataSetColInfo aColInfo, AlfaDataSetCellInfo aCellInfo)
		{
			// Selected rows use the selection background whatever the other infos say.
			if (IsRowSelected(aCell.Row))
			{
				SolidBrush brush = new SolidBrush(SelBgColor);
				g.FillRectangle(brush, aCellRect);
				brush.Dispose();
				g.Flush();
				return;
			}

			Color color = AlfaGuiScheme.CurrentScheme.DSBackColor1;

			if (anInfo != null)
			{
				if (anInfo.BackColor != Color.Transparent)
				{
					color = anInfo.BackColor;
				}

				// When the scheme's alternate color differs from its base color, even rows get the
				// alternate color and odd rows the base color, replacing the dataset background.
				// Row 4 gives IEEERemainder 0 and takes the alternate color; row 3 gives -1 and
				// keeps the base color.
				if (AlfaGuiScheme.CurrentScheme.DSBackColor1 != AlfaGuiScheme.CurrentScheme.DSBackAlterColor1)
				{
					color = AlfaGuiScheme.CurrentScheme.DSBackAlterColor1;
					if (Math.IEEERemainder(aCell.Row * 1.0, 2) != 0)
					{
						color = AlfaGuiScheme.CurrentScheme.DSBackColor1;
					}
				}
			}

			// Background overrides apply in order column, row, cell, so the most specific
			// non-transparent color wins.
			if (aColInfo != null)
			{
				if (aColInfo.BgColor != Color.Transparent)
				{
					color = aColInfo.BgColor;
				}
			}

			if (aRowInfo != null)
			{
				if (aRowInfo.BgColor != Color.Transparent)
				{
					color = aRowInfo.BgColor;
				}
			}

			if (aCellInfo != null)
			{
				if (aCellInfo.BgColor != Color.Transparent)
				{
					color = aCellInfo.BgColor;
				}
				else
				{
					// Cells without their own background that are visible and editable are painted
					// white.
					if (aCellInfo.ShowValue && !aCellInfo.ReadOnly)
					{
						color = Color.White;
					}
				}
			}

			SolidBrush brush1 = new SolidBrush(color);
			RectangleF r = aCellRect;
			g.FillRectangle(brush1, r);
			brush1.Dispose();
			g.Flush();
		}
		#endregion

		/// <summary>
		/// Event fired after the double click.
		/// </summary>
		/// <param name="e">Mouse position.</param>
		protected override void AfterDoubleClick(MouseEventArgs e)
		{
			try
			{
				if ((dataSet == null) || (dataSet.Count == 0))
				{
					return;
				}

				// Position is read from the current mouse location and converted to client
				// coordinates rather than taken from e.
				Point point = Control.MousePosition;
				Point pt = PointToClient(point);
				GridHitTest ght = HitTest(pt.X, pt.Y);
				if (ght.Type != GridHitType.Nowhere)
				{
					int dsRow = GetDsRow(ght.Cell.Row);
					int dsCol = GetDsCol(ght.Cell.Col);

					// Double-clicks on header rows and on rows that cannot be selected are
					// ignored.
					if (IsColHeaderRow(ght.Cell))
					{
						return;
					}

					if (!dataSet[dsRow].IsSelectable)
					{
						return;
					}

					// Replaces the whole selection in both the dataset and the grid with the
					// double-clicked row before raising the event.
					dataSet.ClearSelect();
					SelRows.Clear();

					SelectRow(ght.Cell.Row);
					dataSet.Select(dsRow, true);

					if ((dataSet != null) && (OnMasterMouseDblClick != null))
					{
						OnMasterMouseDblClick();
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Data, ex.Message, ex);
			}
		}

		/// <summary>
		/// Event fired after the left button is down.
		/// </summary>
		/// <param name="e">Mouse arguments.</param>
		protected override void AfterLeftMouseButtonDown(MouseEventArgs e)
		{
			// Handles left clicks in order: tree toggles, header sorting, row-header selection,
			// then click events and in-place editing of data cells; exceptions are logged.
			try
			{
				GridHitTest ght = HitTest(e.X, e.Y);
				if (ght.Type != GridHitType.Nowhere)
				{
					int dsRow = GetDsRow(ght.Cell.Row);

					// In the tree column the row is toggled through OnToggleDataSetRow and then
					// focused and selected, without raising the click event.
					if (IsTreeColumn(ght.Cell.Col))
					{
						if (dataSet[dsRow].HasChildren)
						{
							// The scroll position is saved before the handler runs and restored
							// afterwards, so toggling does not move the view.
							var prevScroll = GetScrollInfo();
							if (OnToggleDataSetRow != null)
							{
								// Stores the current column widths in geometry before the handler
								// changes the rows.
								AfterColumnResized(default(MouseEventArgs), 0);
								OnToggleDataSetRow(dsRow);
							}
							RestoreScroll(prevScroll);
							RepaintTable();
						}
						SetCellFocus(ght.Cell, true);
						SelectRowInternal(ght.Cell.Row);
						return;
					}

					int dsCol = GetDsCol(ght.Cell.Col);
					// Header clicks sort by the clicked column when it is a data column; the
					// row-header columns give a negative dsCol and are ignored.
					if (IsColHeaderRow(ght.Cell))
					{
						if (dsCol < 0)
						{
							return;
						}
						SortDataSet(dsCol);
						return;
					}

					if (dsCol < 0)
					{
						SelectRowInternal(ght.Cell.Row);
						return;
					}

					bool bControl = (ModifierKeys & Keys.Control) == Keys.Control;
					bool bShift = (ModifierKeys & Keys.Shift) == Keys.Shift;
					bool bAlt = (ModifierKeys & Keys.Alt) == Keys.Alt;

					if (dataSet != null)
					{
						if (OnMasterMouseClick != null)
						{
							OnMasterMouseClick(dataSet[dsRow].Reference, dsRow, dsCol, bAlt, bControl, bShift);
							// The row is repainted after the handler runs, since the handler may
							// have changed the row.
							RepaintRow(ght.Cell.Row);
						}
					}

					SelectRowInternal(ght.Cell.Row);

					AlfaDataSetInfo info = dataSet.Info;
					if (info == null)
					{
						return;
					}

					// The rest needs column info; flat datasets only get selection and the click
					// event.
					AlfaDataSetColInfo colInfo = info.GetEndColumns()[dsCol];
					AlfaValue value = dataSet[dsRow].Values[colInfo.ColIndex];
					// Action columns only raise OnClickHotSpot and never open an editor.
					if (colInfo.SubType == AlfaDataSetColSubType.Action)
					{
						if (OnClickHotSpot != null)
						{
							OnClickHotSpot(dsRow, dsCol, colInfo.SubType);
						}
						return;
					}

					if (colInfo.SubType == AlfaDataSetColSubType.HotSpot)
					{
						if (value.Defined() && (value.Type == AlfaValueType.String))
						{
							string sValue = ((AlfaStrValue)value).Datum;
							if (OnDataSetNavigateToUrl != null)
							{
								AlfaStrArray s = new AlfaStrArray(sValue, '|');
								OnDataSetNavigateToUrl(s[0]);
							}
						}
						return;
					}

					// Edit rules come from the cell info when the dataset has one for this cell,
					// otherwise from the column info.
					AlfaDataSetCellInfo cInfo = null;
					if (colInfo == null)
					{
						cInfo = dataSet.GetCellInfo(dsRow, dsCol);
					}
					else
					{
						cInfo = dataSet.GetCellInfo(dsRow, colInfo.ColIndex);
					}

					// Gets if is possible to change the value.
					AlfaDataSet range = null;
					if (cInfo != null)
					{
						if (!cInfo.ShowValue)
						{
							return;
						}
						if (cInfo.ReadOnly)
						{
							return;
						}

						// If value is boolean changes automatically the value.
						if (value.Type == AlfaValueType.Boolean)
						{
							bool bValue = false;
							if (value.Defined())
							{
								bValue = ((AlfaBoolValue)value).Datum;
							}
							((AlfaBoolValue)value).Set(!bValue);
							dataSet[dsRow].Changed = true;
							RepaintCell(ght.Cell);
							return;
						}

						if (!cInfo.ReadOnly)
						{
							range = cInfo.Range;
						}
					}
					else
					{
						if (colInfo.ReadOnly)
						{
							return;
						}

						// If value is boolean changes automatically the value.
						if (value.Type == AlfaValueType.Boolean)
						{
							bool bValue = false;
							if (value.Defined())
							{
								bValue = ((AlfaBoolValue)value).Datum;
							}
							((AlfaBoolValue)value).Set(!bValue);
							dataSet[dsRow].Changed = true;
							RepaintCell(ght.Cell);
							return;
						}

						if (!colInfo.ReadOnly)
						{
							range = colInfo.Range;
						}
					}

					// A range opens a drop-down with one item per range row; the item equal to the
					// current text is preselected, but the range's first selected row wins if
					// there is one. The range is stored in the combo's Tag for
					// ComboBoxSelectionMade.
					if (range != null)
					{
						ShowComboBox(ght.Cell.Col, ght.Cell.Row);
						string sOriginal = value.ToString();
						for (int p = 0; p < range.Count; p++)
						{
							string itemValue = range.GetRefImage(p, " ").Image;
							inplaceCombo.Items.Add(itemValue);
							if (itemValue == sOriginal)
							{
								inplaceCombo.SelectedIndex = p;
							}
						}

						var indexes = range.SelectedIndexes;
						if (indexes.Count > 0)
						{
							inplaceCombo.SelectedIndex = indexes[0];
						}

						inplaceCombo.DroppedDown = true;
						inplaceCombo.Tag = range;
					}
					else if (value.Type == AlfaValueType.MonthYear)
					{
						ShowCalendar(ght.Cell.Col, ght.Cell.Row);
						if (value.Defined())
						{
							inplaceCalendar.Text = value.ToString();
						}
					}
					else
					{
						// Other values open a text editor with all of the current text selected,
						// passing whether the value is a memo.
						ShowEdit(ght.Cell.Col, ght.Cell.Row, System.Windows.Forms.HorizontalAlignment.Left, value.Type == AlfaValueType.Memo);

						string txt = value.ToString();

						inplaceEdit.Text = txt;
						inplaceEdit.SelectAll();
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Data, ex.Message, ex);
			}
		}

		/// <summary>
		/// Selects a grid row with Windows-style modifiers: Control (or toggle) adds or removes one
		/// row, Shift selects a range, a plain click selects only this row. The dataset flags and
		/// the grid's SelRows are updated together.
		/// </summary>
		private void SelectRowInternal(int gridRow, bool toggle = false)
		{
			if (AlfaDataSet.IsNullOrEmpty(dataSet) || (gridRow < 0))
			{
				return;
			}

			int dataSetRow = GetDsRow(gridRow);
			// Grid rows outside the dataset, such as header rows, give an index out of range and
			// are ignored.
			if ((dataSetRow < 0) || (dataSetRow >= dataSet.Count))
			{
				return;
			}

			if (!dataSet[dataSetRow].IsSelectable)
			{
				return;
			}

			bool bSelected = dataSet[dataSetRow].IsSelected;
			bool bControl = toggle || ((ModifierKeys & Keys.Control) == Keys.Control);
			bool bShift = ((ModifierKeys & Keys.Shift) == Keys.Shift);
			if (bControl)
			{
				// Removing a row from the selection does not raise OnSelectRow.
				if (bSelected)
				{
					dataSet.Select(dataSetRow, !bSelected);
					SelectRow(gridRow);
					this.Refresh();
				}
				else
				{
					// Outside multi-selection mode, Control-click still replaces the existing
					// selection.
					if (RowSelectionType != GridSelectionType.Multi)
					{
						dataSet.ClearSelect();
						SelRows.Clear();
					}
					dataSet.Select(dataSetRow, !bSelected);
					SelectRow(gridRow);
					this.Refresh();
					if (OnSelectRow != null)
					{
						OnSelectRow(dataSetRow, -1);
					}
				}
			}
			else
			{
				if (bShift)
				{
					// Shift-click finds the first other selected row in the displayed range and
					// selects every row between it and the clicked one. Example: row 3 selected,
					// Shift-click on 7 selects 3 to 7; Shift-click on 2 with row 5 selected
					// selects 2 to 5 and reports 5.
					if ((ColType == GridHighlighting.None) && (RowSelectionType == GridSelectionType.Multi))
					{
						int firstRow = this.firstRow;
						int lastRow = firstRow + DataRowsCount - 1;
						for (int i = firstRow; i <= lastRow; i++)
						{
							if ((dataSet[i].IsSelected) && (i != dataSetRow))
							{
								dataSet.ClearSelect();
								SelRows.Clear();
								int start = Math.Min(dataSetRow, i);
								lastRow = Math.Max(dataSetRow, i);
								for (int j = start; j <= lastRow; j++)
								{
									// Turns the dataset row back into a grid row: j - firstRow
									// data rows below iColHeaders header rows.
									vertDim.Select(j + iColHeaders - this.firstRow);
									dataSet.Select(j, true);
								}
								this.Refresh();
								if (OnSelectRow != null)
								{
									OnSelectRow(lastRow, -1);
								}
								return;
							}
						}
					}
				}
				// Reached by a plain click, or by a Shift-click when no other row is selected or
				// range selection is not allowed.
				dataSet.ClearSelect();
				SelRows.Clear();
				SelectRow(gridRow);
				dataSet.Select(dataSetRow, true);
				this.Refresh();
				if (OnSelectRow != null)
				{
					OnSelectRow(dataSetRow, -1);
				}
			}
		}

		/// <summary>
		/// Forces the focus cell to change.
		/// </summary>
		public void ClearFocusCell()
		{
			// (-1, -1) is not a cell, so no cell keeps the focus.
			SetCellFocus(new GridCell(-1, -1), true);
		}

		/// <summary>
		/// Event fired before a key down occurs.
		/// </summary>
		/// <param name="e">Arguments.</param>
		/// <returns>True if event must be fired.</returns>
		protected override bool BeforeKeyDown(KeyEventArgs e)
		{
			// With no dataset every key is swallowed; returning false keeps the base grid from
			// handling the key.
			if (dataSet == null)
			{
				return false;
			}

			// Ctrl+A selects every displayed row, from firstRow to firstRow + DataRowsCount - 1,
			// in multi-selection mode, and reports the last dataset row.
			if ((ColType == GridHighlighting.None) && e.Control && (e.KeyCode == Keys.A) && (RowSelectionType == GridSelectionType.Multi))
			{
				dataSet.ClearSelect();
				SelRows.Clear();
				int firstRow = this.firstRow;
				int lastRow = firstRow + DataRowsCount - 1;
				for (int i = firstRow; i <= lastRow; i++)
				{
					vertDim.Select(i + iColHeaders - this.firstRow);
					dataSet.Select(i, true);
				}
				this.Refresh();
				if (OnSelectRow != null)
				{
					OnSelectRow(dataSet.Count - 1, -1);
				}
				return false;
			}

			// Insert toggles the focused row's selection as if Control-clicked and moves the focus
			// down one row.
			if (e.KeyCode == Keys.Insert)
			{
				int dsRow = GetDsRow(focusCell.Row);
				SelectRowInternal(focusCell.Row, true);
				DownKey();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Event fired on key press.
		/// </summary>
		/// <param name="e">Arguments.</param>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			try
			{
				// Typing on an editable data cell opens the text editor seeded with the typed
				// character and the caret after it.
				if (IsColHeaderRow(FocusCell))
				{
					return;
				}

				int dsRow = GetDsRow(FocusCell.Row);
				int dsCol = GetDsCol(FocusCell.Col);

				AlfaDataSetInfo dataSetInfo = dataSet.Info;
				if (dataSetInfo == null)
				{
					return;
				}

				AlfaDataSetColInfo colInfo = dataSetInfo.GetEndColumns()[dsCol];
				AlfaDataSetCellInfo cInfo = null;
				if (colInfo == null)
				{
					cInfo = dataSet.GetCellInfo(dsRow, dsCol);
				}
				else
				{
					cInfo = dataSet.GetCellInfo(dsRow, colInfo.ColIndex);
				}

				if (cInfo != null)
				{
					// Read-only cells and cells edited through a drop-down range ignore typing;
					// cell info takes precedence over column info.
					if ((cInfo.ReadOnly) || (cInfo.Range != null))
					{
						return;
					}
				}
				else
				{
					if ((colInfo == null) || (colInfo.ReadOnly) || (colInfo.Range != null))
					{
						return;
					}
				}

				ShowEdit(FocusCell.Col, FocusCell.Row, System.Windows.Forms.HorizontalAlignment.Left, false);
				inplaceEdit.Text = new string(e.KeyChar, 1);
				inplaceEdit.Select(1, 0);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Data, ex.Message, ex);
			}
		}


		/// <summary>
		/// Event fired at the end of the edition.
		/// </summary>
		/// <param name="colNum">Edited column.</param>
		/// <param name="rowNum">Edited row.</param>
		protected override void EndEdition(int colNum, int rowNum)
		{
			// Writes the editor text into the dataset value of the edited cell, mapping the grid
			// column to its end column and the grid row to its dataset row.
			if (dataSet == null)
			{
				return;
			}

			colNum = GetDsCol(colNum);
			AlfaDataSetInfo dataSetInfo = dataSet.Info;
			if (dataSetInfo == null)
			{
				return;
			}

			AlfaDataSetColInfo colInfo = dataSetInfo.GetEndColumns()[colNum];
			string editingString = GetEditText();
			AlfaDataSetRow row = dataSet[GetDsRow(rowNum)];
			AlfaValue assignValue = row.Values[colInfo.ColIndex];
			try
			{
				// The value is set and the row marked changed only when the text differs; if Set
				// throws, the row keeps its Changed flag as it was and an error message is shown.
				if (assignValue.ToString() != editingString)
				{
					assignValue.Set(editingString);
					row.Changed = true;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Data, ex.Message, ex);
				AlfaGui.ShowError(Tr.Translate("Invalid format of input value."));
			}
		}

		/// <summary>
		/// Event fired when a change is detected in combo box.
		/// </summary>
		/// <param name="colNum">Column number where the combo box is placed.</param>
		/// <param name="rowNum">Row number where the combo box is placed.</param>
		/// <param name="comboBox">Combo box with the dataset values.</param>
		protected override void ComboBoxSelectionMade(int colNum, int rowNum, ComboBox comboBox)
		{
			// Writes the drop-down choice into the edited cell. The range stored in the combo's
			// Tag supplies the chosen row; an empty or missing range changes nothing.
			colNum = GetDsCol(colNum);
			AlfaDataSetInfo dataSetInfo = dataSet.Info;
			if (dataSetInfo == null)
			{
				return;
			}

			AlfaDataSetColInfo colInfo = dataSetInfo.GetEndColumns()[colNum];
			int selIndex = comboBox.SelectedIndex;
			AlfaDataSet auxDs = (AlfaDataSet)comboBox.Tag;
			if ((auxDs == null) || (auxDs.Count == 0))
			{
				return;
			}

			AlfaDataSetRow row = dataSet[GetDsRow(rowNum)];
			AlfaValue assignValue = row.Values[colInfo.ColIndex];

			// The chosen range row becomes the range's only selected row, which also preselects it
			// the next time the drop-down opens.
			auxDs.ClearSelect();
			auxDs.Select(selIndex, true);

			AlfaValue cbValue = null;

			// Reference values take the chosen row's reference, or an empty AlfaRefValue when that
			// reference is empty; other values take the range's first column.
			if (assignValue.Type == AlfaValueType.Reference)
			{
				if (auxDs[selIndex].Reference.IsEmpty)
				{
					cbValue = new AlfaRefValue();
				}
				else
				{
					cbValue = new AlfaRefValue(auxDs[selIndex].Reference);
				}
			}
			else
			{
				cbValue = auxDs.GetValue(selIndex, auxDs.Columns[0]);
			}
			// Tag is cleared once the range has been read.
			comboBox.Tag = null;
			try
			{
				if (!assignValue.Equals(cbValue))
				{
					assignValue.Set(cbValue);
					row.Changed = true;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Data, ex.Message, ex);
			}
		}

		/// <summary>
		/// Event fired before a mouse move occurs.
		/// </summary>
		/// <param name="e">Arguments from the mouse.</param>
		/// <returns>True if mouse move must be fired.</returns>
		protected override bool BeforeMouseMove(MouseEventArgs e)
		{
			// Tracks the hovered row and sets the cursor; returning false stops the base grid from
			// setting its own cursor. Exceptions are logged and the base handling goes ahead.
			try
			{
				GridHitTest ght = HitTest(e.X, e.Y);
				if (ght.Type != GridHitType.Nowhere)
				{
					// During a column or row resize the base grid keeps full control.
					if ((gridState.Action == GridAction.HorResize) || (gridState.Action == GridAction.VertResize))
					{
						return true;
					}

					int dsRow = GetDsRow(ght.Cell.Row);
					int dsCol = GetDsCol(ght.Cell.Col);

					// Over a header the hover is cleared and the cursor shows whether the column
					// can be sorted.
					if (IsColHeaderRow(ght.Cell))
					{
						LeaveRow();
						if (dsCol < 0)
						{
							return true;
						}
						SetSortCursor(dsCol);
						return false;
					}
					EnterRow(ght.Cell.Row);

					AlfaDataSetInfo dataSetInfo = dataSet.Info;
					if ((dataSetInfo != null) && (dsCol >= 0))
					{
						AlfaDataSetColInfo colInfo = dataSetInfo.GetEndColumns()[dsCol];
						if (colInfo.ColIndex == -1)
						{
							return true;
						}
						if (dataSet[dsRow].Values[colInfo.ColIndex].Defined())
						{
							// Defined HotSpot values show a hand cursor to mark them as clickable.
							if (colInfo.SubType == AlfaDataSetColSubType.HotSpot)
							{
								Cursor = Cursors.Hand;
								return false;
							}
						}
						return true;
					}
				}
				LeaveRow();
				return true;
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Data, ex.Message, ex);
				return true;
			}
		}

		/// <summary>
		/// curRow is cleared before the repaint so the old row is drawn without the hover color.
		/// </summary>
		private void LeaveRow()
		{
			if (curRow != -1)
			{
				var prv = curRow;
				curRow = -1;
				RepaintRow(prv);
			}
		}

		/// <summary>
		/// Moves the hover highlight: the previous row is repainted with curRow at -1, then the new
		/// row with curRow set to it.
		/// </summary>
		private void EnterRow(int aRow)
		{
			if (curRow != aRow)
			{
				if (curRow != -1)
				{
					var prv = curRow;
					curRow = -1;
					RepaintRow(prv);
				}
				curRow = aRow;
				RepaintRow(aRow);
			}
		}

		/// <summary>
		/// Shows a hand cursor over a header the dataset can sort by and an arrow otherwise; iCol
		/// is a data column mapped through the end columns when column info exists.
		/// </summary>
		public void SetSortCursor(int iCol)
		{
			if ((dataSet == null) || (dataSet.Count == 0))
			{
				return;
			}

			string sortColumn = "";
			AlfaDataSetInfo info = dataSet.Info;
			if (info == null)
			{
				sortColumn = dataSet.Columns[iCol];
			}
			else
			{
				AlfaDataSetColInfo colInfo = info.GetEndColumns()[iCol];
				sortColumn = dataSet.Columns[colInfo.ColIndex];
			}

			if (dataSet.SortColumns.IndexOf(sortColumn) == -1)
			{
				Cursor = Cursors.Arrow;
				return;
			}
			Cursor = Cursors.Hand;
		}

		/// <summary>
		/// After the base handling, raises OnStartDrag with the dataset row under the pointer,
		/// unless the press was outside the cells, on a header, during a resize, or the dataset is
		/// empty.
		/// </summary>
		protected override void StartDrag(MouseEventArgs e)
		{
			base.StartDrag(e);

			if ((dataSet == null) || (dataSet.Count == 0))
			{
				return;
			}

			GridHitTest ght = HitTest(e.X, e.Y);
			if (ght.Type == GridHitType.Nowhere)
			{
				return;
			}

			if ((gridState.Action == GridAction.HorResize) || (gridState.Action == GridAction.VertResize))
			{
				return;
			}

			if (IsColHeaderRow(ght.Cell))
			{
				return;
			}

			int dsRow = GetDsRow(ght.Cell.Row);
			AlfaReference itemreference = dataSet[dsRow].Reference;

			if (OnStartDrag != null)
			{
				OnStartDrag(dsRow);
			}
		}

		/// <summary>
		/// Designer setup: names and sizes the in-place editors and loads imageList from the form's
		/// resources with magenta as its transparent color.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new global::System.ComponentModel.Container();
			global::System.Resources.ResourceManager resources = new global::System.Resources.ResourceManager(typeof(global::BellaTra.AlfaDataSetBrowserGrid));
			this.imageList = new global::System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// inplaceCalendar
			// 
			this.inplaceCalendar.Name = "inplaceCalendar";
			// 
			// inplaceEdit
			// 
			this.inplaceEdit.Name = "inplaceEdit";
			this.inplaceEdit.Size = new global::System.Drawing.Size(100, 13);
			// 
			// inplaceCombo
			// 
			this.inplaceCombo.Name = "inplaceCombo";
			this.inplaceCombo.Size = new global::System.Drawing.Size(121, 21);
			// 
			// inplaceButton
			// 
			this.inplaceButton.Name = "inplaceButton";
			// 
			// imageList
			// 
			this.imageList.ImageSize = new global::System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((global::System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = global::System.Drawing.Color.Magenta;
			// 
			// TorlafenDataSetBrowserGrid
			// 
			this.Name = "AlfaDataSetBrowserGrid";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Creates the component container that owns the image list and loads the images from the
		/// resource "imageList.ImageStream". Index 0 and 1 are used for collapsed and expanded tree
		/// rows, 2 and 3 for the sort arrows.
		/// </summary>
		private void InitializeImageList()
		{
			//
			// imageList
			//
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlfaDataSetBrowserGrid));
			this.imageList = new System.Windows.Forms.ImageList(this.components);

			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = Color.Transparent;
		}

		/// <summary>
		/// Sorts the dataset by the data column iCol when the dataset allows sorting by that column
		/// name, and does nothing otherwise.
		/// </summary>
		public void SortDataSet(int iCol)
		{
			if ((dataSet == null) || (dataSet.Count == 0))
			{
				return;
			}

			string sortColumn = "";
			AlfaDataSetInfo info = dataSet.Info;
			if (info == null)
			{
				sortColumn = dataSet.Columns[iCol];
			}
			else
			{
				AlfaDataSetColInfo colInfo = info.GetEndColumns()[iCol];
				sortColumn = dataSet.Columns[colInfo.ColIndex];
			}

			if (dataSet.SortColumns.IndexOf(sortColumn) == -1)
			{
				return;
			}

			dataSet.SortByColumn(sortColumn);
			// Sorting reorders the rows, so the grid selection is rebuilt from the dataset's
			// selection flags at their new positions.
			SelRows.Clear();
			for (int i = 0; i < dataSet.Count; i++)
			{
				if (dataSet[i].IsSelected)
				{
					AddSelRow(i);
				}
			}
			this.Refresh();
		}

		#region events

		/// <summary>
		/// Event fired on paint.
		/// </summary>
		/// <param name="e">Arguments.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Fits the columns to the client width only when no widths have been saved and the
			// layout is not Resizable, whose widths are given in characters.
			if (bRecalculate)
			{
				bRecalculate = false;
				if (!geometry.Initialized)
				{
					if ((dataSet != null) &&
						((dataSet.Info == null) || (dataSet.Info.Layout != AlfaDataSetLayout.Resizable)))
					{
						AdjustColumnsToClient();
					}
				}
			}

			base.OnPaint(e);
		}

		/// <summary>
		/// Event fired on resize.
		/// </summary>
		/// <param name="e">Arguments.</param>
		protected override void OnResize(EventArgs e)
		{
			// The widths are recalculated and bRecalculate set so the next paint can fit them to
			// the new size; Invalidate(true) repaints child controls too.
			base.OnResize(e);
			SetColumnWidths();
			bRecalculate = true;
			Invalidate(true);
		}

		/// <summary>
		/// Event fired after a column is resized.
		/// </summary>
		/// <param name="e">Arguments.</param>
		/// <param name="aColNum">Column that has changed.</param>
		protected override void AfterColumnResized(MouseEventArgs e, int aColNum)
		{
			// Once geometry holds widths, only the resized column's entry is updated; before that,
			// the widths of all columns are recorded in order.
			if (geometry.Initialized)
			{
				geometry.ColWidths[aColNum] = GetColWidth(aColNum);
			}
			else
			{
				for (int i = 0; i < ColCount; i++)
				{
					geometry.ColWidths.Add(GetColWidth(i));
				}
			}
		}

		#endregion
	}
}
