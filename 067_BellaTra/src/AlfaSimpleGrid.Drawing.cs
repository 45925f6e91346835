/*
 * Paints the grid control. OnPaint fills the clip area with BackColor and hands it to Draw. Draw
 * walks the visible rows and columns, and paints the background and content of each cell that lies
 * outside a merged region. It then draws the grid lines, unless bDrawGridFirst put them first.
 * After that it redraws each merged region over them, and finally the focus frame. A cell's
 * background color is chosen in priority order: header, then row or column highlighting, then
 * selection, then the focus cell. All rectangles come from GetCellRect and GetRegionRect. The
 * text, image and check-box helpers are for overrides of DrawCell.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using AlfaCore;

namespace BellaTra
{
	// painting of AlfaSimpleGrid
	public partial class AlfaSimpleGrid
	{
		protected override void OnPaint(PaintEventArgs e)
		{
			// The dimensions take their ClientLength from the current client size, and every
			// visible segment computed below depends on it.
			SyncClient();
			using (SolidBrush bg = new SolidBrush(BackColor))
				e.Graphics.FillRectangle(bg, e.ClipRectangle);
			// bAll is true when the whole client area is invalid, so Draw can treat the clip as
			// the full control.
			Draw(e.Graphics, e.ClipRectangle, e.ClipRectangle == ClientRectangle);
			base.OnPaint(e);
		}

		protected override void OnResize(EventArgs e)
		{
			SyncClient();
			base.OnResize(e);
			// Invalidates the whole control so that cells and grid lines are laid out again,
			// unless an update is open.
			RepaintTable();
		}

		/// <summary>
		/// Paints the visible cells that meet clipRect (all of them when bAll), then the merged
		/// regions over them, then the grid lines and the focus frame.
		/// </summary>
		protected virtual void Draw(Graphics graph, Rectangle clipRect, bool bAll)
		{
			if (bAll)
				clipRect = ClientRectangle;

			// When the lines go first, any cell whose background is filled covers the line on its
			// own last pixel. That happens for header, highlighted, selected and focus cells.
			// Cells left in BackColor keep their lines.
			if (bDrawGridFirst)
				DrawGridLines(graph, clipRect);

			GridSegment vSeg = new GridSegment(0, 0);
			VisibleElementsIterator vIt = new VisibleElementsIterator(vertDim);
			int vOff;
			int row;
			// Loops over the visible rows. GetNext advances vSeg and returns the row index, and
			// the loop ends when it returns a negative value.
			while ((row = vIt.GetNext(ref vSeg, out vOff)) >= 0)
			{
				GridSegment hSeg = new GridSegment(0, 0);
				VisibleElementsIterator hIt = new VisibleElementsIterator(horDim);
				int hOff;
				int col;
				while ((col = hIt.GetNext(ref hSeg, out hOff)) >= 0)
				{
					GridCell cell = new GridCell(col, row);
					// A cell inside a merged region is skipped here; the whole region is painted
					// once in the loop further down.
					if (mergedRegions.CellInRegion(cell))
						continue;
					Rectangle rc = GetCellRect(cell);
					// A hidden cell gives an empty rectangle. Cells outside the clip are skipped,
					// so a small invalidation paints only a few cells.
					if (rc.IsEmpty || !rc.IntersectsWith(clipRect))
						continue;
					DrawCellBackground(graph, cell, rc);
					DrawCell(graph, cell, rc);
				}
			}

			if (!bDrawGridFirst)
				DrawGridLines(graph, clipRect);

			for (int i = 0; i < mergedRegions.Count; i++)
			{
				MergedRegion mr = mergedRegions[i];
				Rectangle rc = GetRegionRect(mr);
				if (rc.IsEmpty || !rc.IntersectsWith(clipRect))
					continue;
				// Grid lines run across the full client width or height, so they also cross merged
				// regions. Filling the region with BackColor erases them inside it, and the frame
				// then redraws only its outer edges.
				using (SolidBrush bg = new SolidBrush(BackColor))
					graph.FillRectangle(bg, rc);
				// With DrawCells off, the region stays blank and shows only its frame.
				if (mr.DrawCells)
					DrawMergedRegion(graph, mr, rc);
				DrawRegionFrame(graph, mr, rc);
			}

			if (!focusCell.IsEmpty && Focused)
			{
				MergedRegion fr = mergedRegions.GetCellRegion(focusCell);
				// For a focus cell inside a merged region, the frame surrounds the whole region.
				Rectangle frc = fr != null ? GetRegionRect(fr) : GetCellRect(focusCell);
				if (!frc.IsEmpty)
					ControlPaint.DrawFocusRectangle(graph, frc);
			}
		}

		// fills highlighting of odd/even rows or columns and selection
		protected virtual void DrawCellBackground(Graphics graph, GridCell cell, Rectangle cellRect)
		{
			// Header cells always get the system control color. Highlighting, selection and focus
			// colors never apply to them.
			if (IsCellInHeader(cell))
			{
				graph.FillRectangle(SystemBrushes.Control, cellRect);
				return;
			}
			Color c = BackColor;
			// Row indices count the header rows too. Even colors rows 0, 2, 4 and Odd colors rows
			// 1, 3, 5. With one header row, Odd therefore starts at the first data row.
			if (vertDim.Highlighting != GridHighlighting.None && (cell.Row % 2 == (vertDim.Highlighting == GridHighlighting.Even ? 0 : 1)))
				c = vertDim.HighlightingColor;
			// Runs after the row test, so where both apply the column highlighting color wins.
			if (horDim.Highlighting != GridHighlighting.None && (cell.Col % 2 == (horDim.Highlighting == GridHighlighting.Even ? 0 : 1)))
				c = horDim.HighlightingColor;
			// A row or column that is selected overrides any highlighting.
			bool bSelected = IsRowSelected(cell.Row) || horDim.IsSelected(cell.Col);
			if (bSelected)
				c = selBgColor;
			if (cell == focusCell)
			{
				// An Empty focus color leaves the color already chosen, selection or highlight.
				Color fc = bSelected ? focusCellSelColor : focusCellColor;
				if (!fc.IsEmpty)
					c = fc;
			}
			// OnPaint has already filled the clip with BackColor, so a fill is only needed when
			// the color differs.
			if (c != BackColor)
				using (SolidBrush b = new SolidBrush(c))
					graph.FillRectangle(b, cellRect);
		}

		// paints the content of one cell; the simple grid holds no data, derived grids draw it
		protected virtual void DrawCell(Graphics graph, GridCell cell, Rectangle cellRect)
		{
		}

		// paints a merged region; by default the content of its left top cell over the whole area
		protected virtual void DrawMergedRegion(Graphics graph, MergedRegion aRegion, Rectangle regRect)
		{
			// The region's LT corner is passed as the cell. DrawCell overrides therefore read that
			// cell's data while painting across the whole of regRect.
			DrawCell(graph, new GridCell(aRegion.LT.X, aRegion.LT.Y), regRect);
		}

		protected void DrawRegionFrame(Graphics graph, MergedRegion mr, Rectangle rc)
		{
			// Only the bottom and right edges are drawn, at the last pixel inside rc. These match
			// where DrawGridLines puts the line that ends each row and column.
			if (mr.HorGrid && vertDim.DrawGrid)
				using (Pen p = CreateGridPen(vertDim))
				{
					graph.DrawLine(p, rc.Left, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
				}
			if (mr.VertGrid && horDim.DrawGrid)
				using (Pen p = CreateGridPen(horDim))
				{
					graph.DrawLine(p, rc.Right - 1, rc.Top, rc.Right - 1, rc.Bottom - 1);
				}
		}

		protected Pen CreateGridPen(SimpleGridDimention dim)
		{
			// The caller owns the pen and disposes it; the line is solid unless the style is
			// Dotted.
			Pen p = new Pen(dim.GridColor);
			if (dim.GridStyle == GridLinesStyle.Dotted)
				p.DashStyle = DashStyle.Dot;
			return p;
		}

		// grid lines at the end of each visible column and row (headers only with GridInHeader)
		protected virtual void DrawGridLines(Graphics graph, Rectangle clipRect)
		{
			int width = ClientSize.Width;
			int height = ClientSize.Height;
			if (horDim.DrawGrid)
			{
				using (Pen p = CreateGridPen(horDim))
				{
					GridSegment seg = new GridSegment(0, 0);
					VisibleElementsIterator it = new VisibleElementsIterator(horDim);
					int off, el;
					while ((el = it.GetNext(ref seg, out off)) >= 0)
					{
						GridSegment v = horDim.GetElementVisibleSegment(el);
						// Each line sits on the last pixel of its element: a column with Start 50
						// and Length 80 gets its line at x 129.
						int x = (int)(v.Start + v.Length) - 1;
						// Both clip edges count as inside, so a line exactly on the clip's right
						// edge is still drawn.
						if (x >= clipRect.Left && x <= clipRect.Right)
							DrawGridLine(graph, p, el, x, true, height);
					}
				}
			}
			if (vertDim.DrawGrid)
			{
				using (Pen p = CreateGridPen(vertDim))
				{
					GridSegment seg = new GridSegment(0, 0);
					VisibleElementsIterator it = new VisibleElementsIterator(vertDim);
					int off, el;
					while ((el = it.GetNext(ref seg, out off)) >= 0)
					{
						GridSegment v = vertDim.GetElementVisibleSegment(el);
						int y = (int)(v.Start + v.Length) - 1;
						if (y >= clipRect.Top && y <= clipRect.Bottom)
							DrawGridLine(graph, p, el, y, false, width);
					}
				}
			}
		}

		private void DrawGridLine(Graphics graph, Pen p, int el, int pos, bool bVert, int length)
		{
			// lines through the other axis' headers only when grid in header is on
			SimpleGridDimention other = bVert ? vertDim : horDim;
			// The sum runs over the lengths of the header elements. With two header rows of 20 and
			// 18, column lines start at y 38, below the headers.
			int start = 0;
			if (!other.GridInHeader)
			{
				for (int i = 0; i < other.HeadersElCount; i++)
					start += other.GetLength(i);
			}
			if (bVert)
				graph.DrawLine(p, pos, start, pos, length);
			else
				graph.DrawLine(p, start, pos, length, pos);
		}

		#region text and image helpers
		protected void DrawText(Graphics graph, Font font, Rectangle rc, string text, StringAlignment align)
		{
			// Null or empty text draws nothing.
			if (string.IsNullOrEmpty(text))
				return;
			using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
			using (SolidBrush b = new SolidBrush(textColor))
			{
				sf.Alignment = align;
				sf.LineAlignment = StringAlignment.Center;
				sf.Trimming = StringTrimming.EllipsisCharacter;
				// The text stays on one line, centered vertically, with an ellipsis when cut. A
				// 2-pixel inset on the left and right keeps it off the grid lines.
				Rectangle r = Rectangle.Inflate(rc, -2, 0);
				graph.DrawString(text, font, b, r, sf);
			}
		}
		public void DrawTextLeft(Graphics graph, Font font, Rectangle rc, string text)
		{
			DrawText(graph, font, rc, text, StringAlignment.Near);
		}
		public void DrawTextCenter(Graphics graph, Font font, Rectangle rc, string text)
		{
			DrawText(graph, font, rc, text, StringAlignment.Center);
		}
		public void DrawTextRight(Graphics graph, Font font, Rectangle rc, string text)
		{
			DrawText(graph, font, rc, text, StringAlignment.Far);
		}
		// the cell variants draw inside the part of the cell rectangle that is visible
		public void DrawTextLeft(Graphics graph, Font font, GridCell cell, Rectangle rc, string text)
		{
			DrawText(graph, font, ClipToCell(cell, rc), text, StringAlignment.Near);
		}
		public void DrawTextCenter(Graphics graph, Font font, GridCell cell, Rectangle rc, string text)
		{
			DrawText(graph, font, ClipToCell(cell, rc), text, StringAlignment.Center);
		}
		public void DrawTextRight(Graphics graph, Font font, GridCell cell, Rectangle rc, string text)
		{
			DrawText(graph, font, ClipToCell(cell, rc), text, StringAlignment.Far);
		}
		/// <summary>
		/// With ClipCells off, or for a hidden cell, rc is returned as is, so the text may run past
		/// the cell border.
		/// </summary>
		private Rectangle ClipToCell(GridCell cell, Rectangle rc)
		{
			if (!bClipCells)
				return rc;
			Rectangle crc = GetCellRect(cell);
			return crc.IsEmpty ? rc : Rectangle.Intersect(rc, crc);
		}
		// draws the image in the rectangle, centered when bCenter, else at its left
		public void DrawImage(Graphics graph, Rectangle rc, Image image, bool bCenter)
		{
			if (image == null)
				return;
			// A rectangle at Left 10 and Width 40 with a 16-pixel image gives x 22 when centered;
			// otherwise the image is inset 2 pixels from the left edge.
			int x = bCenter ? rc.Left + (rc.Width - image.Width) / 2 : rc.Left + 2;
			int y = rc.Top + (rc.Height - image.Height) / 2;
			graph.DrawImage(image, x, y, image.Width, image.Height);
		}
		public void DrawImageRight(Graphics graph, Rectangle rc, Image image)
		{
			if (image == null)
				return;
			// Places the image 2 pixels in from the right edge, centered vertically.
			int x = rc.Right - image.Width - 2;
			int y = rc.Top + (rc.Height - image.Height) / 2;
			graph.DrawImage(image, x, y, image.Width, image.Height);
		}
		// check box mark in the middle of the cell
		public void DrawBoolean(Graphics graph, Rectangle rc, bool bValue)
		{
			// The box is at most 13 pixels and 2 smaller than the shorter side, so an 80 by 12
			// cell gets a 10-pixel box. Cells 2 pixels or less in height or width get nothing.
			int size = Math.Min(13, Math.Min(rc.Width, rc.Height) - 2);
			if (size <= 0)
				return;
			Rectangle box = new Rectangle(rc.Left + (rc.Width - size) / 2, rc.Top + (rc.Height - size) / 2, size, size);
			ControlPaint.DrawCheckBox(graph, box, (bValue ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat);
		}
		#endregion
	}
}
