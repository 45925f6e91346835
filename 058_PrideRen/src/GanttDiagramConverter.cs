/*
 * Renders a Gantt presentation object onto an AlfaGraphics surface and wraps that rendering into
 * bitmap, metafile, SVG and paged PNG exports. Draw is the central path. It draws the admin (tree)
 * area and then shifts the transform past it, mirrors the surface for right-to-left cultures,
 * draws the caption cells, and then paints four clipped passes in a fixed order: time-line header,
 * row captions, content and area delimiters. All geometry comes from the diagram object
 * (FixedWidth, FixedHeight, RealCellSize, XScroll, YScroll, zoom), and colours come from the
 * model's GUI scheme, read once at construction. The draw flags are shared mutable state: most
 * export methods switch selection and expand/collapse drawing off or on for one render and restore
 * the old values in a finally block.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ObdaLix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;

namespace PrideRen
{
	/// <summary>
	/// Owns a font and two tree images created in SetDefaultValues, so instances should be disposed
	/// once the diagram is no longer drawn.
	/// </summary>
	public class GanttDiagramConverter : ImageConverterBase, IDisposable
	{
		/// <summary>
		/// Caches the model source from the diagram and then loads theme colours, the font and the
		/// images; the diagram, its ModelSource and its GuiScheme must all be non-null here.
		/// </summary>
		public GanttDiagramConverter(AlfaPresentationGanttDiagram aGantt)
			: base()
		{
			this.ms = aGantt.ModelSource;
			this.gantt = aGantt;
			textColor = ms.GuiScheme.AppFontColor;
			SetDefaultValues();
		}

		/// <summary>
		/// Releases only the three resources this class creates; nulling each field makes a second
		/// call a no-op.
		/// </summary>
		public void Dispose()
        {
            if (plusBmp != null)
            {
				plusBmp.Dispose();
				plusBmp = null;
			}
            if (minusBmp != null)
            {
				minusBmp.Dispose();
				minusBmp = null;
			}
            if (defFont != null)
			{
				defFont.Dispose();
				defFont = null;
			}
		}

		/// <summary>
		/// Despite its name, this returns the diagram presentation object; local variables typed
		/// Matrix elsewhere in the class resolve to the Drawing2D transform type, because type
		/// lookup does not consider properties.
		/// </summary>
		public AlfaPresentationGanttDiagram Matrix
			{
			get
			{
				return gantt;
			}
		}

		#region Fields
		/// <summary>
		/// Supplies the GUI scheme colours, the icon manager and the right-to-left flag used
		/// throughout drawing.
		/// </summary>
		private AlfaModelSource ms;

		private AlfaPresentationGanttDiagram gantt;
		/// <summary>
		/// Background for the bitmap exports; SetDefaultValues replaces this initial value with the
		/// system window colour.
		/// </summary>
		private Color backColor = Color.White;
		/// <summary>
		/// Created in pixel units by SetDefaultValues and disposed in Dispose.
		/// </summary>
		private Font defFont;

		private Color gridColor = Color.Gray;
		private Color textColor = Color.Empty;
		private Color itemSelColor = Color.Gold;
		private Color headerBColor = Color.Gainsboro;
		/// <summary>
		/// cllColor is the light bevel drawn on the top and left inner edges of header, caption and
		/// data cells; cdColor is the dark bevel on their bottom and right inner edges.
		/// </summary>
		private Color cllColor = Color.WhiteSmoke;
		private Color cdColor = Color.LightGray;
        /// <summary>
        /// Background and text colours for the time-line header cells, taken from the dataset
        /// header skin.
        /// </summary>
        private Color datasetHeaderBGColor = Color.Empty;
        private Color datasetHeaderFGColor = Color.Empty;
        /// <summary>
        /// Plus and minus images for collapsed and expanded tree rows; they stay null if the
        /// resources cannot be read.
        /// </summary>
        private Image plusBmp;
		private Image minusBmp;
        /// <summary>
        /// bDrawExpandCollapse decides whether the admin area is drawn and the rest is shifted past
        /// it; bDrawGanttOnly skips the admin area, caption and row captions;
        /// bStartTextInVisibleSection keeps bar captions from starting left of the caption column.
        /// </summary>
        private bool bDrawSelection = true;
        private bool bDrawExpandCollapse = true;
		private bool bDrawGanttOnly = false;
		private bool bStartTextInVisibleSection = true;
		#endregion Fields

		public bool DrawSelection
		{
			get { return bDrawSelection; }
			set { bDrawSelection = value; }
		}

		public bool DrawExpandCollapse
		{
			get { return bDrawExpandCollapse; }
			set { bDrawExpandCollapse = value; }
		}

		public bool DrawGanttOnly
		{
			get { return bDrawGanttOnly; }
			set { bDrawGanttOnly = value; }
		}

		public bool StartTextInVisibleSection
        {
			get { return bStartTextInVisibleSection; }
            set { bStartTextInVisibleSection = value; }
        }

		/// <summary>
		/// Every colour except the two bevel colours comes from the GUI scheme, so changing the
		/// scheme after construction has no effect on this instance.
		/// </summary>
		private void SetDefaultValues()
		{
			backColor = SystemColors.Window;
			defFont = ms.GuiScheme.AppFont.CreateFont(GraphicsUnit.Pixel);
			gridColor = ms.GuiScheme.DSGridColor;
			itemSelColor = ms.GuiScheme.DSBackSelColor;
			textColor = ms.GuiScheme.AppFontColor;
			headerBColor = ms.GuiScheme.DSHeaderBackColor1;
			datasetHeaderBGColor = ms.GuiScheme.DatasetHeaderSkin.BackColor;
			datasetHeaderFGColor = ms.GuiScheme.DatasetHeaderSkin.ForeColor;
			cllColor = Color.FromArgb(246, 246, 246);
			cdColor = Color.FromArgb(217, 217, 217);

			// A failure while loading either image is only logged at debug level, leaving the
			// image null rather than aborting construction.
			try
			{
				// The names must match manifest resource names exactly, including the default
				// namespace and folder prefix.
				plusBmp = ReadImageFromResource("PrideRen.Resources.plus.png");
				minusBmp = ReadImageFromResource("PrideRen.Resources.minus.png");
			}
			catch (Exception exp)
            {
				LogHelper.WriteDebug(LogSubjects.Debug, exp.Message, exp);
			}
		}

		/// <summary>
		/// Scans the manifest names for an exact match and returns null on a miss or on any
		/// exception, so callers never see a load error.
		/// </summary>
		private Bitmap ReadImageFromResource(String aFullResourceName)
		{
			Assembly assem = this.GetType().Assembly;
			String[] names = assem.GetManifestResourceNames();
			try
			{
                foreach (String resName in names)
                {
                    if (resName == aFullResourceName)
                    {
                        using (Stream stream = assem.GetManifestResourceStream(resName))
                        {
                            using (Image img = Image.FromStream(stream))
                            {
                                // Image.FromStream needs its stream for the image's lifetime, so
                                // the image is copied into a new Bitmap before both usings dispose
                                // the stream and the original.
                                Bitmap retVal = new Bitmap(img);
                                // White pixels become transparent so the icons blend with whatever
                                // background they are drawn over.
                                retVal.MakeTransparent(Color.White);
                                return retVal;
                            }
                        }
                    }
                }
                return null;
            }
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Scaling by the current zoom is delegated to the diagram, so every pixel size derived
		/// here follows its zoom factor.
		/// </summary>
		private int GetZoomedValue(int aValue)
		{
			return gantt.GetZoomedValue(aValue);
		}

		/// <summary>
		/// Paints the whole diagram for the given clip rectangle. The order of the steps matters
		/// because later passes paint over earlier ones, which leaves the delimiter lines on top of
		/// the content.
		/// </summary>
		public void Draw(AlfaGraphics graph, Rectangle aClipRect)
		{
			// The full layout size; each clip rectangle below reaches from a fixed origin across
			// this size.
			Size size = gantt.RealSize;
			// The transform is saved before the admin shift and the mirroring and is restored at
			// the end, so the caller's transform is unchanged after drawing.
			Matrix savedMatrix = graph.Transform;

			// The admin area is drawn in unshifted coordinates. Everything after it is translated
			// right by the zoomed admin width, and the clip is moved left by the same amount so
			// that it stays in the shifted space; for example, width 20 at zoom 1.5 gives a shift
			// of 30, and a clip at X=100 becomes X=70.
			if (bDrawExpandCollapse && gantt.AdminAreaWidth > 0)
			{
				if (!bDrawGanttOnly)
					DrawAdminArea(graph, aClipRect);
				int shift = GetZoomedValue(gantt.AdminAreaWidth);
				graph.TranslateTransform(shift, 0);
				aClipRect.Offset(-shift, 0);
			}

			// Mirrors horizontally. The translation is computed relative to the current X offset
			// so that, combined with the -1 scale, the clip width is flipped in place; DrawString
			// undoes the mirroring for text so captions are not drawn backwards.
			if (ms.IsRightToLeftCulture)
			{
				Matrix matrix = graph.Transform;
				float transX = aClipRect.Width + matrix.OffsetX - 1;
				graph.TranslateTransform(transX - 2 * matrix.OffsetX, 0);
				graph.ScaleTransform(-1, 1);
			}

			// The header height and the caption-column width; the clipped passes use them to
			// separate the header band, the caption column and the content.
			int yShift = gantt.FixedHeight;
			int xShift = gantt.FixedWidth;

			if (!bDrawGanttOnly)
				DrawCaption(graph, aClipRect);

			// Each pass follows the same pattern: build a region, make it the clip, open a clip
			// group on the wrapper, draw, dispose the region and close the group.
			Region prevClip = null;
			Rectangle fullClipRectangle = Rectangle.Empty;

			// The time-line band starts at the caption-column edge and runs from the top, so
			// header cells cannot spill into the caption column.
			fullClipRectangle = new Rectangle(xShift, 0, size.Width + 1, size.Height + 1);
			prevClip = new Region(fullClipRectangle);
			graph.Clip = prevClip;
			graph.StartClipGroup(fullClipRectangle);
			DrawTimeLines(graph, aClipRect);
			prevClip.Dispose();
			graph.EndClipGroup();

			if (!bDrawGanttOnly)
			{
				// Row captions are clipped from the header bottom down, so they never overlap the
				// time-line band.
				fullClipRectangle = new Rectangle(0, yShift, size.Width + 1, size.Height + 1);
				prevClip = new Region(fullClipRectangle);
				graph.Clip = prevClip;
				graph.StartClipGroup(fullClipRectangle);
				DrawRowCaptions(graph, aClipRect);
				prevClip.Dispose();
				graph.EndClipGroup();
			}

			// The content pass uses a margin of 10 instead of 1 beyond the layout size.
			fullClipRectangle = new Rectangle(xShift, yShift, size.Width + 10, size.Height + 10);
			prevClip = new Region(fullClipRectangle);
			graph.Clip = prevClip;
			graph.StartClipGroup(fullClipRectangle);
			DrawContent(graph, aClipRect);
			prevClip.Dispose();
			graph.EndClipGroup();

			// The delimiter lines may run over the whole diagram, so this last pass uses the full
			// area.
			fullClipRectangle = new Rectangle(0, 0, size.Width + 1, size.Height + 1);
			prevClip = new Region(fullClipRectangle);
			graph.Clip = prevClip;
			graph.StartClipGroup(fullClipRectangle);
			DrawAreaDelimiters(graph, aClipRect);
			prevClip.Dispose();
			graph.EndClipGroup();

			graph.Transform = savedMatrix;
			savedMatrix.Dispose();
		}

		/// <summary>
		/// Paints the admin column: a header-coloured corner with one numbered box per expand
		/// level, then, for each row inside the clip, a header-coloured strip with grid lines and
		/// that row's tree glyphs.
		/// </summary>
		private void DrawAdminArea(AlfaGraphics graph, Rectangle aClipRect)
		{
			// Despite its name, rowTop holds the zoomed admin width and serves as the width of
			// every strip below.
			int rowTop = GetZoomedValue(gantt.AdminAreaWidth);

			Rectangle rect = new Rectangle(0, 0, rowTop, gantt.FixedHeight);
			SolidBrush brush = new SolidBrush(headerBColor);
			graph.FillRectangle(brush, rect);
			brush.Dispose();

			// Without tree levels only the corner is painted; the row strips and tree lines are
			// skipped too.
			if (gantt.TreeLevel <= 0)
				return;

			Font expandLevelFont = gantt.CreateZoomFont(gantt.TreeFont);
			// sl is a zoomed 2-pixel gap; each box shrinks by sl so that one box plus one gap
			// equals the zoomed tree box size.
			int sl = GetZoomedValue(2);
			Size boxSize = new Size(gantt.TreeBoxSize.Width, gantt.TreeBoxSize.Height);
			boxSize.Width = GetZoomedValue(boxSize.Width) - sl;
			boxSize.Height = GetZoomedValue(boxSize.Height) - sl;

			// The boxes sit along the bottom of the header, sl above its lower edge.
			Point spoint = new Point(
				GetZoomedValue(gantt.TreeBoxOffset),
				gantt.FixedHeight - boxSize.Height - sl);
			brush = new SolidBrush(Color.LightGray);
			Pen PWhite = new Pen(Color.White);
			// Each box gets the alternate back colour, a tree-colour outline and a centred number
			// from 1 to TreeLevel. GetExpandLevelHotSpotIndex and GetExpandLevelRectangle repeat
			// this geometry for hit-testing, so any change must be made in all three.
			for (int i = 0; i < gantt.TreeLevel; i++)
			{
				rect = new Rectangle(spoint, boxSize);
				brush.Color = ms.GuiScheme.DSBackAlterColor1;
				graph.FillRectangle(brush, rect);
				PWhite.Color = ms.GuiScheme.DSTreeColor;
				graph.DrawRectangle(PWhite, rect);

				String txt = (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
				// GenericTypographic hands out a new instance on each access, so changing its
				// alignment and disposing it here affects no other caller.
				using (StringFormat format = StringFormat.GenericTypographic)
                {
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
					brush.Color = ms.GuiScheme.DSTreeColor;
					DrawString(graph, txt, expandLevelFont, brush, rect, format);

					spoint.X += boxSize.Width + sl;
				}
			}
			brush.Dispose();
			PWhite.Dispose();
			expandLevelFont.Dispose();

			
			if (gantt.GanttDiagram == null || gantt.GanttDiagram.Rows.Count == 0)
				return;

			// Maps the clip to row indices. With FixedHeight 40, row height 20, a clip from 0 to
			// 100 and YScroll 3, fromIndex = (0-40)/20 = -2, raised to 0, then 3; toIndex =
			// (99-40)/20 = 2, then 5, capped at the last row. RealCellSize.Height must be
			// non-zero.
			int rowHeight = gantt.RealCellSize.Height;
			int fromIndex = (aClipRect.Top - gantt.FixedHeight) / rowHeight;
			if (fromIndex < 0) fromIndex = 0;
			fromIndex += gantt.YScroll;
			int toIndex = (aClipRect.Bottom - 1 - gantt.FixedHeight) / rowHeight;
			if (toIndex < 0) toIndex = 0;
			toIndex += gantt.YScroll;
			if (toIndex >= gantt.GanttDiagram.Rows.Count)
				toIndex = gantt.GanttDiagram.Rows.Count - 1;
			if (toIndex >= fromIndex)
			{

				Pen pen = new Pen(gridColor);
				brush = new SolidBrush(headerBColor);
				int iRow = fromIndex;
				// The first strip's top: (fromIndex - YScroll) * rowHeight + FixedHeight, which is
				// 40 in the example above; each further row then moves down by one row height.
				int yOffset = (iRow - gantt.YScroll) * rowHeight + gantt.FixedHeight;

				for (iRow = fromIndex; iRow <= toIndex; iRow++)
				{
					rect = new Rectangle(0, yOffset, rowTop, rowHeight);
					graph.FillRectangle(brush, rect);
					graph.DrawLine(pen, 0, rect.Top, rowTop, rect.Top);
					graph.DrawLine(pen, 0, rect.Bottom, rowTop, rect.Bottom);

					DrawTree(graph, rect.Top, rect.Bottom, iRow);

					yOffset += rowHeight;
				}

				pen.Dispose();
				brush.Dispose();
			}
		}

		/// <summary>
		/// Draws the tree connector lines and the plus/minus image for one row between yStart and
		/// yEnd. Its box sits at Level * box width plus the zoomed tree offset, centred vertically.
		/// </summary>
		private void DrawTree(AlfaGraphics graph, int yStart, int yEnd, int iRow)
		{
			Pen pen = new Pen(Color.FromArgb(0x6d, 0x7f, 0x8b));

			AlfaGanttDiagramRowArray diagramRows = gantt.GanttDiagram.Rows;

			Size boxSize = new Size(gantt.TreeBoxSize.Width, gantt.TreeBoxSize.Height);
			boxSize.Width = GetZoomedValue(boxSize.Width);
			boxSize.Height = GetZoomedValue(boxSize.Height);
			Size halfBoxSize = new Size(boxSize.Width / 2, boxSize.Height / 2);
			int left = GetZoomedValue(gantt.TreeBoxOffset);
			// dir is a zoomed single pixel, used for small nudges of lines and dots.
			int dir = GetZoomedValue(1);


			AlfaGanttDiagramRow diagramRow = diagramRows[iRow];
			Rectangle boxRect = new Rectangle(
				diagramRow.Level * boxSize.Width + left,
				yStart + (yEnd - yStart) / 2 - halfBoxSize.Height,
				boxSize.Width, boxSize.Height);

			// The centre of this row's box, less dir; an expanded row draws its line to the
			// children from here down to the row's bottom.
			int treeClassXCenter = boxRect.Left + halfBoxSize.Width - dir;
			int treeClassYCenter = boxRect.Top + halfBoxSize.Height;

			int halfColumnWidth = (treeClassXCenter - boxRect.Left) / 2;
			if (diagramRow.HasChildren)
			{
				int x = diagramRow.Level * boxSize.Width + left;
				int y = yStart + (yEnd - yStart - boxSize.Height) / 2 + dir;
				Rectangle cbRect = new Rectangle(x, y, boxSize.Width, boxSize.Height);
				if (diagramRow.IsExpanded)
				{
					graph.DrawLine(pen, treeClassXCenter, treeClassYCenter, treeClassXCenter, yEnd);
					// DrawImage is called with bKeepSize false, so the image is scaled into the
					// box while keeping its aspect ratio.
					DrawImage(graph, cbRect, minusBmp, false);
				}
				else
					DrawImage(graph, cbRect, plusBmp, false);
			}

			int x1 = left;

			// For the last row nextRowLevel stays -1, so every ancestor column ends in an elbow
			// there.
			int nextRowLevel = -1;
			{
				if (iRow + 1 < diagramRows.Count)
					nextRowLevel = diagramRows[iRow + 1].Level;
			}

			SolidBrush endRowBrush = new SolidBrush(pen.Color);

			// Walks the ancestor columns left to right. A column whose level is at or above the
			// next row's level ends here and gets an elbow (half vertical line plus horizontal
			// stub); otherwise it continues with a full-height line. For example, a level-2 row
			// followed by a level-1 row draws a full line in column 0 and an elbow in column 1.
			for (int l = 0; l < diagramRow.Level; l++)
			{
				int yMiddle = yStart + (yEnd - yStart) / 2;
				// A leaf row gets a small 2*dir square just right of its last column's stub.
				if (l == diagramRow.Level - 1 && !diagramRow.HasChildren)
				{
					Rectangle rect = new Rectangle(
						x1 + boxSize.Width + halfBoxSize.Width - dir,
						yMiddle - dir,
						dir * 2,
						dir * 2);
					graph.FillRectangle(endRowBrush, rect);
				}

				if (l >= nextRowLevel)
				{
					graph.DrawLine(pen,
						x1 + halfBoxSize.Width - dir,
						yStart,
						x1 + halfBoxSize.Width - dir,
						yMiddle);

					graph.DrawLine(pen,
						x1 + halfBoxSize.Width - dir,
						yMiddle,
						x1 + halfBoxSize.Width + halfColumnWidth + dir + dir,
						yMiddle);

				}
				else
				{
					graph.DrawLine(pen,
						x1 + halfBoxSize.Width - dir,
						yStart,
						x1 + halfBoxSize.Width - dir,
						yEnd);
				}

				x1 += boxSize.Width;
			}

			endRowBrush.Dispose();
			pen.Dispose();
		}

		/// <summary>
		/// Draws two vertical grid lines, one at the caption/content boundary and one at the right
		/// edge of the scrolled content. Both end where the rows scrolled off above are subtracted;
		/// for example, height 500, YScroll 2 and row height 20 end them at y=460.
		/// </summary>
		private void DrawAreaDelimiters(AlfaGraphics graph, Rectangle aClipRect)
		{
			Pen pen = new Pen(gridColor);

			Point p1 = new Point(gantt.FixedWidth, 0);
			Point p2 = new Point(p1.X, gantt.RealSize.Height - gantt.YScroll * gantt.RealCellSize.Height);
			graph.DrawLine(pen, p1, p2);

			p1 = new Point(gantt.RealSize.Width - gantt.XScroll * gantt.RealCellSize.Width, 0);
			p2 = new Point(p1.X, gantt.RealSize.Height - gantt.YScroll * gantt.RealCellSize.Height);
			graph.DrawLine(pen, p1, p2);

			pen.Dispose();
		}

		/// <summary>
		/// The diagram caption takes the top-left cell, which is RowCaptionWidth wide and
		/// FixedHeight tall, and is drawn only where it meets the clip; the dataset column headers
		/// follow to its right.
		/// </summary>
		internal void DrawCaption(AlfaGraphics graph, Rectangle aClipRect)
		{
			Rectangle rcCaption = new Rectangle(0, 0, gantt.RowCaptionWidth, gantt.FixedHeight);

			if (rcCaption.IntersectsWith(aClipRect))
				DrawHeaderCell(graph, rcCaption, gantt.GanttDiagram.Caption, aClipRect);

			DrawDataSetCaptions(graph, aClipRect);
		}

		/// <summary>
		/// Nothing is drawn without a dataset, with a zero dataset width or with no end columns.
		/// Columns are laid out left to right from RowCaptionWidth, and zero-width columns neither
		/// draw nor advance the position.
		/// </summary>
		internal void DrawDataSetCaptions(AlfaGraphics graph, Rectangle aClipRect)
		{
			if (gantt.DataSet == null
				|| gantt.DSWidth == 0
				|| gantt.EndColumns == null)
				return;

			AlfaDataSet ds = gantt.DataSet;

			Rectangle colRect = new Rectangle(gantt.RowCaptionWidth, 0, 1, gantt.FixedHeight);

			int left = gantt.RowCaptionWidth;
			for (int i = 0; i < gantt.EndColumns.Count; i++)
			{
				int width = gantt.GetColumnPixelWidth(i);
				if (width > 0)
				{
					colRect.X = left;
					colRect.Width = width;
					if (colRect.IntersectsWith(aClipRect))
					{
						string title = gantt.GetColumnCaption(i);
						DrawHeaderCell(graph, colRect, title, aClipRect);
					}
					left += width;
				}
			}
		}

		/// <summary>
		/// Fills the cell and draws grid lines on the left, right and bottom (the top edge belongs
		/// to the border), then a light bevel along the top and left and a dark bevel along the
		/// bottom and right one pixel inside, then the centred caption. The caption font is created
		/// and disposed on every call.
		/// </summary>
		internal void DrawHeaderCell(AlfaGraphics graph, Rectangle rc, string aStr, Rectangle aClipRect)
		{
			Pen pen = new Pen(gridColor);
			SolidBrush brush = new SolidBrush(headerBColor);

			graph.FillRectangle(brush, rc);
			graph.DrawLine(pen, rc.Left, rc.Top, rc.Left, rc.Bottom);
			graph.DrawLine(pen, rc.Right, rc.Top, rc.Right, rc.Bottom);
			graph.DrawLine(pen, rc.Left, rc.Bottom, rc.Right, rc.Bottom);
			brush.Dispose();
			pen.Dispose();

			//Borders
			Pen p = new Pen(cllColor);
			graph.DrawLine(p, new Point(rc.Left + 1, rc.Top), new Point(rc.Right - 1, rc.Top));
			graph.DrawLine(p, new Point(rc.Left + 1, rc.Top + 1), new Point(rc.Left + 1, rc.Bottom - 2));
			p.Color = cdColor;
			graph.DrawLine(p, new Point(rc.Left + 1, rc.Bottom - 1), new Point(rc.Right - 1, rc.Bottom - 1));
			graph.DrawLine(p, new Point(rc.Right - 1, rc.Top + 2), new Point(rc.Right - 1, rc.Bottom - 1));
			p.Dispose();

			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;

			Font font = gantt.CreateCaptionFont();
			SolidBrush textBrush = new SolidBrush(AlfaGuiScheme.GetTextColor(textColor));

			DrawString(graph, aStr, font, textBrush, rc, format);

			textBrush.Dispose();
			font.Dispose();
			format.Dispose();
		}

		/// <summary>
		/// The prefix is added only in fiscal mode; a prefix P and the year 2024 give "P2024", and
		/// the digits are always culture-invariant.
		/// </summary>
		private string GetYearString(int aYear)
		{
			string s = aYear.ToString(System.Globalization.CultureInfo.InvariantCulture);

			if (!gantt.UseFiscalYearCalendarInGantt)
				return s;

			return gantt.YearPrefix + s;
		}

		/// <summary>
		/// Draws the time-line header band with up to three rows of cells, one column per time
		/// unit: row 0 holds years (for every unit); row 1 holds quarters, months or weeks,
		/// depending on the unit; row 2 holds day numbers. It walks the calendar from the layout
		/// start one column at a time and emits a cell whenever a unit's value changes.
		/// </summary>
		internal void DrawTimeLines(AlfaGraphics graph, Rectangle aClipRect)
		{
			// Only the header band is painted here, so clips entirely below it or entirely inside
			// the caption column are skipped.
			if (aClipRect.Top >= gantt.FixedHeight)
				return;
			if (aClipRect.Right <= gantt.FixedWidth)
				return;

			// Both dates are filled in through the ref parameters and must be non-null afterwards,
			// since their Ticks are read below.
			AlfaGanttDateTime begDate = null, endDate = null;
			gantt.GetLayoutDateRange(ref begDate, ref endDate);

			// Converts the pixel clip into cell coordinates, with X counted from the layout start
			// including scroll. With FixedWidth 200, cell width 30, XScroll 4 and a clip from 260
			// to 500: X = 60/30 + 4 = 6, the right column is 300/30 + 4 = 14, and the width is 9.
			Rectangle cellRect = new Rectangle();
			cellRect.X = aClipRect.X - gantt.FixedWidth;
			cellRect.X /= gantt.RealCellSize.Width;
			cellRect.X += gantt.XScroll;

			cellRect.Y = aClipRect.Y;
			cellRect.Y /= gantt.RealCellSize.Height;

			int cellXRight = aClipRect.Right - gantt.FixedWidth;
			cellXRight /= gantt.RealCellSize.Width;
			cellXRight += gantt.XScroll;

			cellRect.Width = cellXRight - cellRect.X + 1;

			cellRect.Height = aClipRect.Height / gantt.RealCellSize.Height + 1;

			// Month names come from the current thread culture, not from the model, and are
			// indexed by month number minus one.
			String[] months = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.AbbreviatedMonthNames;

			long tMax = endDate.Ticks;

			// dt steps by one time unit per column. fiscalDate steps in parallel but shifted by
			// the fiscal offset, so fiscal years and quarters break at other columns than calendar
			// ones. The cur* variables hold the values of the column just passed.
			AlfaGanttDateTime dt = new AlfaGanttDateTime(begDate);
			AlfaGanttDateTime fiscalDate = new AlfaGanttDateTime(dt);
			int curYear = dt.Year;
			int curQuarter = dt.Quarter;
			int curMonth = dt.Month;
			int curWeek = dt.Week;
			int curDay = dt.Day;
			int curFiscalYear = curYear;
			int curFiscalQuarter = curQuarter;

			bool bFiscalYear = gantt.UseFiscalYearCalendarInGantt;

			// These local functions read the captured variables when they are called, so they
			// compare the dates after the step against the cur* values from before it.
			bool isQuarterBreak()
            {
				return bFiscalYear ? curFiscalQuarter != fiscalDate.Quarter : curQuarter != dt.Quarter; 
			}

			bool isYearBreak()
			{
				return bFiscalYear ? curFiscalYear != fiscalDate.Year : curYear != dt.Year; 
			}

			// The offset is added to a DateTime, so it is a TimeSpan; only fiscalDate and the
			// fiscal cur* values are moved, and dt stays on the calendar.
			if (bFiscalYear)
            {
				var fdOffset = gantt.FiscalYearDateOffset;
				AlfaGanttDateTime snPlusOffset = new AlfaGanttDateTime(new DateTime(begDate.Ticks) + fdOffset);
				fiscalDate = snPlusOffset;

				curFiscalYear = fiscalDate.Year;
				curFiscalQuarter = fiscalDate.Quarter;
			}

			// cellX counts columns from the layout start; each *CellX counts the columns since
			// that unit's last break, which is the width of the cell being accumulated.
			int cellX = 0;

			int monthCellX = 0;
			int quarterCellX = 0;
			int weekCellX = 0;
			int yearCellX = 0;
			int fiscalYearCellX = 0;
			int fiscalQuarterCellX = 0;

            while (dt.Ticks <= tMax)
            {
				cellX++;
				// Past the clip's right edge the walk stops only just after a year cell has been
				// emitted, so a year cell that started inside the clip gets its full width and
				// label.
				if (cellX > cellRect.Right)
				{
					if (bFiscalYear ? fiscalYearCellX == 0 : yearCellX == 0)
						break;
				}

				monthCellX++;
				quarterCellX++;
				weekCellX++;
				yearCellX++;
				fiscalYearCellX++;
				fiscalQuarterCellX++;

				// Any other time unit is stepped as a year.
				switch (gantt.TimeUnit)
                {
					case AlfaGanttTimeUnit.Year:
						dt = dt.AddYears(1);
						fiscalDate = fiscalDate.AddYears(1);
						break;

					case AlfaGanttTimeUnit.Quarter:
						dt = dt.AddQuarters(1);
						fiscalDate = fiscalDate.AddQuarters(1);
						break;

					case AlfaGanttTimeUnit.Month:
						dt = dt.AddMonths(1);
						fiscalDate = fiscalDate.AddMonths(1);
						break;

					case AlfaGanttTimeUnit.Week:
						dt = dt.AddWeeks(1);
						fiscalDate = fiscalDate.AddWeeks(1);
						break;

					case AlfaGanttTimeUnit.Day:
						dt = dt.AddDays(1);
						fiscalDate = fiscalDate.AddDays(1);
						break;

					default:
						dt = dt.AddYears(1);
						fiscalDate = fiscalDate.AddYears(1);
						break;
				}


				if (gantt.TimeUnit == AlfaGanttTimeUnit.Day)
                {
					Rectangle timeUnitPresentationRectangle = new Rectangle(cellX, 2, 1, 1);
					if (timeUnitPresentationRectangle.IntersectsWith(cellRect))
					{
						String dayStr = curDay.ToString(System.Globalization.CultureInfo.InvariantCulture);
						DrawTimeLineCell(graph, timeUnitPresentationRectangle, dayStr);
					}
				}

				// A quarter cell spans from cellX minus its counter to cellX in row 1 and is
				// labelled with the quarter number, although the variable is named monthValue. The
				// check against tMax closes the last partial span at the end of the range.
				if (isQuarterBreak() || dt.Ticks > tMax)
				{
					if (gantt.TimeUnit == AlfaGanttTimeUnit.Quarter)
					{
						int offset = bFiscalYear ? fiscalQuarterCellX : quarterCellX;
						int monthValue = bFiscalYear ? curFiscalQuarter : curQuarter;

						Rectangle timeUnitPresentationRectangle = new Rectangle(cellX - offset, 1, offset, 1);
						if (timeUnitPresentationRectangle.IntersectsWith(cellRect))
						{
							string monthStr = monthValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
							DrawTimeLineCell(graph, timeUnitPresentationRectangle, monthStr);
						}
					}
					quarterCellX = 0;
					fiscalQuarterCellX = 0;
				}

				// Month cells appear only for month and day units. For a day walk from 1 January,
				// the 31st step reaches 1 February, so monthCellX is 31 and the January cell spans
				// columns 0 to 30.
				if (curMonth != dt.Month || dt.Ticks > tMax)
                {
					if (gantt.TimeUnit == AlfaGanttTimeUnit.Month || gantt.TimeUnit == AlfaGanttTimeUnit.Day)
                    {
						Rectangle timeUnitPresentationRectangle = new Rectangle(cellX - monthCellX, 1, monthCellX, 1);
						if (timeUnitPresentationRectangle.IntersectsWith(cellRect))
                        {
							string monthCaption = months[curMonth - 1];
							DrawTimeLineCell(graph, timeUnitPresentationRectangle, monthCaption);
						}
					}
					monthCellX = 0;
				}

				// Week numbers are labelled only when the unit is a week, but the counter is reset
				// at every week change.
				if (curWeek != dt.Week || dt.Ticks > tMax)
                {
					if (gantt.TimeUnit == AlfaGanttTimeUnit.Week)
                    {
						Rectangle timeUnitPresentationRectangle = new Rectangle(cellX - weekCellX, 1, weekCellX, 1);
						if (timeUnitPresentationRectangle.IntersectsWith(cellRect))
                        {
							string weekStr = curWeek.ToString(System.Globalization.CultureInfo.InvariantCulture);
							DrawTimeLineCell(graph, timeUnitPresentationRectangle, weekStr);
						}
					}
					weekCellX = 0;
				}

				// Year cells are drawn for every unit, with fiscal values and the fiscal prefix in
				// fiscal mode.
				if (isYearBreak() || dt.Ticks > tMax)
				{
					int offset = bFiscalYear ? fiscalYearCellX : yearCellX;
					int yearValue = bFiscalYear ? curFiscalYear : curYear;
					Rectangle timeUnitPresentationRectangle = new Rectangle(cellX - offset, 0, offset, 1);
					if (timeUnitPresentationRectangle.IntersectsWith(cellRect))
                    {
						string yearStr = GetYearString(yearValue);
						DrawTimeLineCell(graph, timeUnitPresentationRectangle, yearStr);
					}
					yearCellX = 0;
					fiscalYearCellX = 0;
				}

				// The cur* values move forward only after all cells are emitted, so the next step
				// compares against this column.
				curYear = dt.Year;
				curQuarter = dt.Quarter;
				curMonth = dt.Month;
				curWeek = dt.Week;
				curDay = dt.Day;

				curFiscalYear = fiscalDate.Year;
				curFiscalQuarter = fiscalDate.Quarter;
			}
		}

		/// <summary>
		/// Turns cell coordinates into pixels: x = FixedWidth + (column - XScroll) * cell width and
		/// y = row * cell height. Column 6 with XScroll 4, width 30 and FixedWidth 200 gives x=260.
		/// </summary>
		private void DrawTimeLineCell(AlfaGraphics graph, Rectangle aCellRect, string aCaption)
		{
			int yTop = 0;
			int xLeft = gantt.FixedWidth;

			Rectangle rect = new Rectangle();
			rect.X = xLeft + (aCellRect.X - gantt.XScroll) * gantt.RealCellSize.Width;
			rect.Y = yTop + aCellRect.Y * gantt.RealCellSize.Height;
			rect.Width = aCellRect.Width * gantt.RealCellSize.Width;
			rect.Height = aCellRect.Height * gantt.RealCellSize.Height;

			Pen pen = new Pen(gridColor);
			SolidBrush brush = new SolidBrush(datasetHeaderBGColor);
			graph.FillRectangle(brush, rect);
			graph.DrawLine(pen, rect.Left, rect.Top, rect.Left, rect.Bottom);
			graph.DrawLine(pen, rect.Right, rect.Top, rect.Right, rect.Bottom);
			graph.DrawLine(pen, rect.Left, rect.Bottom, rect.Right, rect.Bottom);

			brush.Dispose();
			pen.Dispose();

			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			// Without wrapping and with character trimming, long labels in narrow cells are cut
			// off instead of spilling onto a second line.
			format.FormatFlags |= StringFormatFlags.NoWrap;
			format.FormatFlags |= StringFormatFlags.LineLimit;
			format.Trimming = StringTrimming.Character;

			SolidBrush textBrush = new SolidBrush(AlfaGuiScheme.GetTextColor(datasetHeaderFGColor));
			Font font = gantt.CreateCaptionFont();

			DrawString(graph, aCaption, font, textBrush, rect, format);

			textBrush.Dispose();
			font.Dispose();
			format.Dispose();
		}

		/// <summary>
		/// The pen, format, text brush and bevel pen are created once and shared by every row;
		/// diagram styles other than detailed and stacked draw no row captions.
		/// </summary>
		internal void DrawRowCaptions(AlfaGraphics graph, Rectangle aClipRect)
		{
			using (Pen pen = new Pen(gridColor))
            {
				using (StringFormat format = new StringFormat())
                {
					using (SolidBrush textBrush = new SolidBrush(AlfaGuiScheme.GetTextColor(textColor)))
                    {

						using (Pen decPen = new Pen(cllColor))
                        {
							format.Alignment = StringAlignment.Near;
							format.LineAlignment = StringAlignment.Center;
							format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;


							AlfaGanttDiagramRowArray diagramRows = gantt.GanttDiagram.Rows;
							// Shared across all rows of one call, so that a stacked parent cell
							// spanning several rows is painted only once.
							HashSet<AlfaGanttDiagramRow> handledRows = new();
							for (int i = 0; i < diagramRows.Count; i++)
							{
								AlfaGanttDiagramRow row = diagramRows[i];
								if (gantt.GanttStyle == AlfaGanttStyle.DetailedFlowGantt)
								{
									DrawDetailedRow(graph, aClipRect, row, pen, decPen, format, textBrush);
								}
								else if (gantt.GanttStyle == AlfaGanttStyle.StackedFlowGantt)
								{
									DrawStackedRow(graph, aClipRect, row, pen, decPen, format, textBrush, handledRows);
								}
							}

							// The selection frame is drawn last, with a 3-pixel inset pen over the
							// captions. The cast relies on IsRowSelected meaning that the selected
							// item is a row.
							if (bDrawSelection && gantt.IsRowSelected)
							{
								AlfaGanttDiagramRow row = (AlfaGanttDiagramRow)gantt.SelectedItem;

								using (Pen selPen = new Pen(itemSelColor, 3))
                                {
									selPen.Alignment = PenAlignment.Inset;
									graph.DrawRectangle(selPen, row.Rectangle);
								}
							}
						}
						
					}
				}
			}
		}

        /// <summary>
        /// Builds the row's ancestor chain root-first and gives each level its own column from left
        /// to right. A leaf at level 2 with parents P0 and P1 gives [P0, P1, leaf] at offsets 0, w0
        /// and w0+w1.
        /// </summary>
        private void DrawStackedRow(AlfaGraphics graph, Rectangle aClipRect, AlfaGanttDiagramRow aRow, Pen aPen, Pen aDecPen, StringFormat format, SolidBrush textBrush, HashSet<AlfaGanttDiagramRow> handledRows)
        {
			Rectangle orgRect = aRow.Rectangle;
			// A row outside the clip draws nothing, so its parents get painted by whichever of
			// their descendants is visible first.
			if (!orgRect.IntersectsWith(aClipRect))
				return;

			List<AlfaGanttDiagramRow> rows = new List<AlfaGanttDiagramRow>(gantt.TreeLevel);
			var current = aRow;
			while (current != null)
            {
				rows.Insert(0, current);
				current = current.Parent;
            }

			int totatWidth = 0;

			float zoom = gantt.Zoom.Factor;
			for (int i = 0; i < rows.Count; i++)
			{
				AlfaGanttDiagramRow rr = rows[i];
				// A column is as wide as its level's configured width times the zoom, except for
				// enterprise milestone rows, which take the full row width.
				int colWidth = gantt.IsEnterpriseMilestoneRow(rr) ? orgRect.Width : (int)(gantt.ColumnsWidth[rr.Level] * zoom);

				// HashSet.Add returns false for a row that was already painted, which stops a
				// parent spanning many leaves from being drawn over again.
				if (handledRows.Add(rr))
				{
					CreateSingleCaptionCell(graph, aPen, aDecPen, format, textBrush, rr, orgRect, totatWidth, colWidth, rows, i);
				}

				totatWidth += colWidth;

            }

        }

        /// <summary>
        /// Paints one cell of a stacked caption. A parent spans as many rows as it has leaf
        /// descendants and starts at its first leaf's top; the height is the current row's height
        /// times that count, so it lines up when the leaf rows share one height.
        /// </summary>
        private void CreateSingleCaptionCell(AlfaGraphics graph, Pen aPen, Pen aDecPen, StringFormat formatTemplate, SolidBrush textBrush, AlfaGanttDiagramRow rr, Rectangle orgRect, int totatWidth, int colWidth, List<AlfaGanttDiagramRow> rows, int i)
        {
			int rowspan = rr.Rows.Count > 0 ? CalcRowSpan(rr) : 1;

			int y = orgRect.Y;
			if (rowspan > 1)
				y = CalcRowTop(rr);

			Rectangle rect1 = new Rectangle(orgRect.X + totatWidth, y, colWidth, orgRect.Height * rowspan);
			using (SolidBrush brush = new SolidBrush(rr.Color))
			{
				graph.FillRectangle(brush, rect1);
				graph.DrawRectangle(aPen, rect1);
			}

			aDecPen.Color = cllColor;
			graph.DrawLine(aDecPen, new Point(rect1.Left + 1, rect1.Top + 1), new Point(rect1.Right - 1, rect1.Top + 1));
			graph.DrawLine(aDecPen, new Point(rect1.Left + 1, rect1.Top + 1), new Point(rect1.Left + 1, rect1.Bottom - 2));
			aDecPen.Color = cdColor;
			graph.DrawLine(aDecPen, new Point(rect1.Left + 1, rect1.Bottom - 1), new Point(rect1.Right - 1, rect1.Bottom - 1));
			graph.DrawLine(aDecPen, new Point(rect1.Right - 1, rect1.Top + 2), new Point(rect1.Right - 1, rect1.Bottom - 1));

			using (Font font = gantt.CreateRowCaptionFont(rr))
			{
				using (StringFormat format = new StringFormat(formatTemplate))
				{
					// A chain with a single level is centred; otherwise text starts at the near
					// edge and is centred vertically only in the deepest column.
					format.Alignment = rows.Count == 1 ? StringAlignment.Center : StringAlignment.Near;
					format.LineAlignment = i + 1 == rows.Count ? StringAlignment.Center : StringAlignment.Near;
					format.Trimming = StringTrimming.EllipsisCharacter;

					bool orientationReset = false;
					// This uses the diagram's own row-span count. When it is 1, a rotated
					// orientation is switched to left-to-right on the row itself, so the change
					// persists after this call.
					if (gantt.CalcRowSpan(rr) == 1)
					{
						if (rr.TextOrientation == TextOrientation.RotatedByAngle90 || rr.TextOrientation == TextOrientation.RotatedByAngle270)
						{
							rr.TextOrientation = TextOrientation.LeftToRight;
							format.Alignment = StringAlignment.Center;
							format.LineAlignment = StringAlignment.Center;
							orientationReset = true;
						}
					}

					if (!orientationReset)
					{
						switch (rr.TextOrientation)
						{
							case TextOrientation.RotatedByAngle270:
							case TextOrientation.RotatedByAngle90:
								format.Alignment = StringAlignment.Center;
								format.LineAlignment = StringAlignment.Center;
								break;
							case TextOrientation.TopToBottom:
								format.Alignment = StringAlignment.Near;
								break;
							case TextOrientation.LeftToRight:
								format.Alignment = StringAlignment.Far;
								break;
						}
					}


					string text = rr.Caption;
					Rectangle textRectangle = new Rectangle(rect1.X + 4, rect1.Y + 4, rect1.Width - 8, rect1.Height - 8);
					// For rotated text, the origin moves to the centre of the text box and the box
					// is rebuilt around it with width and height swapped. A cell 20 wide and 100
					// tall becomes (-50, -10, 100, 20), which gives 100 pixels along the text
					// direction.
					if (rr.TextOrientation == TextOrientation.RotatedByAngle270)
					{
						graph.TranslateTransform(textRectangle.X + (textRectangle.Width / 2f), textRectangle.Y + (textRectangle.Height / 2f));
						graph.RotateTransform(-90f);
						textRectangle = new Rectangle(-(textRectangle.Height / 2), -(textRectangle.Width / 2), textRectangle.Height, textRectangle.Width);
					}
					else if (rr.TextOrientation == TextOrientation.RotatedByAngle90)
					{
						graph.TranslateTransform(textRectangle.X + (textRectangle.Width / 2f), textRectangle.Y + (textRectangle.Height / 2f));
						graph.RotateTransform(90f);
						textRectangle = new Rectangle(-(textRectangle.Height / 2), -(textRectangle.Width / 2), textRectangle.Height, textRectangle.Width);
					}



					// Only rows with their own text colour get the inset box, the picture and a
					// custom brush; otherwise the caption is drawn over the whole cell with the
					// shared brush.
					if (rr.TextColor != Color.Empty)
					{
						if (rr.Picture.HasContent())
						{
							Image image = ms.IconManager.GetIcon(rr.Picture)?.Image;
							if (image != null)
							{

								// The picture sits at the left of the text box, centred
								// vertically, and the text is moved right by the picture width
								// plus 2.
								int picWidth = image.Width;
								int picHeight = image.Height;
								Rectangle srcRectangle = new Rectangle(0, 0, picWidth, picHeight);
								int padding = picWidth + 2;
								Rectangle picRectangle = new Rectangle(textRectangle.X, textRectangle.Y + (textRectangle.Height - picHeight) / 2, picWidth, picHeight);
								textRectangle = new Rectangle(picRectangle.X + padding, textRectangle.Y, textRectangle.Width - padding, textRectangle.Height);

								// For centred or far alignment, the picture-and-text block is
								// placed as one unit and alignment then switches to Near. The text
								// is measured with an extra "W" as slack; for example, a box 200
								// wide, padding 18 and text width 80 move the picture right by
								// (200 - 98) / 2 = 51.
								if (format.Alignment == StringAlignment.Center || format.Alignment == StringAlignment.Far)
								{
									int realWidth = (int)Math.Min(graph.MeasureString(text + "W", font).Width, textRectangle.Width - padding);
									if (format.Alignment ==  StringAlignment.Center)
                                    {
										int resultWidth = padding + realWidth;
										picRectangle.X += (textRectangle.Width - resultWidth) / 2;
										textRectangle = new Rectangle(picRectangle.X + padding, textRectangle.Y, realWidth, textRectangle.Height);
                                    }
									else
									{
										picRectangle.X = textRectangle.Right - realWidth - padding;
										textRectangle = new Rectangle(textRectangle.Right - realWidth, textRectangle.Y, realWidth, textRectangle.Height);
									}

									format.Alignment = StringAlignment.Near;
								}

								graph.DrawImage(image, picRectangle, srcRectangle, GraphicsUnit.Pixel);
							}
						}

						using (SolidBrush brushUserData = new SolidBrush(AlfaGuiScheme.GetTextColor(rr.TextColor)))
						{
							DrawString(graph, text, font, brushUserData, textRectangle, format);
						}
					}
					else
					{
						DrawString(graph, text, font, textBrush, rect1, format);
					}

					// Clears the rotation applied above before the next cell is drawn.
					if (rr.TextOrientation == TextOrientation.RotatedByAngle270 || rr.TextOrientation == TextOrientation.RotatedByAngle90)
					{ graph.ResetTransform(); }
				}
			}
		}

        /// <summary>
        /// Counts leaf descendants recursively; children A (a leaf) and B (with two leaves) give 1
        /// + 2 = 3. A row without children yields 0, which is why the caller substitutes 1 for
        /// leaves.
        /// </summary>
        private int CalcRowSpan(AlfaGanttDiagramRow row)
        {
			int result = 0;

            foreach (AlfaGanttDiagramRow child in row.Rows)
            {
                if (child.Rows.Count == 0)
                    result += 1;
				else
					result += CalcRowSpan(child);
            }

			return result;
        }

        /// <summary>
        /// Follows first children down to the deepest one and returns its top, which is where a
        /// spanning parent cell begins.
        /// </summary>
        private int CalcRowTop(AlfaGanttDiagramRow row)
        {
			int result = row.Rectangle.Y;
            if (row.Rows.Count > 0)
                result = CalcRowTop(row.Rows[0]);

			return result;
        }

        /// <summary>
        /// Paints one caption row of the detailed style: an outline across the caption and dataset
        /// columns, a bevel on the caption part, an indented picture and caption, then the dataset
        /// cells.
        /// </summary>
        private void DrawDetailedRow(AlfaGraphics graph, Rectangle aClipRect, AlfaGanttDiagramRow aRow, Pen aPen,
			Pen aDecPen, StringFormat format, SolidBrush textBrush)
		{
			string text = aRow.Caption;

			Rectangle orgRect = aRow.Rectangle;
			// The width is widened to include the dataset columns only for the clip test and the
			// outline, then restored before the bevel.
			orgRect.Width += gantt.DSWidth;
			if (!orgRect.IntersectsWith(aClipRect))
				return;

			SolidBrush brush = new SolidBrush(Color.Transparent);
			graph.FillRectangle(brush, orgRect);
			graph.DrawRectangle(aPen, orgRect);
			brush.Dispose();

			orgRect.Width -= gantt.DSWidth;

			//Borders
			aDecPen.Color = cllColor;
			graph.DrawLine(aDecPen, new Point(orgRect.Left + 1, orgRect.Top + 1), new Point(orgRect.Right - 1, orgRect.Top + 1));
			graph.DrawLine(aDecPen, new Point(orgRect.Left + 1, orgRect.Top + 1), new Point(orgRect.Left + 1, orgRect.Bottom - 2));
			aDecPen.Color = cdColor;
			graph.DrawLine(aDecPen, new Point(orgRect.Left + 1, orgRect.Bottom - 1), new Point(orgRect.Right - 1, orgRect.Bottom - 1));
			graph.DrawLine(aDecPen, new Point(orgRect.Right - 1, orgRect.Top + 2), new Point(orgRect.Right - 1, orgRect.Bottom - 1));

			// The indent is half the row height per level; a row 20 high at level 3 is indented 30
			// pixels.
			int shiftWidth = aRow.Rectangle.Height / 2;
			int shiftCount = aRow.Level;
			int x = shiftCount * shiftWidth;
			// An indent beyond the caption column returns before the dataset cells are drawn; an
			// indent exactly equal to it skips the caption but still draws the cells.
			if (x > gantt.FixedWidth)
				return;

			// Top-level rows get a 3-pixel margin when no tree boxes are drawn.
			if (x == 0 && !bDrawExpandCollapse)
				x = 3;

			if (x < gantt.FixedWidth)
			{
				Rectangle rect = orgRect;
				rect.X += x;
				rect.Width -= x;

				if (aRow.Picture.HasContent())
				{
					Image image = ms.IconManager.GetIcon(aRow.Picture)?.Image;
                    if (image != null)
                    {
						int picWidth = image.Width;
						int picHeight = image.Height;
						Rectangle srcRectangle = new Rectangle(0, 0, picWidth, picHeight);
						Rectangle destRectangle = new Rectangle(rect.X, rect.Y + (rect.Height - picHeight) / 2, picWidth, picHeight);

						graph.DrawImage(image, destRectangle, srcRectangle, GraphicsUnit.Pixel);

						int padding = picWidth + 2;
						rect = new Rectangle(rect.X + padding, rect.Y, rect.Width - padding, rect.Height);
					}
				}

				Font font = gantt.CreateRowCaptionFont(aRow);
				// A transparent, empty or white text colour counts as unset, so the default brush
				// is used.
				if (aRow.TextColor != Color.Transparent && aRow.TextColor != Color.Empty && aRow.TextColor != Color.White)
				{
					SolidBrush brushUserData = new SolidBrush(AlfaGuiScheme.GetTextColor(aRow.TextColor));
					DrawString(graph, text, font, brushUserData, rect, format);
					brushUserData.Dispose();
				}
				else
				{
					DrawString(graph, text, font, textBrush, rect, format);
				}

				font.Dispose();
			}
			DrawRowDSCells(graph, aRow, aClipRect);
		}

		/// <summary>
		/// Walks the end columns left to right from RowCaptionWidth and draws a bevel for each
		/// column. A value is drawn only when the row maps to a dataset row, that is, when
		/// DSRowIndex is not -1.
		/// </summary>
		internal void DrawRowDSCells(AlfaGraphics graph, AlfaGanttDiagramRow aRow, Rectangle aClipRect)
		{
			if (gantt.DataSet == null
				|| gantt.EndColumns == null)
				return;

			AlfaDataSetColInfoArray cols = gantt.EndColumns;

			Rectangle priorCellRect = aRow.Rectangle;

			int leftShift = gantt.RowCaptionWidth;

			using (Pen p = new Pen(cllColor))
            {
				for (int i = 0; i < cols.Count; i++)
				{
					AlfaDataSetColInfo colInfo = cols[i];
					int colIndex = i;
					int width = gantt.GetColumnPixelWidth(colIndex);

					//Borders
					priorCellRect.X = leftShift;
					priorCellRect.Width = width;

					Rectangle cellRect = priorCellRect;
					p.Color = cllColor;
					graph.DrawLine(p, new Point(cellRect.Left + 1, cellRect.Top + 1), new Point(cellRect.Right - 1, cellRect.Top + 1));
					graph.DrawLine(p, new Point(cellRect.Left + 1, cellRect.Top + 1), new Point(cellRect.Left + 1, cellRect.Bottom - 2));
					p.Color = cdColor;
					graph.DrawLine(p, new Point(cellRect.Left + 1, cellRect.Bottom - 1), new Point(cellRect.Right - 1, cellRect.Bottom - 1));
					graph.DrawLine(p, new Point(cellRect.Right - 1, cellRect.Top + 2), new Point(cellRect.Right - 1, cellRect.Bottom - 1));

					int iRow = aRow.DSRowIndex;
					if (iRow != -1)
					{
						AlfaDataSetCellInfo cellInfo = GetCellInfo(iRow, colIndex);

						// A row text colour, if set, becomes the cell's foreground colour.
						if (aRow.TextColor != Color.Transparent && aRow.TextColor != Color.Empty)
							cellInfo.FgColor = aRow.TextColor;

						// Cell info is looked up by display position i, while the value comes from
						// the dataset column the column info points to.
						AlfaValue val = gantt.DataSet[iRow][colInfo.ColIndex];
						DrawDataCell(graph, cellInfo, cellRect, val);
					}


					leftShift += width;
				}
			}
			

		}

		/// <summary>
		/// Paints the content area. The order is the time separators, the current-time bar, then
		/// for each row a dotted grid line, its items clipped to the row and its icon lines clipped
		/// to the content area, and finally connections and the selection frame on top.
		/// </summary>
		internal void DrawContent(AlfaGraphics graph, Rectangle aClipRect)
		{
			DrawSeparators(graph, aClipRect);
			DrawCurrTimeSeparator(graph);
			Point bPoint = new Point(gantt.FixedWidth, gantt.FixedHeight);
			Point ePoint = new Point(gantt.RealSize.Width - gantt.XScroll * gantt.RealCellSize.Width, gantt.FixedHeight);
			Pen pen = new Pen(gridColor);
			pen.DashStyle = DashStyle.Dot;
			pen.Width = 1;
			Pen penLevel = new Pen(gridColor);
			penLevel.DashStyle = DashStyle.Dot;
			penLevel.Width = 2;
			AlfaGanttDiagramRow prevRow = null;

			AlfaGanttDiagramRowArray diagramRows = gantt.GanttDiagram.Rows;
			for (int i = 0; i < diagramRows.Count; i++)
			{
				AlfaGanttDiagramRow row = diagramRows[i];
				if (gantt.GanttStyle == AlfaGanttStyle.DetailedFlowGantt)
				{
					// Detailed rows get a 1-pixel dotted line at their bottom.
					int yOffset = bPoint.Y = row.Rectangle.Bottom;
					ePoint.Y = yOffset;
					graph.DrawLine(pen, bPoint, ePoint);
				}
				else
				{
					// Stacked rows get the line at their top; it is 2 pixels wide where the parent
					// changes from the previous row, which marks group boundaries, except for the
					// first row.
					int yOffset = bPoint.Y = row.Rectangle.Bottom - row.Rectangle.Height + 1;
					ePoint.Y = yOffset;
					graph.DrawLine(prevRow == row.Parent || i == 0 ? pen : penLevel, bPoint, ePoint);
					prevRow = row.Parent;
				}

				// The current clip is saved so that each item pass can narrow it and then return
				// to it with Replace.
				Region prevClip = graph.Clip;
				Rectangle rowRect = GetRowContentRectangle(row);
				graph.IntersectClip(rowRect);

				for (int j = 0; j < row.Items.Count; j++)
				{
					AlfaGanttItem item = row.Items[j];
					switch (item.ItemType)
					{
						// Start/end-line items go through the same rectangle painter as plain
						// rectangles.
						case AlfaGanttItemType.Rectangle:
							DrawRectangleItem(graph, item, aClipRect);
							break;
						case AlfaGanttItemType.StartEndLine:
							DrawRectangleItem(graph, item, aClipRect);
							break;
						case AlfaGanttItemType.Milestone:
							DrawMilestoneItem(graph, item, aClipRect);
							break;
						default: break;
					}
				}

				graph.SetClip(prevClip, CombineMode.Replace);

				// Icon lines run down past their own row, so they are clipped to the whole content
				// area instead of the row.
				graph.IntersectClip(GetContentAreaRectangle());

				for (int j = 0; j < row.Items.Count; j++)
				{
					AlfaGanttItem item = row.Items[j];
					if (item.ItemType == AlfaGanttItemType.IconLine)
						DrawIconLineItem(graph, item, aClipRect);
				}

				graph.SetClip(prevClip, CombineMode.Replace);

				prevClip.Dispose();
			}

			pen.Dispose();
			penLevel.Dispose();

			DrawConnections(graph, aClipRect);

			// Chooses the selection frame. A row uses its rectangle; a milestone uses its visual
			// rectangle widened by 3 on each side plus 1, keeping the item's own top and height;
			// other items get 2 extra pixels of width; a zero-width item leaves the frame empty;
			// anything else uses its visual rectangle.
			if (bDrawSelection && gantt.SelectedItem != null)
			{
				Rectangle srcSelRect = Rectangle.Empty;
				if (gantt.IsRowSelected)
				{
					srcSelRect = gantt.SelectedItem.Rectangle;
				}
				else if (gantt.IsItemSelected)
				{
					AlfaGanttItem item = (AlfaGanttItem)gantt.SelectedItem;

					Rectangle orgRect = item.Rectangle;
					if (orgRect.Width > 0)
					{
						srcSelRect = orgRect;
						if (item.ItemType == AlfaGanttItemType.Milestone)
						{
							srcSelRect = item.VisualRect;
							srcSelRect.Inflate(3, 0);
							srcSelRect.Width++;
							srcSelRect.Y = orgRect.Y;
							if (srcSelRect.Height != orgRect.Height)
								srcSelRect.Height = orgRect.Height;
						}
						else
						{
							srcSelRect.Width += 2;
						}
					}
				}
				else
				{
					srcSelRect = gantt.SelectedItem.VisualRect;
				}

				Region prevClip = graph.Clip;

				Rectangle contentRectangle = GetContentAreaRectangle();
				graph.IntersectClip(contentRectangle);

				Pen p = new Pen(itemSelColor, 3);
				p.Alignment = PenAlignment.Inset;
				graph.DrawRectangle(p, srcSelRect);
				p.Dispose();
				graph.SetClip(prevClip, CombineMode.Replace);
				prevClip.Dispose();

			}
		}

		/// <summary>
		/// The hit rectangle of a row's tree box uses the same placement as DrawTree's box but is
		/// one pixel smaller in each direction.
		/// </summary>
		public Rectangle GetExpandCollapseRectangle(AlfaGanttDiagramRow aRow)
		{
			Size boxSize = new Size(gantt.TreeBoxSize.Width, gantt.TreeBoxSize.Height);
			boxSize.Width = GetZoomedValue(boxSize.Width);
			boxSize.Height = GetZoomedValue(boxSize.Height);
			Size halfBoxSize = new Size(boxSize.Width / 2, boxSize.Height / 2);
			int left = GetZoomedValue(gantt.TreeBoxOffset);

			int y1 = aRow.Rectangle.Top;
			int y2 = aRow.Rectangle.Bottom;

			return new Rectangle(
				aRow.Level * boxSize.Width + left,
				y1 + (y2 - y1) / 2 - halfBoxSize.Height,
				boxSize.Width - 1, boxSize.Height - 1);
		}

		/// <summary>
		/// Draws vertical year, quarter and month separators in the content, using the same column
		/// walk as DrawTimeLines. A year break takes priority over a quarter break, which takes
		/// priority over a month change, so only one separator is drawn per column boundary.
		/// </summary>
		internal void DrawSeparators(AlfaGraphics graph, Rectangle aClipRect)
		{
			if (aClipRect.Top >= gantt.FixedHeight)
				return;
			if (aClipRect.Right <= gantt.FixedWidth)
				return;

			AlfaGanttDateTime begDate = null, endDate = null;
			gantt.GetLayoutDateRange(ref begDate, ref endDate);

			Rectangle cellRect = new Rectangle();
			cellRect.X = aClipRect.X - gantt.FixedWidth;
			cellRect.X /= gantt.RealCellSize.Width;
			cellRect.X += gantt.XScroll;

			cellRect.Y = aClipRect.Y;
			cellRect.Y /= gantt.RealCellSize.Height;

			int cellXRight = aClipRect.Right - gantt.FixedWidth;
			cellXRight /= gantt.RealCellSize.Width;
			cellXRight += gantt.XScroll;

			cellRect.Width = cellXRight - cellRect.X + 1;

			cellRect.Height = aClipRect.Height / gantt.RealCellSize.Height + 1;

			long tMax = endDate.Ticks;

			long tMin = begDate.Ticks;

			AlfaGanttDateTime dt = new AlfaGanttDateTime(begDate);
			AlfaGanttDateTime fiscalDate = new AlfaGanttDateTime(dt);
			int curYear = dt.Year;
			int curQuarter = dt.Quarter;
			int curMonth = dt.Month;
			int curWeek = dt.Week;
			int curDay = dt.Day;
			int curFiscalYear = curYear;
			int curFiscalQuarter = curQuarter;

			bool bFiscalYear = gantt.UseFiscalYearCalendarInGantt;

			bool isQuarterBreak()
			{
				return bFiscalYear ? curFiscalQuarter != fiscalDate.Quarter : curQuarter != dt.Quarter;
			}

			bool isYearBreak()
			{
				return bFiscalYear ? curFiscalYear != fiscalDate.Year : curYear != dt.Year;
			}

			if (bFiscalYear)
			{
				var fdOffset = gantt.FiscalYearDateOffset;
				AlfaGanttDateTime snPlusOffset = new AlfaGanttDateTime(new DateTime(begDate.Ticks) + fdOffset);
				fiscalDate = snPlusOffset;

				curFiscalYear = fiscalDate.Year;
				curFiscalQuarter = fiscalDate.Quarter;
			}

			int cellX = 0;

			int monthCellX = 0;
			int quarterCellX = 0;

			while (dt.Ticks <= tMax)
			{
				cellX++;
				// Past the clip the walk stops only when the counter just went back to 0. Both
				// counters are reset only at year breaks, so the walk runs on to the next year
				// boundary.
				if (cellX > cellRect.Right)
				{
					if (bFiscalYear ? quarterCellX == 0 : monthCellX == 0)
						break;
				}
				monthCellX++;
				quarterCellX++;

				switch (gantt.TimeUnit)
				{
					case AlfaGanttTimeUnit.Year:
						dt = dt.AddYears(1);
						fiscalDate = fiscalDate.AddYears(1);
						break;

					case AlfaGanttTimeUnit.Quarter:
						dt = dt.AddQuarters(1);
						fiscalDate = fiscalDate.AddQuarters(1);
						break;

					case AlfaGanttTimeUnit.Month:
						dt = dt.AddMonths(1);
						fiscalDate = fiscalDate.AddMonths(1);
						break;

					case AlfaGanttTimeUnit.Week:
						dt = dt.AddWeeks(1);
						fiscalDate = fiscalDate.AddWeeks(1);
						break;

					case AlfaGanttTimeUnit.Day:
						dt = dt.AddDays(1);
						fiscalDate = fiscalDate.AddDays(1);
						break;

					default:
						dt = dt.AddYears(1);
						fiscalDate = fiscalDate.AddYears(1);
						break;
				}

				if (isYearBreak())
				{
					// Year separators are drawn for every unit except years; quarter separators
					// only for month, week and day units; month separators only for week and day
					// units.
					if (gantt.TimeUnit != AlfaGanttTimeUnit.Year)
					{
						if (cellX >= cellRect.X)
							DrawYearSeparator(graph, cellX);
					}
					monthCellX = 0;
					quarterCellX = 0;
				}
				else if (isQuarterBreak())
				{
					if (gantt.TimeUnit != AlfaGanttTimeUnit.Year)
					{
						if (gantt.TimeUnit != AlfaGanttTimeUnit.Quarter)
						{
							if (cellX >= cellRect.X)
							{
								if (gantt.TimeUnit == AlfaGanttTimeUnit.Week)
								{
									// Week columns do not line up with quarter or month starts, so
									// the x position comes from elapsed ticks and is passed as
									// pixels rather than as a column. At 10 pixels per day, a
									// boundary 45 days in lands at about pixel 450.
									int cellXDelta = (int)Math.Ceiling(gantt.PixelsInTick * (dt.Ticks - tMin));
									DrawQuarterSeparator(graph, cellXDelta, false);
								}
								else
									DrawQuarterSeparator(graph, cellX, true);
							}
						}
					}
				}
				else if (curMonth != dt.Month)
				{
					if (gantt.TimeUnit != AlfaGanttTimeUnit.Year && gantt.TimeUnit != AlfaGanttTimeUnit.Quarter && gantt.TimeUnit != AlfaGanttTimeUnit.Month)
					{
						if (cellX >= cellRect.X)
						{
							if (gantt.TimeUnit == AlfaGanttTimeUnit.Week)
							{
								int cellXDelta = (int)Math.Ceiling(gantt.PixelsInTick * (dt.Ticks - tMin));
								DrawMonthSeparator(graph, cellXDelta, false);
							}
							else
								DrawMonthSeparator(graph, cellX, true);
						}
					}
				}

				curYear = dt.Year;
				curQuarter = dt.Quarter;
				curMonth = dt.Month;
				curWeek = dt.Week;
				curDay = dt.Day;
				curFiscalYear = fiscalDate.Year;
				curFiscalQuarter = fiscalDate.Quarter;
			}
		}

		/// <summary>
		/// An empty separator colour turns year separators off. The line runs from just below the
		/// header to the bottom of the scrolled rows and ends at the boundary after column aCellX.
		/// </summary>
		private void DrawYearSeparator(AlfaGraphics graph, int aCellX)
		{
			if (gantt.GanttDiagram.YearSeparatorColor == Color.Empty)
				return;
			Rectangle rect = new Rectangle();
			rect.Y = gantt.FixedHeight + 1;
			rect.Height = gantt.RealSize.Height - gantt.FixedHeight - gantt.YScroll * gantt.RealCellSize.Height;
			int x = gantt.FixedWidth + (aCellX - gantt.XScroll) * gantt.RealCellSize.Width;
			// The thickness is the style width times the zoom, at least 1, and is cut so the line
			// never reaches into the caption column. For example, width 2 at zoom 1.5 gives 3, and
			// with x two pixels past the caption edge it drops to 2.
			int thickness = (int)(gantt.ModelSource.GuiScheme.GanttYearStyle.LineWidth * gantt.Zoom.Factor);
			if (thickness == 0)
				thickness = 1;
			if (x - thickness < gantt.FixedWidth)
				thickness = x - gantt.FixedWidth;
			if (thickness == 0)
				return;
			rect.X = x - thickness;
			rect.Width = thickness;
			DrawTimeSeparator(graph, gantt.ModelSource.GuiScheme.GanttYearStyle.LineStyle, gantt.GanttDiagram.YearSeparatorColor, rect);
		}

		/// <summary>
		/// endX is either a column index, multiplied here by the cell width, or a pixel offset from
		/// the layout start; both are then moved by the caption width and the scroll.
		/// </summary>
		private void DrawQuarterSeparator(AlfaGraphics graph, int endX, bool bCellOffset)
		{
			if (gantt.GanttDiagram.QuarterSeparatorColor == Color.Empty)
				return;
			Rectangle rect = new Rectangle();
			rect.Y = gantt.FixedHeight + 1;
			rect.Height = gantt.RealSize.Height - gantt.FixedHeight - gantt.YScroll * gantt.RealCellSize.Height;
			if (bCellOffset)
				endX *= gantt.RealCellSize.Width;
			endX += gantt.FixedWidth - gantt.XScroll * gantt.RealCellSize.Width;
			int thickness = (int)(gantt.ModelSource.GuiScheme.GanttQuarterStyle.LineWidth * gantt.Zoom.Factor);
			if (thickness == 0)
				thickness = 1;
			if (endX - thickness < gantt.FixedWidth)
				thickness = endX - gantt.FixedWidth;
			if (thickness == 0)
				return;
			rect.X = endX - thickness;
			rect.Width = thickness;
			DrawTimeSeparator(graph, gantt.ModelSource.GuiScheme.GanttQuarterStyle.LineStyle, gantt.GanttDiagram.QuarterSeparatorColor, rect);
		}

		private void DrawMonthSeparator(AlfaGraphics graph, int endX, bool bCellOffset)
		{
			if (gantt.GanttDiagram.MonthSeparatorColor == Color.Empty)
				return;
			Rectangle rect = new Rectangle();
			rect.Y = gantt.FixedHeight + 1;
			rect.Height = gantt.RealSize.Height - gantt.FixedHeight - gantt.YScroll * gantt.RealCellSize.Height;
			if (bCellOffset)
				endX *= gantt.RealCellSize.Width;
			endX += gantt.FixedWidth - gantt.XScroll * gantt.RealCellSize.Width;
			// Unlike the year and quarter separators, a thickness of 0 is not raised to 1, so a
			// month style width of 0 draws no month separators.
			int thickness = (int)(gantt.ModelSource.GuiScheme.GanttMonthStyle.LineWidth * gantt.Zoom.Factor);
			if (endX - thickness < gantt.FixedWidth)
				thickness = endX - gantt.FixedWidth;
			if (thickness == 0)
				return;
			rect.X = endX - thickness;
			rect.Width = thickness;
			DrawTimeSeparator(graph, gantt.ModelSource.GuiScheme.GanttMonthStyle.LineStyle, gantt.GanttDiagram.MonthSeparatorColor, rect);
		}

		/// <summary>
		/// Draws the band as a single line down its centre, with the pen as wide as the band.
		/// </summary>
		private void DrawTimeSeparator(AlfaGraphics graph, AlfaGuiScheme.LineStyle aLineStyle, Color aColor, Rectangle rc)
		{
			Pen pen = new Pen(aColor, rc.Width);
			pen.DashStyle = GetPenDashStyle(aLineStyle);
			graph.DrawLine(pen, rc.X + (rc.Width / 2), rc.Y, rc.X + (rc.Width / 2), rc.Y + rc.Height);
			pen.Dispose();
		}

		/// <summary>
		/// Line styles other than dashed and dotted map to a solid line.
		/// </summary>
		private DashStyle GetPenDashStyle(AlfaGuiScheme.LineStyle aLineStyle)
		{
			DashStyle result = DashStyle.Solid;
			switch (aLineStyle)
			{
				case AlfaGuiScheme.LineStyle.Solid:
					{
						result = DashStyle.Solid;
						break;
					}
				case AlfaGuiScheme.LineStyle.Dashed:
					{
						result = DashStyle.Dash;
						break;
					}
				case AlfaGuiScheme.LineStyle.Dotted:
					{
						result = DashStyle.Dot;
						break;
					}
			}
			return result;
		}

		/// <summary>
		/// Marks the current time with a filled bar ending at the x position computed from its tick
		/// offset. The width check runs before the scroll is subtracted, and the bar is 3 pixels
		/// times the zoom wide, clamped at the caption edge.
		/// </summary>
		protected void DrawCurrTimeSeparator(AlfaGraphics graph)
		{
			if (gantt.GanttDiagram.CurrentTimeColor == Color.Empty)
				return;

			AlfaGanttDateTime begDate = null, endDate = null;
			gantt.GetLayoutDateRange(ref begDate, ref endDate);
			long tMin = begDate.Ticks;
			DateTime currTime = gantt.GanttDiagram.CurrentTime;
			long curTicks = currTime.Ticks;

			int x = (int)Math.Ceiling(gantt.PixelsInTick * (curTicks - tMin));
			x += gantt.FixedWidth;

			if (x > gantt.RealSize.Width)
				return;
			x -= gantt.XScroll * gantt.RealCellSize.Width;
			Rectangle rect = new Rectangle();
			rect.Y = gantt.FixedHeight + 1;
			rect.Height = gantt.RealSize.Height - gantt.FixedHeight - gantt.YScroll * gantt.RealCellSize.Height;
			int thickness = (int)(3 * gantt.Zoom.Factor);
			if (thickness == 0)
				thickness = 1;
			if (x - thickness < gantt.FixedWidth)
				thickness = x - gantt.FixedWidth;
			if (thickness == 0)
				return;
			rect.X = x - thickness;
			rect.Width = thickness;
			SolidBrush brush = new SolidBrush(gantt.GanttDiagram.CurrentTimeColor);
			graph.FillRectangle(brush, rect);
			brush.Dispose();
		}

		/// <summary>
		/// Draws a vertical line from the item's row middle to the bottom of the scrolled rows, at
		/// least 1 pixel wide, then a marker centred on the item's left edge.
		/// </summary>
		protected void DrawIconLineItem(AlfaGraphics graph, AlfaGanttItem anItem, Rectangle aClipRect)
		{
			Rectangle orgRect = anItem.Rectangle;
			// For the clip test the rectangle is stretched down to the bottom, so a line passing
			// through the clip is drawn even when its marker is not.
			orgRect.Height = gantt.RealSize.Height - orgRect.Y - gantt.YScroll * gantt.RealCellSize.Height;
			if (!orgRect.IntersectsWith(aClipRect))
				return;

			orgRect.Y = orgRect.Y + gantt.RealCellSize.Height / 2;
			orgRect.Height = gantt.RealSize.Height - orgRect.Y - gantt.YScroll * gantt.RealCellSize.Height;
			Pen pen = new Pen(anItem.Color, Math.Max(1, 2 * gantt.Zoom.Factor));
			graph.DrawLine(pen, orgRect.Left, orgRect.Top, orgRect.Left, orgRect.Bottom);
			pen.Dispose();
			Rectangle rect = anItem.Rectangle;

			int delta = rect.Width / 2;
			if (delta == 0)
				delta = 1;
			rect = new Rectangle(rect.Left - delta, rect.Top, rect.Width, rect.Height);
			if (rect.Width == 0)
				return;
			// A native icon replaces the fallback square when one is found.
			AlfaIcon icon = ms.IconManager.GetIcon(anItem.Icon, AlfaIconType.Native);
			if (icon != null)
			{
				DrawIcon(graph, rect, icon);
				return;
			}

			// The fallback square shrinks by a sixth of its height on every side; an 18x18 marker
			// becomes 12x12, with white used for transparent or empty colours.
			int padding = rect.Height / 6;
			rect.Inflate(-padding, -padding);

			if (rect.Width <= 0 || rect.Height <= 0)
				return;


			Color drawingColor = anItem.Color;
			if (drawingColor == Color.Transparent || drawingColor == Color.Empty)
			{
				drawingColor = Color.White;
			}

			Brush b = new SolidBrush(drawingColor);
			graph.FillRectangle(b, rect);
			b.Dispose();

			pen = new Pen(Color.DimGray, 1);
			graph.DrawRectangle(pen, rect);
			pen.Dispose();
		}

		/// <summary>
		/// Draws a bar item. Bars of zero width or outside the clip draw nothing; bars 2 pixels
		/// high or less are filled without a caption; taller bars are filled from their left to
		/// their right edge and get a single-line caption.
		/// </summary>
		protected void DrawRectangleItem(AlfaGraphics graph, AlfaGanttItem anItem, Rectangle aClipRect)
		{
			Rectangle itemRect = anItem.VisualRect;

			if (itemRect.Width == 0)
				return;
			if (!itemRect.IntersectsWith(aClipRect))
				return;

			int itemHeight = itemRect.Height;

			Color bColor = anItem.BackColor;
			// A transparent background is replaced by light grey for the fill only; the
			// undefined-edge marks below still invert the original colour.
			if (bColor == Color.Transparent)
				bColor = Color.Gainsboro;
			Brush brush = new SolidBrush(bColor);

			if (itemHeight > 2)
			{
				Pen acPen = new Pen(anItem.Color);
				int shiftCount = 0;

				var s = new System.Drawing.Point(itemRect.Left, itemRect.Top);
				var e = new System.Drawing.Point(itemRect.Left, itemRect.Bottom);

				int leftX = itemRect.Left;
				for (int j = 0; j < shiftCount; j++)
				{
					if (j <= itemRect.Width - shiftCount)
					{
						s.X = leftX;
						s.Y = itemRect.Top + (shiftCount - j);
						e.X = leftX;
						e.Y = itemRect.Bottom - (shiftCount - j) - 1;
						graph.DrawLine(acPen, s, e);
						leftX++;
					}
				}

				int rightX = itemRect.Right;
				for (int j = 0; j < shiftCount; j++)
				{
					if (j <= itemRect.Width - shiftCount)
					{
						s.X = rightX;
						s.Y = itemRect.Top + (shiftCount - j);
						e.X = rightX;
						e.Y = itemRect.Bottom - (shiftCount - j) - 1;
						graph.DrawLine(acPen, s, e);
						rightX--;
					}
				}

				acPen.Dispose();

				if (leftX != rightX)
				{
					itemRect.X = leftX;
					itemRect.Width = rightX - leftX + 1;
					graph.FillRectangle(brush, itemRect);

					string text = anItem.Caption;
					if (!string.IsNullOrWhiteSpace(text))
					{
						using (StringFormat format = new StringFormat())
						{
							using (SolidBrush textBrush = new SolidBrush(AlfaGuiScheme.GetTextColor(anItem.TextColor)))
							{
								using (Font font = gantt.CreateItemFont(anItem))
								{
									format.Alignment = StringAlignment.Near;
									format.LineAlignment = StringAlignment.Center;
									format.Trimming = StringTrimming.Character;
									Rectangle textRectangle = new Rectangle(leftX, itemRect.Y, itemRect.Width, itemRect.Height);
									// Starting the text at the caption-column edge keeps captions
									// readable on bars that begin left of the visible content.
									if (bStartTextInVisibleSection)
										textRectangle.X = Math.Max(gantt.FixedWidth, leftX);


									var textMeasuring = new TextMeasuringInBox();
									textMeasuring.CenterForSmallOnly = true;
									textMeasuring.EllipsisLayout = true;
									textMeasuring.BaseLinePosition = true;
									textMeasuring.ExtendLastLine = true;
									textMeasuring.UseFontHeight = true;

									// The layout is done in the whole item rectangle, and only the
									// first laid-out line, which may be ellipsized, is then drawn
									// in the text box.
									var textList = textMeasuring.LayoutString(text, font, format, itemRect);
									if (textList != null && textList.Count > 0)
                                    {
										var list = textList;
										var textInfo = list[0];
										text = textInfo.String;
									}

									DrawString(graph, text, font, textBrush, textRectangle, format);
								}
							}
						}
					}
				}
			}
			else
			{
				graph.FillRectangle(brush, itemRect);
			}

			if (anItem.BeginUndefined || anItem.EndUndefined)
			{
				Pen drawP = new Pen(InvertAColor(anItem.BackColor), 1);
				if (anItem.EndUndefined)
				{
					var start = new System.Drawing.Point(itemRect.Right - 1, itemRect.Top);
					var end = new System.Drawing.Point(itemRect.Right - 1, itemRect.Bottom - 1);
					graph.DrawLine(drawP, start, end);
					start.X -= 3;
					end.X -= 3;
					graph.DrawLine(drawP, start, end);
				}
				else
				{
					var start = new System.Drawing.Point(itemRect.Left + 1, itemRect.Top);
					var end = new System.Drawing.Point(itemRect.Left + 1, itemRect.Bottom - 1);
					graph.DrawLine(drawP, start, end);
					start.X += 3;
					end.X += 3;
					graph.DrawLine(drawP, start, end);
				}
				drawP.Dispose();
			}
			brush.Dispose();
		}

        private Color InvertAColor(Color ColorToInvert)
        {
			// Each colour channel becomes 255 minus its value and alpha becomes opaque, so (200,
			// 100, 0) turns into (55, 155, 255).
			return System.Drawing.Color.FromArgb((~ColorToInvert.R) & 0xFF, (~ColorToInvert.G) & 0xFF, (~ColorToInvert.B) & 0xFF);
		}

		private static void DrawMilestoneRecangle(AlfaGraphics graph, Brush aBrush, Pen aPen, Rectangle rc)
		{
			graph.FillRectangle(aBrush, rc);
			graph.DrawRectangle(aPen, rc);
		}

		private static void DrawMilestoneCircle(AlfaGraphics graph, Brush aBrush, Pen aPen, Rectangle rc)
		{
			graph.FillEllipse(aBrush, rc);
			graph.DrawEllipse(aPen, rc);
		}

		private static void DrawMilestoneDiamond(AlfaGraphics graph, Brush aBrush, Pen aPen, Rectangle rc)
		{
			var points = CalcDiamondPoints(rc);
			graph.FillPolygon(aBrush, points);
			graph.DrawPolygon(aPen, points);
		}

		/// <summary>
		/// Returns the left, top, right and bottom midpoints; the rectangle (0,0,10,10) gives
		/// (0,5), (5,0), (10,5) and (5,10).
		/// </summary>
		public static System.Drawing.Point[] CalcDiamondPoints(Rectangle rc)
		{
			var points = new System.Drawing.Point[]
			{
				new System.Drawing.Point(rc.X, rc.Y + (rc.Height / 2)),
				new System.Drawing.Point(rc.X + (rc.Width / 2), rc.Y),
				new System.Drawing.Point(rc.X + rc.Width, rc.Y + (rc.Height / 2)),
				new System.Drawing.Point(rc.X + (rc.Width / 2), rc.Y + rc.Height)
			};

			return points;
		}
		
		private static void DrawMilestoneTriangle(AlfaGraphics graph, Brush aBrush, Pen aPen, Rectangle rc)
		{
			var points = CalcTrianglePoints(rc);
			graph.FillPolygon(aBrush, points);
			graph.DrawPolygon(aPen, points);
		}

		/// <summary>
		/// Returns bottom-left, bottom-right and top-centre, giving an upward-pointing triangle.
		/// </summary>
		public static System.Drawing.Point[] CalcTrianglePoints(Rectangle rc)
		{
			var points = new System.Drawing.Point[]
			{
				new System.Drawing.Point(rc.X, rc.Y + rc.Height),
				new System.Drawing.Point(rc.X + rc.Width, rc.Y + rc.Height),
				new System.Drawing.Point(rc.X + (rc.Width / 2), rc.Y)
			};

			return points;
		}

		private static void DrawMilestoneFlippedTriangle(AlfaGraphics graph, Brush aBrush, Pen aPen, Rectangle rc)
		{
			var points = CalcFlippedTrianglePoints(rc);
			graph.FillPolygon(aBrush, points);
			graph.DrawPolygon(aPen, points);
		}

		/// <summary>
		/// Returns top-left, top-right and bottom-centre, giving a downward-pointing triangle.
		/// </summary>
		public static System.Drawing.Point[] CalcFlippedTrianglePoints(Rectangle rc)
		{
			var points = new System.Drawing.Point[]
			{
				new System.Drawing.Point(rc.X, rc.Y),
				new System.Drawing.Point(rc.X + rc.Width, rc.Y),
				new System.Drawing.Point(rc.X + (rc.Width / 2), rc.Y + rc.Height)
			};

			return points;
		}

		/// <summary>
		/// Draws a milestone and then possibly its label. The item is moved down by half the
		/// labelling row-height increment before the zero-width and clip checks.
		/// </summary>
		private void DrawMilestoneItem(AlfaGraphics graph, AlfaGanttItem anItem, Rectangle aClipRect)
		{
			Rectangle orgRect = anItem.VisualRect;

			var labModifier = gantt.GanttLabellingObj;

			orgRect.Y += labModifier.rowHightIncrement / 2; // add the offset

			if (orgRect.Width == 0)
				return;
			if (!orgRect.IntersectsWith(aClipRect))
				return;

			// Whether the caption has content is passed as the stretch flag, so milestones with
			// text fill their whole rectangle while those without become a centred square
			// (diamonds always stretch).
			var isText = anItem.Caption.HasContent();

			if (anItem.Shape == AlfaMilestoneShape.Icon)
			{
				AlfaIcon icon = ms.IconManager.GetIcon(anItem.Icon, AlfaIconType.Native);
				if (icon != null)
					DrawIcon(graph, orgRect, icon);
			}
			else
			{
				DrawMilestoneShape(graph, anItem, orgRect, isText);
				DrawMilestoneCaption(graph, anItem, orgRect);
			}

			// The label step runs only when the current clip bounds differ from those stored last
			// time, and it then records them; noLabels suppresses the drawing, but labelsDrawn and
			// the bounds are still updated.
			if (labModifier.labelingGraphClip != graph.Graphics.ClipBounds)
			{
				ObdaLix.GanttItemRectangle ganttRect = new ObdaLix.GanttItemRectangle((double)anItem.Rectangle.X, (double)anItem.Rectangle.Y, (double)anItem.Rectangle.Width, (double)anItem.Rectangle.Height, anItem.LabelText, anItem.LabelHeight);
				if (!labModifier.noLabels)
					labModifier.DrawLabelForMilestones(graph, ganttRect);
				labModifier.labelsDrawn = true;
				labModifier.labelingGraphClip = graph.Graphics.ClipBounds;
			}
		}

		/// <summary>
		/// Captions are centred in the milestone rectangle and trimmed by character; empty or
		/// whitespace captions and rectangles of zero or negative width draw nothing.
		/// </summary>
		private void DrawMilestoneCaption(AlfaGraphics graph, AlfaGanttItem anItem, Rectangle orgRectangle)
		{
			if (orgRectangle.Width <= 0)
				return;

			if (string.IsNullOrWhiteSpace(anItem.Caption))
				return;

			var textColor = AlfaGuiScheme.GetTextColor(anItem.TextColor);

			using (var format = new StringFormat())
			{
				using (var font = gantt.CreateItemFont(anItem))
				{
					using (var textBrush = new SolidBrush(textColor))
					{
						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Center;
						format.Trimming = StringTrimming.Character;

						DrawString(graph, anItem.Caption, font, textBrush, orgRectangle, format);
					}
				}
			}
		}

		/// <summary>
		/// Every shape except the diamond, when not stretched, is fitted into a centred square
		/// sized to the shorter side. The rectangle (10,20,30,16) gives size 16 and centre (25,28),
		/// hence (17,20,16,16); unknown shapes are drawn as rectangles.
		/// </summary>
		private static void DrawMilestoneShape(AlfaGraphics graph, AlfaGanttItem anItem, Rectangle rc, bool bStretchShape = true)
		{
			var shapeRect = rc;

			if (!bStretchShape && anItem.Shape != AlfaMilestoneShape.Diamond)
            {
				var shapeSize = Math.Min(rc.Height, rc.Width);
				// Calculate circle position in the center of the parent rectangle
				var radius = ((double) shapeSize) / 2;
				var centerX = ((double) rc.X) + (((double) rc.Width) / 2);
				var centerY = ((double) rc.Y) + (((double) rc.Height) / 2);
				shapeRect = new Rectangle(
						(int) Math.Round(centerX - radius, 0),
						(int) Math.Round(centerY - radius, 0),
						shapeSize,
						shapeSize);
			}

			using (var brush = new SolidBrush(anItem.BackColor))
			{
				using (var pen = new Pen(anItem.ForeColor))
				{
					switch (anItem.Shape)
					{
						case AlfaMilestoneShape.Circle:
							DrawMilestoneCircle(graph, brush, pen, shapeRect);
							break;

						case AlfaMilestoneShape.Triangle:
							DrawMilestoneTriangle(graph, brush, pen, shapeRect);
							break;

						case AlfaMilestoneShape.FlippedTriangle:
							DrawMilestoneFlippedTriangle(graph, brush, pen, shapeRect);
							break;

						case AlfaMilestoneShape.Diamond:
							DrawMilestoneDiamond(graph, brush, pen, shapeRect);
							break;

						default:
							DrawMilestoneRecangle(graph, brush, pen, shapeRect);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Draws a horizontal line near the item's top with small triangles at the defined ends.
		/// For the clip test the rectangle is widened by 5 pixels times the zoom on each side so
		/// the end triangles are included.
		/// </summary>
		protected void DrawStartEndLine(AlfaGraphics graph, AlfaGanttItem anItem, Rectangle aClipRect)
		{
			Rectangle itemRect = anItem.Rectangle;
			if (itemRect.Width == 0)
				return;
			int extend = (int)(5 * gantt.Zoom.Factor);
			itemRect.Inflate(extend, 0);
			if (!itemRect.IntersectsWith(aClipRect))
				return;
			itemRect.Inflate(-extend, 0);

			Pen brush = new Pen(anItem.Color);
			SolidBrush solidBrush = new SolidBrush(anItem.Color);
			Point s = new Point(itemRect.Left, itemRect.Top + 1 + (int)(1 * gantt.Zoom.Factor));
			Point e = new Point(itemRect.Right, itemRect.Top + 1 + (int)(1 * gantt.Zoom.Factor));
			graph.DrawLine(brush, s, e);

			if (!anItem.BeginUndefined)
			{
				DrawLeftTriangle(graph, s, solidBrush);
			}

			if (!anItem.EndUndefined)
			{
				DrawRightTriangle(graph, e, solidBrush);
			}

			solidBrush.Dispose();
			brush.Dispose();
		}

		/// <summary>
		/// A right-angled triangle 4 pixels times the zoom in size, hanging below the line from its
		/// start point.
		/// </summary>
		protected void DrawLeftTriangle(AlfaGraphics graph, Point aLocation, SolidBrush aBrush)
		{
			Point[] arrTriangle = new Point[3];
			arrTriangle[0] = new Point(aLocation.X, aLocation.Y + 0);
			arrTriangle[1] = new Point(aLocation.X + (int)(4 * gantt.Zoom.Factor), aLocation.Y + 0);
			arrTriangle[2] = new Point(aLocation.X, aLocation.Y + (int)(4 * gantt.Zoom.Factor));
			graph.FillPolygon(aBrush, arrTriangle);
		}

		/// <summary>
		/// The mirror image of the left triangle, hanging below the line from its end point.
		/// </summary>
		protected void DrawRightTriangle(AlfaGraphics graph, Point aLocation, SolidBrush aBrush)
		{
			Point[] arrTriangle = new Point[3];
			arrTriangle[0] = new Point(aLocation.X - (int)(4 * gantt.Zoom.Factor), aLocation.Y);
			arrTriangle[1] = new Point(aLocation.X, aLocation.Y);
			arrTriangle[2] = new Point(aLocation.X, aLocation.Y + (int)(4 * gantt.Zoom.Factor));
			graph.FillPolygon(aBrush, arrTriangle);
		}

		/// <summary>
		/// Cells without their own font fall back to the diagram's zoomed default font.
		/// </summary>
		private AlfaDataSetCellInfo GetCellInfo(int iRow, int iCol)
		{
			AlfaDataSetCellInfo cellInfo = gantt.GetCellInfo(iRow, iCol);
			if (cellInfo.Font == null)
				cellInfo.Font = gantt.DefZoomedFont;
			return cellInfo;
		}

		/// <summary>
		/// Paints a data cell. The background is always filled, even when the value is undefined;
		/// after that, formatting and alignment depend on the value type.
		/// </summary>
		protected virtual void DrawDataCell(AlfaGraphics graph, AlfaDataSetCellInfo aCellInfo, Rectangle aCellRect, AlfaValue aVal)
		{
			SolidBrush brush = null;
			brush = new SolidBrush(aCellInfo.BgColor);

			graph.FillRectangle(brush, aCellRect);
			brush.Dispose();

			// A non-empty data string overrides the value and turns it into a string value, so it
			// takes the string branch below.
			if (!string.IsNullOrEmpty(aCellInfo.Data))
				aVal = new AlfaStrValue(aCellInfo.Data);
			if (!aVal.Defined())
				return;
			String str = aVal.ToString();

			StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
			format.Alignment = StringAlignment.Near;
			format.LineAlignment = StringAlignment.Center;

			switch (aVal.Type)
			{
				case AlfaValueType.String:
				case AlfaValueType.Enum:
					aCellRect.X += 4;
					aCellRect.Width -= 4;
					break;

				case AlfaValueType.Real:
					{
						double num = ((AlfaRealValue)aVal).Datum;
						// Reals are shown with two decimals in the current culture, so 1234.5
						// becomes "1,234.50" under a US-English culture, right-aligned with a
						// 4-pixel margin.
						str = num.ToString("N2");
						format.Alignment = StringAlignment.Far;
						aCellRect.Width -= 4;
						break;
					}

				case AlfaValueType.Integer:
					format.Alignment = StringAlignment.Far;
					aCellRect.Width -= 4;
					break;

				case AlfaValueType.UserId:
				case AlfaValueType.Name:
				case AlfaValueType.Color:
					format.Alignment = StringAlignment.Center;
					break;

				case AlfaValueType.Boolean:
					// Booleans are shown as a centred "x" when true and as nothing when false.
					format.Alignment = StringAlignment.Center;
					if (((AlfaBoolValue)aVal).Datum)
						str = "x";
					else
						str = "";
					break;

				default:
					{
						switch (aCellInfo.Alignment)
						{
							case QuanoLix.HorizontalAlignment.Left:
								format.Alignment = StringAlignment.Near;
								aCellRect.X += 4;
								aCellRect.Width -= 4;
								break;
							case QuanoLix.HorizontalAlignment.Center:
								format.Alignment = StringAlignment.Center;
								break;

							case QuanoLix.HorizontalAlignment.Right:
								format.Alignment = StringAlignment.Far;
								aCellRect.Width -= 4;
								break;
						}
						break;
					}
			}

			if (aVal.Type == AlfaValueType.String)
			{
				AlfaDataSetColSubType subType = aCellInfo.SubType;
				// Icon and colour subtypes replace the text. An icon whose name is not found falls
				// through to plain text, while a colour cell always returns, even when its text
				// cannot be parsed.
				switch (subType)
				{
					case AlfaDataSetColSubType.CustomIcon:
					case AlfaDataSetColSubType.Icon:
						{
							DSIconInfo dsIconInfo = AlfaDataSet.GetIconName(Matrix.ModelSource, aCellInfo, str);
							if (dsIconInfo != null && !string.IsNullOrEmpty(dsIconInfo.picName))
							{
								DrawIconCell(graph, aCellRect, aCellInfo, dsIconInfo);
								return;
							}
							break;
						}

					case AlfaDataSetColSubType.Color:
						{
							DrawColorCell(graph, aCellRect, aCellInfo, str);
							return;
						}
				}
			}
			brush = new SolidBrush(AlfaGuiScheme.GetTextColor(aCellInfo.FgColor));
			DrawString(graph, str, aCellInfo.Font, brush, aCellRect, format);
			brush.Dispose();
			format.Dispose();
		}

		private void DrawColorCell(AlfaGraphics g, Rectangle aCellRect, AlfaDataSetCellInfo aCellInfo, string aStr)
		{
			Color color = Color.Empty;
			try
			{
				// Parses HTML colour notation. A parse failure is only logged, and the cell then
				// keeps just its background.
				color = ColorTranslator.FromHtml(aStr);
			}
			catch (Exception exp)
            {
				LogHelper.WriteDebug(LogSubjects.Debug, exp.Message, exp);
			}
			if (color == Color.Empty)
				return;
			SolidBrush brush = new SolidBrush(color);
			Rectangle rc = aCellRect;
			// The swatch is inset by 2 pixels on every side so the cell's bevel stays visible.
			rc.Inflate(-2, -2);
			RectangleF rect = rc;
			g.FillRectangle(brush, rect);
			brush.Dispose();
		}

		private void DrawIconCell(AlfaGraphics g, Rectangle aCellRect, AlfaDataSetCellInfo aCellInfo, DSIconInfo anIconInfo)
		{
			// Only the custom-icon subtype draws anything; for the plain icon subtype DrawDataCell
			// has already returned, so such cells show only their background.
			if (aCellInfo.SubType == AlfaDataSetColSubType.CustomIcon)
			{
				AlfaIcon icon = ms.IconManager.GetIcon(anIconInfo.picName, anIconInfo.picType);
				if (icon != null)
					DrawCustomIcon(g, aCellRect, aCellInfo, icon);
			}
		}

		protected void DrawCustomIcon(AlfaGraphics graph, Rectangle aCellRect, AlfaDataSetCellInfo aCellInfo, AlfaIcon anIcon)
		{
			if (anIcon == null)
				return;
			// The icon is centred vertically but never placed above the cell top, and horizontally
			// it follows the cell alignment without starting left of the cell.
			int top = aCellRect.Top + (aCellRect.Height - anIcon.Image.Size.Height) / 2;
			if (top < aCellRect.Top)
				top = aCellRect.Top;
			int left = aCellRect.Left;
			switch (aCellInfo.Alignment)
			{
				case QuanoLix.HorizontalAlignment.Left:
					left = aCellRect.Left;
					break;
				case QuanoLix.HorizontalAlignment.Center:
					left = aCellRect.X + (aCellRect.Width - anIcon.Image.Size.Width) / 2;
					if (left < aCellRect.X)
						left = aCellRect.X;
					break;
				case QuanoLix.HorizontalAlignment.Right:
					left = aCellRect.Right - anIcon.Image.Size.Width - 1;
					if (left < aCellRect.X)
						left = aCellRect.X;
					break;
			}

			Bitmap img = new Bitmap(anIcon.Image);
			// The bottom-left pixel's colour is treated as the background and made transparent on
			// a copy, so the icon manager's image is left unchanged.
			Color c = img.GetPixel(0, img.Height - 1);
			img.MakeTransparent(c);
			// The target is the icon size plus 1, cut to the cell; DrawImage then scales the icon
			// into it while keeping its aspect ratio.
			Rectangle rect = new Rectangle(left, top, anIcon.Image.Width + 1, anIcon.Image.Height + 1);
			if (rect.Width > aCellRect.Width)
				rect.Width = aCellRect.Width;
			if (rect.Height > aCellRect.Height)
				rect.Height = aCellRect.Height;
			DrawImage(graph, rect, img, false);

			img.Dispose();
		}

		protected void DrawIcon(AlfaGraphics graph, Rectangle aCellRect, AlfaIcon anIcon)
		{
			if (anIcon == null)
				return;

			// An icon smaller than the cell in both directions is drawn in a centred box of its
			// larger side plus 1. A 30x30 cell and a 16x12 icon give 17, a difference of 13 and a
			// box of 17x17 at +6,+6; the height uses the width difference, so the box is square
			// only when the cell is.
			if (anIcon.Image.Width < aCellRect.Width && anIcon.Image.Height < aCellRect.Height)
			{
				int paintedSize = Math.Max(anIcon.Image.Width, anIcon.Image.Height) + 1;
				int diff = aCellRect.Width - paintedSize;
				aCellRect.Width -= diff;
				aCellRect.X += diff / 2;
				aCellRect.Height -= diff;
				aCellRect.Y += diff / 2;

			}
			Bitmap img = new Bitmap(anIcon.Image);
			Color c = img.GetPixel(0, img.Height - 1);
			img.MakeTransparent(c);

			DrawImage(graph, aCellRect, img, false);
			img.Dispose();
		}

		/// <summary>
		/// Shrinks the target by one pixel, then either crops to the original size or scales to fit
		/// while keeping the aspect ratio. A 16x8 image in a 20x20 box has ratio 2 against 1, so it
		/// is drawn 20 wide and 10 tall at the top-left.
		/// </summary>
		protected virtual void DrawImage(AlfaGraphics graph, Rectangle aCellRect, Image anImage, bool bKeepSize)
		{
			aCellRect.Width -= 1;
			aCellRect.Height -= 1;
			RectangleF rectSource, rect;
			if (bKeepSize)
			{
				rectSource = new RectangleF(0, 0,
					Math.Min(anImage.Width, aCellRect.Width),
					Math.Min(anImage.Height, aCellRect.Height));
				rect = new RectangleF(aCellRect.Left, aCellRect.Top,
					rectSource.Width, rectSource.Height);
			}
			else
			{
				rectSource = new RectangleF(0, 0, anImage.Width, anImage.Height);

				float byW = (float)anImage.Width / anImage.Height;
				float byH = (float)aCellRect.Width / aCellRect.Height;
				if (byW < byH)
				{
					rect = new RectangleF(aCellRect.Left, aCellRect.Top,
						aCellRect.Height * byW, aCellRect.Height);
				}
				else
					rect = new RectangleF(aCellRect.Left, aCellRect.Top,
						aCellRect.Width, aCellRect.Width / byW);
			}
			graph.DrawImage(anImage, rect, rectSource, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Connections are drawn after all rows so they appear above the bars they link.
		/// </summary>
		protected virtual void DrawConnections(AlfaGraphics graph, Rectangle aClipRect)
		{
			for (int i = 0; i < gantt.GanttDiagram.Connections.Count; i++)
			{
				AlfaGanttConnection con = gantt.GanttDiagram.Connections[i];
				DrawConnection(graph, aClipRect, con);
			}
		}

		/// <summary>
		/// Only the first two points are used: a 2-pixel line with an arrowhead at the end and a
		/// filled dot at the start. Connections with fewer than two points are skipped, and any
		/// error is logged instead of thrown.
		/// </summary>
		protected virtual void DrawConnection(AlfaGraphics graph, Rectangle aClipRect, AlfaGanttConnection aCon)
		{
			try
			{
				if (aCon.Points == null)
					return;
				if (aCon.Points.Length < 2)
					return;
				Pen pen = new Pen(aCon.Color, 2);
				pen.DashStyle = aCon.LineStyle;

				float arrowheadSize = 4 * gantt.Zoom.Factor;
				AdjustableArrowCap arrowCap = new AdjustableArrowCap(arrowheadSize, arrowheadSize);
				pen.CustomEndCap = arrowCap;

				Point beg = (Point)aCon.Points[0];
				Point end = (Point)aCon.Points[1];
				graph.DrawLine(pen, beg, end);
				pen.Dispose();

				var brush = new SolidBrush(aCon.Color);

				var rect = new Rectangle(beg.X - 1, beg.Y, 1, 1);
				// The dot's radius is 2 times the zoom, truncated but raised to 3 when the zoom is
				// above 0.6; at zoom 1 this gives a 7x7 ellipse.
				int delta = (int)(2 * gantt.Zoom.Factor);
				if (delta < 3 && gantt.Zoom.Factor > 0.6f)
					delta = 3;
				rect.Inflate(delta, delta);
				graph.FillEllipse(brush, rect);
				brush.Dispose();
			}
			catch (Exception exp)
			{
				LogHelper.WriteDebug(LogSubjects.Debug, exp.Message, exp);
			}
		}

		/// <summary>
		/// A row's band across the content, from the caption-column edge to the right edge of the
		/// scrolled layout; DrawContent clips each row's items to it.
		/// </summary>
		public Rectangle GetRowContentRectangle(AlfaGanttDiagramRow aRow)
		{
			return new Rectangle(
				gantt.FixedWidth,
				aRow.Rectangle.Top,
				gantt.RealSize.Width - gantt.XScroll * gantt.RealCellSize.Width - gantt.FixedWidth,
				aRow.Rectangle.Height);
		}

		/// <summary>
		/// The whole scrolled content area below the header and right of the caption column, used
		/// to clip icon lines and the selection frame.
		/// </summary>
		public Rectangle GetContentAreaRectangle()
		{
			return new Rectangle(
				gantt.FixedWidth,
				gantt.FixedHeight,
				gantt.RealSize.Width - gantt.XScroll * gantt.RealCellSize.Width - gantt.FixedWidth,
				gantt.RealSize.Height - gantt.YScroll * gantt.RealCellSize.Height - gantt.FixedHeight);
		}

		/// <summary>
		/// Hit-tests the numbered expand-level boxes with the same geometry as DrawAdminArea and
		/// returns the zero-based level or -1.
		/// </summary>
		public int GetExpandLevelHotSpotIndex(Point aPoint)
		{
			int sl = GetZoomedValue(2);
			Size boxSize = new Size(gantt.TreeBoxSize.Width, gantt.TreeBoxSize.Height);
			boxSize.Width = GetZoomedValue(boxSize.Width) - sl;
			boxSize.Height = GetZoomedValue(boxSize.Height) - sl;

			Point p = new Point(
				GetZoomedValue(gantt.TreeBoxOffset),
				gantt.FixedHeight - boxSize.Height - sl);
			for (int i = 0; i < gantt.TreeLevel; i++)
			{
				Rectangle rect = new Rectangle(p, boxSize);
				if (rect.Contains(aPoint))
					return i;
				p.X += boxSize.Width + sl;
			}
			return -1;
		}

		public Rectangle GetExpandLevelRectangle(int aLevel)
		{
			int sl = GetZoomedValue(2);
			Size boxSize = new Size(gantt.TreeBoxSize.Width, gantt.TreeBoxSize.Height);
			boxSize.Width = GetZoomedValue(boxSize.Width) - sl;
			boxSize.Height = GetZoomedValue(boxSize.Height) - sl;

			Point p = new Point(
				GetZoomedValue(gantt.TreeBoxOffset),
				gantt.FixedHeight - boxSize.Height - sl);
			// A negative level leaves the position at the first box.
			if (aLevel >= 0)
				p.X += (boxSize.Width + sl) * aLevel;
			return new Rectangle(p, boxSize);
		}

		/// <summary>
		/// Records the diagram into a metafile, using the screen's device context as reference.
		/// Selection and tree boxes are turned off for the recording and restored afterwards, and a
		/// missing diagram yields an image wrapping null.
		/// </summary>
		public AlfaPOImage GetMetafile()
		{
			if (gantt.GanttDiagram == null)
				return new AlfaPOImage(null);

			System.Drawing.Imaging.Metafile mFile = null;
			Graphics g = null;

			IntPtr hWnd = new IntPtr(0);

			Size sz = gantt.RealSize;


			Graphics primaryScreen = Graphics.FromHwnd(IntPtr.Zero);
			if (primaryScreen == null)
				return null;

			bool bPrevDrawSelection = bDrawSelection;
			bool bPrevExpandCollapse = bDrawExpandCollapse;

			try
			{
				bDrawExpandCollapse = false;
				bDrawSelection = false;
				// The screen DC must be released before the screen Graphics is disposed, which the
				// finally block does in that order.
				hWnd = primaryScreen.GetHdc();

				Rectangle rect = new Rectangle(0, 0, sz.Width, sz.Height);
				var scaledRect = GetMetafileScaledRectangle(rect);
				mFile = new Metafile(hWnd, scaledRect, MetafileFrameUnit.Pixel);
				g = Graphics.FromImage(mFile);
				AlfaGraphics graph = new AlfaGraphics(g);
				SolidBrush b = new SolidBrush(gantt.BColor);
				graph.FillRectangle(b, rect);
				b.Dispose();
				Draw(graph, rect);
			}
			finally
			{
				bDrawSelection = bPrevDrawSelection;
				bDrawExpandCollapse = bPrevExpandCollapse;
				primaryScreen.ReleaseHdc(hWnd);
				primaryScreen.Dispose();
				// Disposing the recording Graphics ends the recording before the metafile is
				// wrapped and returned.
				if (g != null)
					g.Dispose();
			}

			return new AlfaPOImage(mFile);
		}

		/// <summary>
		/// Renders the full diagram plus the admin area with tree boxes on, with a 2-pixel margin
		/// in each direction; failure to allocate the bitmap is logged and rethrown as a
		/// too-large-image exception.
		/// </summary>
		public AlfaPOImage GetBitmap()
		{
			if (gantt.GanttDiagram == null)
				return new AlfaPOImage(null);

			Bitmap img = null;
			Graphics g = null;

			Size sz = gantt.RealSize;
			sz.Width += gantt.GetRealAdminAreaWidth();


			bool bPrevDrawSelection = bDrawSelection;
			bool bPrevExpandCollapse = bDrawExpandCollapse;
			try
			{
				bDrawExpandCollapse = true;
				bDrawSelection = false;
				sz.Width += 2;
				sz.Height += 2;
				Rectangle rect = new Rectangle(0, 0, sz.Width, sz.Height);
				try
				{
					img = new Bitmap(rect.Width, rect.Height);
				}
				catch (Exception exp)
				{
					LogHelper.WriteDebug(LogSubjects.Debug, exp.Message, exp);
					throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
				}
				g = Graphics.FromImage(img);
				AlfaGraphics graph = new AlfaGraphics(g);
				SolidBrush b = new SolidBrush(backColor);
				graph.FillRectangle(b, rect);
				b.Dispose();
				Draw(graph, rect);
			}
			finally
			{
				bDrawSelection = bPrevDrawSelection;
				bDrawExpandCollapse = bPrevExpandCollapse;

				if (g != null)
					g.Dispose();
			}
			return new AlfaPOImage(img);
		}

		/// <summary>
		/// Renders into SVG at the layout size on a white background with a dark grey border drawn
		/// last; the returned image carries the SVG text and the size.
		/// </summary>
		public AlfaPOImage GetSvgImage()
		{
			AlfaGraphics graph = null;
			bool bPrevDrawSelection = bDrawSelection;
			bool bPrevExpandCollapse = bDrawExpandCollapse;

            try
            {
				bDrawExpandCollapse = false;
				bDrawSelection = false;

				var sz = gantt.RealSize;

				var svgGraph = new AlfaSvgGraphics(sz.Width, sz.Height);
				graph = new AlfaGraphics(svgGraph);
				Rectangle rect = new Rectangle(0, 0, sz.Width + 1, sz.Height + 1);
				SolidBrush b = new SolidBrush(Color.White);
				graph.FillRectangle(b, rect.X, rect.Y, rect.Width, rect.Height);
				b.Dispose();
				Draw(graph, rect);

				Pen border = new Pen(Color.DarkGray);
				graph.DrawRectangle(border, rect);
				border.Dispose();

				var result = new AlfaPOImage(svgGraph.GetSvgText(), sz);
				return result;
			}
			finally
            {
				bDrawSelection = bPrevDrawSelection;
				bDrawExpandCollapse = bPrevExpandCollapse;
				if (graph != null)
					graph.Dispose();
			}
        }

        /// <summary>
        /// Renders a sub-rectangle by translating it to the origin and drawing with a clip reaching
        /// to its far corner. For (100,50,200,100) the draw rectangle becomes (0,0,300,150) and the
        /// 200x100 bitmap shows the part that starts at (100,50). Both draw flags stay false after
        /// this call.
        /// </summary>
        public Image GetBitmap(Rectangle aRect)
		{
			Bitmap img = null;
			Graphics g = null;
			try
			{
				bDrawExpandCollapse = false;
				bDrawSelection = false;
				try
				{
					img = new Bitmap(aRect.Width, aRect.Height);
				}
				catch (Exception exp)
				{
					LogHelper.WriteDebug(LogSubjects.Debug, exp.Message, exp);
					throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
				}
				g = Graphics.FromImage(img);
				g.TranslateTransform(-aRect.X, -aRect.Y);

				int d1 = aRect.X;
				int d2 = aRect.Y;
				aRect.X = 0;
				aRect.Y = 0;
				aRect.Width += d1;
				aRect.Height += d2;

				AlfaGraphics graph = new AlfaGraphics(g);
				SolidBrush b = new SolidBrush(backColor);
				graph.FillRectangle(b, aRect);
				b.Dispose();
				Draw(graph, aRect);
			}
			finally
			{
				if (g != null)
					g.Dispose();
			}
			return img;
		}

		/// <summary>
		/// The caller chooses whether the tree boxes appear; drawing uses the given size as its
		/// clip, while the layout itself is not resized.
		/// </summary>
		public AlfaPOImage GetBitmap(Size aSize, bool bDrawExpandIcon)
		{
			Bitmap img = null;
			Graphics g = null;

			bool bPrevDrawSelection = bDrawSelection;
			bool bPrevExpandCollapse = bDrawExpandCollapse;

			try
			{
				bDrawExpandCollapse = bDrawExpandIcon;
				bDrawSelection = false;

				Rectangle rect = new Rectangle(0, 0, aSize.Width, aSize.Height);
				try
				{
					img = new Bitmap(rect.Width, rect.Height);
				}
				catch (Exception exp)
				{
					LogHelper.WriteDebug(LogSubjects.Debug, exp.Message, exp);
					throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
				}
				g = Graphics.FromImage(img);
				AlfaGraphics graph = new AlfaGraphics(g);
				SolidBrush b = new SolidBrush(backColor);
				graph.FillRectangle(b, rect);
				b.Dispose();
				Draw(graph, rect);
			}
			finally
			{
				bDrawSelection = bPrevDrawSelection;
				bDrawExpandCollapse = bPrevExpandCollapse;

				if (g != null)
					g.Dispose();
			}
			return new AlfaPOImage(img);
		}

		/// <summary>
		/// Renders the diagram and its legend as printable PNG pages in aDirectory and returns
		/// their file names. The page size is given in millimetres, and the zoom is temporarily set
		/// from resolution and scaling, with the layout rebuilt before and after.
		/// </summary>
		public AlfaStrArray GetDataForWebPrint(SizeF aSize,
			int aResolution,
			float aScaling,
			string aDirectory)
		{
			AlfaStrArray result = new AlfaStrArray();

			if (gantt == null)
				return result;

			float savedZoom = gantt.Zoom.Factor;
			// The zoom is dpi/96 times scaling/100, so 300 dpi at 100 percent gives 3.125.
			float index = aResolution / 96f;
			gantt.Zoom.Factor = index * aScaling / 100;
			gantt.CreateLayout();

			Image legendImg = null;
			Rectangle diagramRect = Rectangle.Empty;
			Rectangle legendRect = Rectangle.Empty;
			Size pageSize = new Size();
			// Millimetres become pixels with rounding up; 210 mm at 300 dpi gives ceil(2480.3) =
			// 2481.
			pageSize.Width = (int)Math.Ceiling(aSize.Width * aResolution / 25.4);
			pageSize.Height = (int)Math.Ceiling(aSize.Height * aResolution / 25.4);
			Color backgroundColor = System.Drawing.Color.White;
			string guid = AlfaGuid.New();
			try
			{
				if (gantt.Legend != null)
					legendImg = gantt.Legend.GetImage(gantt.ModelSource, index);

				Size extent = Size.Empty;
				diagramRect = new Rectangle(new Point(0, 0), gantt.RealSize);
				// The legend sits 10 pixels right of the left edge and 10 below the diagram, and
				// the page grid must cover both.
				legendRect = new Rectangle(10, diagramRect.Bottom + 10, 0, 0);
				if (legendImg != null)
					legendRect.Size = legendImg.Size;
				extent.Width = Math.Max(diagramRect.Right, legendRect.Right);
				extent.Height = legendRect.Bottom;

				Size pageCount = new Size();
				// The page counts use ceiling division; an extent of 5000 on 2481-pixel pages
				// needs 3 columns.
				pageCount.Width = (extent.Width + pageSize.Width - 1) / pageSize.Width;
				pageCount.Height = (extent.Height + pageSize.Height - 1) / pageSize.Height;

				bool exitLoop = true;
				int counter = 1;
				while (exitLoop)
				{
					Bitmap img = null;
					Graphics g = null;

					try
					{
						Rectangle rect = new Rectangle(0, 0, pageSize.Width, pageSize.Height);
						try
						{
							img = new Bitmap(rect.Width, rect.Height);
						}
						catch (Exception exp)
						{
							LogHelper.WriteDebug(LogSubjects.Debug, exp.Message, exp);
							throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
						}
						// Pages are numbered row by row; each page translates its source offset to
						// the origin and draws with that area as the clip.
						int rowIndex = (counter - 1) / pageCount.Width;
						int columnIndex = (counter - 1) % pageCount.Width;
						Point _srcPos = new Point(pageSize.Width * columnIndex, pageSize.Height * rowIndex);
						Rectangle _srcRect = new Rectangle(_srcPos, pageSize);
						g = Graphics.FromImage(img);
						SolidBrush brush = new SolidBrush(backgroundColor);
						g.FillRectangle(brush, rect);
						brush.Dispose();
						AlfaGraphics graph = new AlfaGraphics(g);
						g.TranslateTransform(-_srcPos.X, -_srcPos.Y);
						Draw(graph, _srcRect);
						g.ResetTransform();

						if (legendImg != null)
						{
							Rectangle legendPart = legendRect;
							if (legendPart.IntersectsWith(_srcRect))
							{
								// The clip is reset to the whole page before the visible slice of
								// the legend is copied to its position on the page.
								Region savedClip = new Region(new Rectangle(0, 0, pageSize.Width, pageSize.Height));
								g.Clip = savedClip;
								legendPart.Intersect(_srcRect);
								Point loc = new Point(legendPart.Left - _srcRect.Left, legendPart.Top - _srcRect.Top);
								legendPart.Location = new Point(legendPart.Left - legendRect.Left, legendPart.Top - legendRect.Top);
								g.DrawImage(legendImg, loc.X, loc.Y, legendPart, GraphicsUnit.Pixel);
								savedClip.Dispose();
							}
						}

					}
					finally
					{
						if (g != null)
							g.Dispose();
					}

					// Names join one shared identifier per call with the page number, so pages
					// from one print share a prefix; full paths go into the temporary file list
					// for cleanup.
					string webFileName = guid + "_" + counter.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".PNG";
					string Fn = Path.Combine(aDirectory, webFileName);
					img.Save(Fn, System.Drawing.Imaging.ImageFormat.Png);
					img.Dispose();

					//directory save for retrieval
					result.Add(webFileName);

					//directory save for cleaning up
					Matrix.TmpFiles.Add(Fn);

					counter++;
					exitLoop = counter <= pageCount.Width * pageCount.Height;
				}
			}
			finally
			{
				if (legendImg != null)
					legendImg.Dispose();

				gantt.Zoom.Factor = savedZoom;
				gantt.CreateLayout();
			}
			return result;
		}

		/// <summary>
		/// Draws through DrawUsingScroll into a bitmap of the given size; drawing only the Gantt
		/// part is switched off and stays off after the call.
		/// </summary>
		public Image GetBitmapUsingScroll(Size aSize)
		{
			Bitmap img = null;
			Graphics g = null;

			bool bPrevDrawSelection = bDrawSelection;
			bool bPrevExpandCollapse = bDrawExpandCollapse;

			try
			{
				bDrawExpandCollapse = false;
				bDrawSelection = false;
				bDrawGanttOnly = false;

				Rectangle rect = new Rectangle(0, 0, aSize.Width, aSize.Height);
				try
				{
					img = new Bitmap(rect.Width, rect.Height);
				}
				catch (Exception exp)
				{
					LogHelper.WriteDebug(LogSubjects.Debug, exp.Message, exp);
					throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
				}
				g = Graphics.FromImage(img);
				AlfaGraphics graph = new AlfaGraphics(g);
				SolidBrush b = new SolidBrush(backColor);
				graph.FillRectangle(b, rect);
				b.Dispose();
				DrawUsingScroll(graph, aSize);
			}
			finally
			{
				bDrawSelection = bPrevDrawSelection;
				bDrawExpandCollapse = bPrevExpandCollapse;
				if (g != null)
					g.Dispose();
			}
			return img;
		}

		/// <summary>
		/// The metafile variant of the scroll rendering, using the screen DC as reference and the
		/// diagram's own background colour.
		/// </summary>
		public Image GetMetafileUsingScroll(Size aSize)
		{
			Metafile mFile = null;
			Graphics g = null;

			IntPtr hWnd = new IntPtr(0);

			Graphics primaryScreen = Graphics.FromHwnd(IntPtr.Zero);
			if (primaryScreen == null)
				return null;

			bool bPrevDrawSelection = bDrawSelection;
			bool bPrevExpandCollapse = bDrawExpandCollapse;

			try
			{
				bDrawExpandCollapse = false;
				bDrawSelection = false;

				hWnd = primaryScreen.GetHdc();
				Rectangle rect = new Rectangle(0, 0, aSize.Width, aSize.Height);
				var scaledRect = GetMetafileScaledRectangle(rect);
				mFile = new Metafile(hWnd, scaledRect, MetafileFrameUnit.Pixel);
				g = Graphics.FromImage(mFile);
				AlfaGraphics graph = new AlfaGraphics(g);
				SolidBrush b = new SolidBrush(gantt.BColor);
				graph.FillRectangle(b, rect);
				b.Dispose();
				DrawUsingScroll(graph, aSize);
			}
			finally
			{
				bDrawSelection = bPrevDrawSelection;
				bDrawExpandCollapse = bPrevExpandCollapse;
				primaryScreen.ReleaseHdc(hWnd);
				primaryScreen.Dispose();
				if (g != null)
					g.Dispose();
			}
			return mFile;
		}

		/// <summary>
		/// Follows the same steps as Draw, but the clips are sized from aSize instead of the layout
		/// size and there is no mirroring step; text still goes through DrawString's right-to-left
		/// handling.
		/// </summary>
		public void DrawUsingScroll(AlfaGraphics graph, Size aSize)
		{
			Rectangle clipRect = new Rectangle(0, 0, aSize.Width, aSize.Height);

			Matrix savedMatrix = graph.Transform;

			if (bDrawExpandCollapse && gantt.AdminAreaWidth > 0)
			{
				if (!bDrawGanttOnly)
					DrawAdminArea(graph, clipRect);
				int shift = GetZoomedValue(gantt.AdminAreaWidth);
				graph.TranslateTransform(shift, 0);
				clipRect.Offset(-shift, 0);
			}

			Size gSize = aSize;
			int yShift = gantt.FixedHeight;
			int xShift = gantt.FixedWidth;

			if (!bDrawGanttOnly)
				DrawCaption(graph, clipRect);

			Region prevClip = null;
			Rectangle fullClipRectangle = Rectangle.Empty;
			fullClipRectangle = new Rectangle(xShift, 0, gSize.Width + 1, gSize.Height + 1);
			prevClip = new Region(fullClipRectangle);
			graph.Clip = prevClip;
			graph.StartClipGroup(fullClipRectangle);
			DrawTimeLines(graph, clipRect);
			prevClip.Dispose();
			graph.EndClipGroup();

			if (!bDrawGanttOnly)
			{
				fullClipRectangle = new Rectangle(0, yShift, gSize.Width + 1, gSize.Height + 1);
				prevClip = new Region(fullClipRectangle);
				graph.Clip = prevClip;
				graph.StartClipGroup(fullClipRectangle);
				DrawRowCaptions(graph, clipRect);
				prevClip.Dispose();
				graph.EndClipGroup();
			}


			fullClipRectangle = new Rectangle(xShift, yShift, gSize.Width + 10, gSize.Height + 10);
			prevClip = new Region(fullClipRectangle);
			graph.Clip = prevClip;
			graph.StartClipGroup(fullClipRectangle);
			DrawContent(graph, clipRect);
			prevClip.Dispose();
			graph.EndClipGroup();

			fullClipRectangle = new Rectangle(0, 0, gSize.Width + 1, gSize.Height + 1);
			prevClip = new Region(fullClipRectangle);
			graph.Clip = prevClip;
			graph.StartClipGroup(fullClipRectangle);
			DrawAreaDelimiters(graph, clipRect);
			prevClip.Dispose();
			graph.EndClipGroup();

			graph.Transform = savedMatrix;
			savedMatrix.Dispose();
		}

		/// <summary>
		/// For right-to-left cultures, adds the right-to-left flag to the caller's format, which
		/// persists on formats shared across rows. It also reverses the surface mirroring and moves
		/// the rectangle so text reads correctly; with offset 500, X 100 and width 50, the new X is
		/// 350.
		/// </summary>
		private void DrawString(AlfaGraphics graph, String aStr, Font aFont, Brush aBrush, Rectangle aRect, StringFormat aStringFormat)
		{
			Matrix savedMatrix = graph.Transform;
			try
			{
				if (ms.IsRightToLeftCulture)
				{
					aStringFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;

					graph.ScaleTransform(-1, 1);
					aRect.X = (int)(savedMatrix.OffsetX - (aRect.X + aRect.Width));
					graph.TranslateTransform(-savedMatrix.OffsetX, 0);
				}

				graph.DrawString(aStr, aFont, aBrush, aRect, aStringFormat);
			}
			finally
			{
				// The transform is restored in finally so that a failed text draw does not leave
				// the surface un-mirrored for later drawing.
				if (ms.IsRightToLeftCulture)
					graph.Transform = savedMatrix;
			}
		}
	}
}
