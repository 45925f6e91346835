using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Renders a laid-out AlfaMatrix (see AlfaMatrix.CreateLayout) into a bitmap or a metafile.
    /// The fixed header rows and columns stay in place and the scrollable cells are drawn at the
    /// matrix's current scroll position, so exports scroll the matrix slice by slice and render
    /// each slice. For the web client, GetWebImage renders one pane of the matrix on its own.
    /// </summary>
    public partial class MatrixConverter : ImageConverterBase, IDisposable
    {
        /// <summary>Id prefixes of the panes the web client shows (followed by the object id).</summary>
        public const string FixedCellsPanePrefix = "lt_";
        public const string FixedRowsPanePrefix = "fxrows_";
        public const string FixedColumnsPanePrefix = "fxcols_";
        public const string ContentPanePrefix = "cont_";

        private static readonly Color DefaultBackColor = Color.White;
        private static readonly Color DefaultGridColor = Color.LightGray;
        private static readonly Color DefaultHeaderBackColor = Color.FromArgb(240, 240, 240);
        private static readonly Color DefaultSelectionColor = SystemColors.Highlight;

        private readonly AlfaMatrix matrix;
        private bool bDrawSelection = true;
        private float devicePixelRatio = 1.0f;
        private Font font;

        public MatrixConverter(AlfaMatrix aMatrix)
            : base()
        {
            matrix = aMatrix ?? throw new ArgumentNullException(nameof(aMatrix));
        }

        /// <summary>
        /// Whether the selected item of the matrix is marked. Exports switch it off.
        /// </summary>
        public bool DrawSelection
        {
            get { return bDrawSelection; }
            set { bDrawSelection = value; }
        }

        /// <summary>
        /// The colours of the client's UI theme; used only with AlignWithTheme.
        /// </summary>
        public ThemeClientColors ThemeColors { get; set; }

        /// <summary>
        /// Draws background, grid and headers in the ThemeColors instead of the default colours;
        /// colours set on cells and items are kept.
        /// </summary>
        public bool AlignWithTheme { get; set; }

        /// <summary>
        /// Ratio of device pixels to CSS pixels of the client; web images are rendered that much
        /// larger so they stay sharp on high-density screens. Values below or at zero count as 1.
        /// </summary>
        public float DevicePixelRatio
        {
            get { return devicePixelRatio; }
            set { devicePixelRatio = value > 0 ? value : 1.0f; }
        }

        /// <summary>
        /// Renders the visible part of the matrix (headers and the scrollable cells at the current
        /// scroll position) into a bitmap of aSize.
        /// </summary>
        public AlfaPOImage GetBitmap(Size aSize)
        {
            if (aSize.Width <= 0 || aSize.Height <= 0)
            {   return new AlfaPOImage(null);
            }
            Bitmap img;
            try
            {
                img = new Bitmap(aSize.Width, aSize.Height);
            }
            catch (Exception exp)
            {
                LogHelper.WriteDebug(LogSubjects.Debug, exp.Message, exp);
                throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
            }
            using (Graphics g = Graphics.FromImage(img))
            {
                Draw(g, aSize);
            }
            return new AlfaPOImage(img);
        }

        /// <summary>
        /// Records the visible part of the matrix, as GetBitmap draws it, into a metafile whose
        /// frame is scaled by MFOptions.FrameScale. Returns null when no screen is available as
        /// reference device.
        /// </summary>
        public AlfaPOImage GetMetafile(Size aSize)
        {
            if (aSize.Width <= 0 || aSize.Height <= 0)
            {   return new AlfaPOImage(null);
            }
            Graphics primaryScreen = Graphics.FromHwnd(IntPtr.Zero);
            if (primaryScreen == null)
            {   return null;
            }
            Metafile mFile = null;
            IntPtr hdc = IntPtr.Zero;
            try
            {
                hdc = primaryScreen.GetHdc();
                Rectangle rect = new Rectangle(0, 0, aSize.Width, aSize.Height);
                mFile = new Metafile(hdc, GetMetafileScaledRectangle(rect), MetafileFrameUnit.Pixel);
                using (Graphics g = Graphics.FromImage(mFile))
                {
                    Draw(g, aSize);
                }
            }
            finally
            {
                if (hdc != IntPtr.Zero)
                {   primaryScreen.ReleaseHdc(hdc);
                }
                primaryScreen.Dispose();
            }
            return new AlfaPOImage(mFile);
        }

        /// <summary>
        /// Renders one pane of the web client: the fixed corner cells, the fixed rows, the fixed
        /// columns or the scrollable content, chosen by the prefix of aPaneId. aPosition is the
        /// scroll position of the pane in pixels; the fixed rows scroll only horizontally, the
        /// fixed columns only vertically. Returns null for an empty size or an unknown pane.
        /// </summary>
        public Bitmap GetWebImage(string aPaneId, Size aSize, Point aPosition)
        {
            if (aSize.Width <= 0 || aSize.Height <= 0 || string.IsNullOrEmpty(aPaneId))
            {   return null;
            }
            bool bFixedRows;
            bool bFixedCols;
            if (aPaneId.StartsWith(FixedCellsPanePrefix, StringComparison.Ordinal))
            {   bFixedRows = true; bFixedCols = true;
            }
            else if (aPaneId.StartsWith(FixedRowsPanePrefix, StringComparison.Ordinal))
            {   bFixedRows = true; bFixedCols = false;
            }
            else if (aPaneId.StartsWith(FixedColumnsPanePrefix, StringComparison.Ordinal))
            {   bFixedRows = false; bFixedCols = true;
            }
            else if (aPaneId.StartsWith(ContentPanePrefix, StringComparison.Ordinal))
            {   bFixedRows = false; bFixedCols = false;
            }
            else
            {   return null;
            }

            // Scrollable cells are laid out at the matrix's own scroll position; moving them by
            // that scroll gives their unscrolled position, from which the pane's origin and its
            // requested scroll position are taken off.
            int dx = bFixedCols ? 0 : matrix.XScroll - matrix.FixedWidth - aPosition.X;
            int dy = bFixedRows ? 0 : matrix.YScroll - matrix.FixedHeight - aPosition.Y;

            float ratio = devicePixelRatio;
            Bitmap img = new Bitmap(Math.Max(1, (int)Math.Ceiling(aSize.Width * ratio)),
                Math.Max(1, (int)Math.Ceiling(aSize.Height * ratio)));
            using (Graphics g = Graphics.FromImage(img))
            {
                g.ScaleTransform(ratio, ratio);
                Rectangle rect = new Rectangle(0, 0, aSize.Width, aSize.Height);
                using (SolidBrush b = new SolidBrush(BackColor))
                {   g.FillRectangle(b, rect);
                }
                g.SetClip(rect);
                g.TranslateTransform(dx, dy);
                DrawRegion(g, bFixedRows, bFixedCols);
            }
            return img;
        }

        /// <summary>
        /// Draws the four regions of the matrix, each clipped to its place: the scrollable
        /// content first, then the fixed rows and columns over it, the corner last.
        /// </summary>
        private void Draw(Graphics g, Size aSize)
        {
            int fw = Math.Min(matrix.FixedWidth, aSize.Width);
            int fh = Math.Min(matrix.FixedHeight, aSize.Height);
            Rectangle all = new Rectangle(0, 0, aSize.Width, aSize.Height);
            using (SolidBrush b = new SolidBrush(BackColor))
            {   g.FillRectangle(b, all);
            }

            DrawClipped(g, new Rectangle(fw, fh, aSize.Width - fw, aSize.Height - fh), false, false);
            DrawClipped(g, new Rectangle(fw, 0, aSize.Width - fw, fh), true, false);
            DrawClipped(g, new Rectangle(0, fh, fw, aSize.Height - fh), false, true);
            DrawClipped(g, new Rectangle(0, 0, fw, fh), true, true);
            g.ResetClip();
        }

        private void DrawClipped(Graphics g, Rectangle aClip, bool bFixedRows, bool bFixedCols)
        {
            if (aClip.Width <= 0 || aClip.Height <= 0)
            {   return;
            }
            g.SetClip(aClip);
            DrawRegion(g, bFixedRows, bFixedCols);
        }

        /// <summary>
        /// Draws the cells (and their items) that lie in the header rows or not (bFixedRows) and
        /// in the header columns or not (bFixedCols), at their laid-out rectangles.
        /// </summary>
        private void DrawRegion(Graphics g, bool bFixedRows, bool bFixedCols)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            int rowFrom = bFixedRows ? 0 : matrix.FixedRowCount;
            int rowTo = bFixedRows ? Math.Min(matrix.FixedRowCount, matrix.RowCount) : matrix.RowCount;
            int colFrom = bFixedCols ? 0 : matrix.FixedColCount;
            int colTo = bFixedCols ? Math.Min(matrix.FixedColCount, matrix.ColCount) : matrix.ColCount;
            bool bHeader = bFixedRows || bFixedCols;

            Font textFont = TextFont;
            using (Pen gridPen = new Pen(GetGridColor(bHeader)))
            {
                for (int row = rowFrom; row < rowTo; row++)
                {
                    for (int col = colFrom; col < colTo; col++)
                    {
                        AlfaMatrixCell cell = matrix.GetCell(row, col);
                        if (cell == null)
                        {   continue;
                        }
                        DrawCell(g, cell, bHeader, gridPen);
                        for (int i = 0; i < cell.Items.Count; i++)
                        {   DrawItem(g, cell.Items[i], textFont, bHeader);
                        }
                    }
                }
            }
            if (!bHeader)
            {   DrawConnections(g);
            }
        }

        /// <summary>
        /// Draws each connection of the matrix as a line from the centre of its first item to the
        /// centre of its second, in its colour, width and dash style.
        /// </summary>
        private void DrawConnections(Graphics g)
        {
            foreach (AlfaConnectionItem connection in matrix.ConnectionItems)
            {
                if (connection.FromItem == null || connection.ToItem == null)
                {   continue;
                }
                Rectangle from = connection.FromItem.ItemRect;
                Rectangle to = connection.ToItem.ItemRect;
                Color color = connection.BackColor.IsEmpty ? GetGridColor(false) : connection.BackColor;
                using (Pen p = new Pen(color, Math.Max(1, connection.LineWidth)))
                {
                    p.DashStyle = connection.DashStyle;
                    g.DrawLine(p, from.X + from.Width / 2, from.Y + from.Height / 2, to.X + to.Width / 2, to.Y + to.Height / 2);
                }
            }
        }

        private void DrawCell(Graphics g, AlfaMatrixCell aCell, bool bHeader, Pen aGridPen)
        {
            Rectangle rect = aCell.CellRect;
            Color back = !aCell.BColor.IsEmpty ? aCell.BColor : (bHeader ? HeaderBackColor : Color.Empty);
            if (!back.IsEmpty)
            {
                using (SolidBrush b = new SolidBrush(back))
                {   g.FillRectangle(b, rect);
                }
            }
            g.DrawRectangle(aGridPen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
        }

        private void DrawItem(Graphics g, AlfaMatrixItem anItem, Font aFont, bool bHeader)
        {
            Rectangle rect = anItem.ItemRect;
            if (rect.Width <= 0 || rect.Height <= 0)
            {   return;
            }
            if (!anItem.BColor.IsEmpty)
            {
                using (SolidBrush b = new SolidBrush(anItem.BColor))
                {   g.FillRectangle(b, rect);
                }
            }
            if (anItem.HasBorder)
            {
                Color border = !anItem.BorderColor.IsEmpty ? anItem.BorderColor : (!matrix.ItemBorderColor.IsEmpty ? matrix.ItemBorderColor : GetGridColor(bHeader));
                using (Pen p = new Pen(border))
                {   g.DrawRectangle(p, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                }
            }

            MatrixTextItem caption = anItem.GetCaptionTextItem();
            string text = caption != null ? caption.Text : null;
            if (!string.IsNullOrEmpty(text))
            {
                Color fore = caption != null && !caption.FColor.IsEmpty ? caption.FColor : anItem.FColor;
                if (fore.IsEmpty)
                {   fore = GetTextColor(bHeader);
                }
                using (SolidBrush b = new SolidBrush(fore))
                using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
                {
                    sf.Alignment = anItem.CaptionAlignment;
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Trimming = StringTrimming.EllipsisCharacter;
                    Rectangle inset = matrix.ItemInsetMargins;
                    RectangleF textRect = new RectangleF(rect.X + 2 + inset.Left, rect.Y + inset.Top,
                        Math.Max(0, rect.Width - 4 - inset.Left - inset.Right), Math.Max(0, rect.Height - inset.Top - inset.Bottom));
                    g.DrawString(text, aFont, b, textRect, sf);
                }
            }

            if (bDrawSelection && ReferenceEquals(matrix.SelectedItem, anItem))
            {
                using (Pen p = new Pen(DefaultSelectionColor, 2))
                {   g.DrawRectangle(p, rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 2);
                }
            }
        }

        /// <summary>
        /// The application font, scaled by the zoom the layout was made with. It is created on
        /// first use and kept until the zoom changes or the converter is disposed.
        /// </summary>
        private Font TextFont
        {
            get
            {
                float factor = matrix.Zoom.Factor > 0 ? matrix.Zoom.Factor : 1.0f;
                using (Font baseFont = matrix.ModelSource.GuiScheme.AppFont.CreateFont(GraphicsUnit.Pixel))
                {
                    float size = Math.Max(1f, baseFont.Size * factor);
                    if (font == null || font.Size != size)
                    {
                        font?.Dispose();
                        font = new Font(baseFont.FontFamily, size, baseFont.Style, GraphicsUnit.Pixel);
                    }
                }
                return font;
            }
        }

        /// <summary>
        /// Releases the font kept for drawing the captions.
        /// </summary>
        public void Dispose()
        {
            if (font != null)
            {
                font.Dispose();
                font = null;
            }
        }

        private bool UseTheme
        {
            get { return AlignWithTheme && ThemeColors != null; }
        }

        private Color BackColor
        {
            get
            {
                if (!matrix.BColor.IsEmpty)
                {   return matrix.BColor;
                }
                return UseTheme && !ThemeColors.Window.IsEmpty ? ThemeColors.Window : DefaultBackColor;
            }
        }

        private Color GetGridColor(bool bHeader)
        {
            if (!matrix.GridColor.IsEmpty)
            {   return matrix.GridColor;
            }
            if (UseTheme)
            {
                Color c = bHeader ? ThemeColors.ActiveBorder : ThemeColors.WindowFrame;
                if (!c.IsEmpty)
                {   return c;
                }
            }
            return DefaultGridColor;
        }

        private Color HeaderBackColor
        {
            get { return UseTheme && !ThemeColors.Control.IsEmpty ? ThemeColors.Control : DefaultHeaderBackColor; }
        }

        private Color GetTextColor(bool bHeader)
        {
            if (UseTheme)
            {
                Color c = bHeader ? ThemeColors.ControlText : ThemeColors.WindowText;
                if (!c.IsEmpty)
                {   return c;
                }
            }
            return matrix.ModelSource.GuiScheme.AppFontColor;
        }
    }
}
