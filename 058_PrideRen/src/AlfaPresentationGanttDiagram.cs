using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Newtonsoft.Json.Linq;
using QuanoLix;
using AlfaCore;
using ObdaLix.LabelLayout;
using MibeNor.Model.Response;

namespace PrideRen
{
    /// <summary>
    /// Gantt diagram presentation object: shows an AlfaGanttDiagram (rows with bars, milestones
    /// and connections) on a time grid. The grid is made of cells of RealCellSize: one column per
    /// time unit (TimeUnit) and one row per diagram row. The left part (row captions and the
    /// data-set columns, FixedWidth wide) and the time header on top (FixedHeight high) stay in
    /// place while the content scrolls by whole cells (XScroll, YScroll). The admin area with the
    /// expand/collapse tree (AdminAreaWidth, unzoomed) lies left of everything. CreateLayout
    /// computes the rectangles of rows, items and connections at the current zoom and scroll; the
    /// converters draw from them.
    /// </summary>
    public partial class AlfaPresentationGanttDiagram : AlfaPresentationObject
    {
        /// <summary>
        /// How an export cuts the scrollable content into pages of whole cells. Every slice shows
        /// SliceContentCols x SliceContentRows cells (ContentPageWidth x ContentPageHeight pixels);
        /// the whole content is ContentCols x ContentRows cells of CellSize. The fixed areas are
        /// repeated on every slice.
        /// </summary>
        public class GanttExportSlicing
        {
            public int HorSlicesCount { get; set; } = 1;
            public int VertSlicesCount { get; set; } = 1;
            public int ContentPageWidth { get; set; }
            public int ContentPageHeight { get; set; }
            public int SliceContentCols { get; set; }
            public int SliceContentRows { get; set; }
            public int ContentCols { get; set; }
            public int ContentRows { get; set; }
            public Size CellSize { get; set; }
        }

        /// <summary>Unscaled sizes in pixels (multiplied by the zoom factor in the layout).</summary>
        public const int DefaultCellHeight = 20;
        public const int DefaultTreeBoxSize = 16;
        public const int DefaultTreeBoxOffset = 2;

        private AlfaGanttDiagram ganttDiagram;
        private AlfaDataSet dataSet;
        private int xScroll;
        private int yScroll;
        private bool bLayoutCreated;

        private Size realCellSize = new Size(20, DefaultCellHeight);
        private int cellHeight = DefaultCellHeight;
        private Size realSize = Size.Empty;
        private int fixedWidth;
        private int fixedHeight;
        private int rowCaptionWidth;
        private int dsWidth;
        private int treeLevel;
        private int contentCols;
        private int contentRows;
        private double pixelsInTick;
        private long[] unitStarts = new long[0];
        private AlfaDataSetColInfoArray endColumns;
        private readonly Dictionary<int, int> columnsWidth = new Dictionary<int, int>();
        private GanttLabeling labelling = new GanttLabeling();
        private Font baseFont;
        private Font defZoomedFont;
        private float defZoomedFontFactor = -1;

        private AlfaGanttItemBase selectedItem;

        public AlfaPresentationGanttDiagram(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
        }

        #region Data
        public AlfaGanttDiagram GanttDiagram
        {
            get { return ganttDiagram; }
            set
            {
                ganttDiagram = value;
                selectedItem = null;
                bLayoutCreated = false;
            }
        }

        /// <summary>
        /// The data set whose rows the diagram rows point to (AlfaGanttDiagramRow.DSRowIndex); its
        /// end columns are shown between the row captions and the time grid.
        /// </summary>
        public AlfaDataSet DataSet
        {
            get { return dataSet; }
            set
            {
                dataSet = value;
                bLayoutCreated = false;
            }
        }

        public AlfaGanttTimeUnit TimeUnit
        {
            get
            {
                AlfaGanttTimeUnit unit = ganttDiagram != null ? ganttDiagram.TimeUnit : AlfaGanttTimeUnit.Month;
                return unit == AlfaGanttTimeUnit.Unknown ? AlfaGanttTimeUnit.Month : unit;
            }
        }

        public AlfaGanttStyle GanttStyle
        {
            get { return ganttDiagram != null ? ganttDiagram.GanttStyle : default(AlfaGanttStyle); }
        }

        /// <summary>
        /// Number of tree levels shown in the admin area (0 without a hierarchy).
        /// </summary>
        public int TreeLevel
        {
            get { return treeLevel; }
        }

        public bool UseFiscalYearCalendarInGantt { get; set; }

        /// <summary>
        /// The solution option GanttTodayScroll: the diagram opens scrolled to today.
        /// </summary>
        public bool ComputeTodayScroll { get; set; }

        /// <summary>
        /// Added to a calendar date to get the date in the fiscal calendar (its year and quarter).
        /// </summary>
        public TimeSpan FiscalYearDateOffset { get; set; } = TimeSpan.Zero;

        /// <summary>Put before the year numbers when the fiscal calendar is used.</summary>
        public string YearPrefix { get; set; } = Tr.Translate("FY");

        /// <summary>Background of the diagram images.</summary>
        public Color BColor { get; set; } = Color.White;

        /// <summary>
        /// Gets the diagram from the handlers, then lays it out, which also numbers its rows,
        /// items and connections: the client addresses them by these ids.
        /// </summary>
        public override bool GetObjectData()
        {
            bool bRes = base.GetObjectData();
            if (ganttDiagram != null)
            {   CreateLayout();
            }
            return bRes;
        }

        /// <summary>
        /// The diagram is empty without rows.
        /// </summary>
        public override bool IsEmpty()
        {
            return ganttDiagram == null || ganttDiagram.Rows.Count == 0;
        }

        /// <summary>
        /// An enterprise milestone row is a top-level row that stands for no object and holds only
        /// milestones; it spans the whole caption area.
        /// </summary>
        public bool IsEnterpriseMilestoneRow(AlfaGanttDiagramRow aRow)
        {
            if (aRow == null || aRow.Level != 0 || aRow.Rows.Count > 0)
            {   return false;
            }
            if (aRow.RefImage != null && !AlfaReference.IsNullOrEmpty(aRow.RefImage.Reference))
            {   return false;
            }
            for (int i = 0; i < aRow.Items.Count; i++)
            {
                AlfaGanttItemType type = aRow.Items[i].ItemType;
                if (type != AlfaGanttItemType.Milestone && type != AlfaGanttItemType.IconLine)
                {   return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Number of leaf rows a row spans (1 for a row without children).
        /// </summary>
        public int CalcRowSpan(AlfaGanttDiagramRow aRow)
        {
            if (aRow.Rows.Count == 0)
            {   return 1;
            }
            int result = 0;
            for (int i = 0; i < aRow.Rows.Count; i++)
            {   result += CalcRowSpan(aRow.Rows[i]);
            }
            return result;
        }
        #endregion

        #region Data-set columns
        /// <summary>
        /// The end columns of the data set shown beside the row captions (null without a data set).
        /// </summary>
        public AlfaDataSetColInfoArray EndColumns
        {
            get
            {
                if (endColumns == null && dataSet != null)
                {   endColumns = dataSet.Info.GetEndColumns();
                }
                return endColumns;
            }
        }

        /// <summary>Zoomed width of all shown data-set columns.</summary>
        public int DSWidth
        {
            get { return dsWidth; }
        }

        /// <summary>
        /// Zoomed width of the end column; 0 for a hidden one.
        /// </summary>
        public int GetColumnPixelWidth(int anIndex)
        {
            AlfaDataSetColInfoArray cols = EndColumns;
            if (cols == null || anIndex < 0 || anIndex >= cols.Count)
            {   return 0;
            }
            AlfaDataSetColInfo col = cols[anIndex];
            if (!col.IsVisible)
            {   return 0;
            }
            int width = col.Width;
            if (width <= 0)
            {
                int charWidth = ganttDiagram != null ? ganttDiagram.DefCharWidth : 8;
                width = Math.Max(4, (col.ShowName ?? "").Length) * charWidth;
            }
            return GetZoomedValue(width);
        }

        public string GetColumnCaption(int anIndex)
        {
            AlfaDataSetColInfoArray cols = EndColumns;
            if (cols == null || anIndex < 0 || anIndex >= cols.Count)
            {   return "";
            }
            return cols[anIndex].ShowName;
        }

        /// <summary>
        /// Display information of a data-set cell; aCol is the index of the end column.
        /// </summary>
        public AlfaDataSetCellInfo GetCellInfo(int aRow, int aCol)
        {
            AlfaDataSetCellInfo info = dataSet != null ? dataSet.GetExtendedCellInfo(aRow, aCol) : null;
            return info ?? new AlfaDataSetCellInfo();
        }
        #endregion

        #region Fonts
        /// <summary>
        /// The unzoomed font of the view (in pixels), used where the diagram sets none; kept by
        /// the object.
        /// </summary>
        private Font BaseFont
        {
            get
            {
                if (baseFont == null)
                {   baseFont = ms.GuiScheme.ViewFont.CreateFont(GraphicsUnit.Pixel);
                }
                return baseFont;
            }
        }

        /// <summary>The unzoomed font of the level numbers in the admin area (not to be disposed).</summary>
        public Font TreeFont
        {
            get { return BaseFont; }
        }

        /// <summary>
        /// A new font (to be disposed by the caller) of aFont's family and style, sized by the zoom.
        /// </summary>
        public Font CreateZoomFont(Font aFont)
        {
            Font font = aFont ?? BaseFont;
            float factor = zoom.Factor > 0 ? zoom.Factor : 1.0f;
            return new Font(font.FontFamily, Math.Max(1.0f, font.Size * factor), font.Style, font.Unit);
        }

        public Font CreateCaptionFont()
        {
            return CreateZoomFont(ganttDiagram?.CaptionFont);
        }

        public Font CreateRowCaptionFont(AlfaGanttDiagramRow aRow)
        {
            return CreateZoomFont(aRow?.CaptionFont ?? ganttDiagram?.CaptionFont);
        }

        public Font CreateItemFont(AlfaGanttItem anItem)
        {
            return CreateZoomFont(anItem?.Font ?? ganttDiagram?.ItemFont);
        }

        /// <summary>
        /// The application font at the current zoom; kept by the object, not to be disposed.
        /// </summary>
        public Font DefZoomedFont
        {
            get
            {
                if (defZoomedFont == null || defZoomedFontFactor != zoom.Factor)
                {
                    defZoomedFont?.Dispose();
                    defZoomedFont = CreateZoomFont(null);
                    defZoomedFontFactor = zoom.Factor;
                }
                return defZoomedFont;
            }
        }

        /// <summary>Places the milestone labels of the current layout.</summary>
        public GanttLabeling GanttLabellingObj
        {
            get { return labelling; }
        }
        #endregion

        #region Zoom and scroll
        public override void SetZoomFactor(float aZoomFactor)
        {
            base.SetZoomFactor(aZoomFactor);
            if (zoom.ZoomTo(aZoomFactor))
            {   CreateLayout();
            }
        }

        public int GetZoomedValue(int aValue)
        {
            float factor = zoom.Factor > 0 ? zoom.Factor : 1.0f;
            return (int)Math.Round(aValue * factor);
        }

        /// <summary>Scroll position of the content in whole cells (columns).</summary>
        public int XScroll
        {
            get { return xScroll; }
        }

        /// <summary>Scroll position of the content in whole cells (rows).</summary>
        public int YScroll
        {
            get { return yScroll; }
        }

        /// <summary>
        /// Sets the scroll position in cells. The rectangles follow with the next CreateLayout, or
        /// with UpdateDiagramByScroll by the matching pixel offsets.
        /// </summary>
        public void SetScroll(int anXScroll, int anYScroll)
        {
            xScroll = Math.Max(0, anXScroll);
            yScroll = Math.Max(0, anYScroll);
        }

        /// <summary>
        /// Moves rows, items and connections by the given pixel offsets relative to their current
        /// place (rows keep their horizontal place).
        /// </summary>
        public void UpdateDiagramByScroll(int dx, int dy)
        {
            if (ganttDiagram == null)
            {   return;
            }
            Size offset = new Size(dx, dy);
            AlfaGanttDiagramRowArray rows = ganttDiagram.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaGanttDiagramRow row = rows[i];
                row.OffsetToScroll(offset);
                for (int j = 0; j < row.Items.Count; j++)
                {   row.Items[j].OffsetToScroll(offset);
                }
            }
            for (int i = 0; i < ganttDiagram.Connections.Count; i++)
            {   ganttDiagram.Connections[i].OffsetToScroll(offset);
            }
        }
        #endregion

        #region Layout
        /// <summary>Size of one grid cell at the current zoom.</summary>
        public Size RealCellSize
        {
            get { return realCellSize; }
        }

        /// <summary>
        /// Size of the whole diagram (fixed areas and all cells, unscrolled, admin area excluded)
        /// as computed by the last CreateLayout.
        /// </summary>
        public Size RealSize
        {
            get { return realSize; }
        }

        /// <summary>Width of the row captions and data-set columns.</summary>
        public int FixedWidth
        {
            get { return fixedWidth; }
        }

        /// <summary>Height of the time header.</summary>
        public int FixedHeight
        {
            get { return fixedHeight; }
        }

        /// <summary>Zoomed width of the row captions.</summary>
        public int RowCaptionWidth
        {
            get { return rowCaptionWidth; }
        }

        /// <summary>Unzoomed widths of the caption columns by tree level (stacked style).</summary>
        public Dictionary<int, int> ColumnsWidth
        {
            get { return columnsWidth; }
        }

        /// <summary>Unzoomed size of an expand/collapse box.</summary>
        public Size TreeBoxSize
        {
            get { return new Size(DefaultTreeBoxSize, DefaultTreeBoxSize); }
        }

        /// <summary>Unzoomed distance of the tree boxes from the left edge.</summary>
        public int TreeBoxOffset
        {
            get { return DefaultTreeBoxOffset; }
        }

        /// <summary>
        /// Unzoomed width of the admin area: one tree box per level plus the offsets on both
        /// sides; 0 without a tree.
        /// </summary>
        public int AdminAreaWidth
        {
            get { return treeLevel > 0 ? treeLevel * TreeBoxSize.Width + 2 * TreeBoxOffset : 0; }
        }

        /// <summary>
        /// Zoomed width of the admin area plus 2 pixels of margin, as added to the images that show
        /// the tree; 0 without a tree.
        /// </summary>
        public int GetRealAdminAreaWidth()
        {
            return AdminAreaWidth > 0 ? GetZoomedValue(AdminAreaWidth) + 2 : 0;
        }

        /// <summary>
        /// Width in pixels of one tick of time in the grid (the grid's width over its time span).
        /// </summary>
        public double PixelsInTick
        {
            get { return pixelsInTick; }
        }

        /// <summary>
        /// The first and last time unit of the grid: both are starts of a unit (in the fiscal
        /// calendar for years and quarters when it is used); the last one is the unit that holds
        /// the end of the diagram.
        /// </summary>
        public void GetLayoutDateRange(ref AlfaGanttDateTime aBegin, ref AlfaGanttDateTime anEnd)
        {
            DateTime begin, end;
            GetDataRange(out begin, out end);
            AlfaGanttTimeUnit unit = TimeUnit;
            DateTime first = AlignToUnit(begin, unit);
            DateTime last = AlignToUnit(end, unit);
            if (last < first)
            {   last = first;
            }
            aBegin = new AlfaGanttDateTime(first);
            anEnd = new AlfaGanttDateTime(last);
        }

        /// <summary>
        /// The diagram's begin and end; where they are not set, the dates of its items (and today
        /// when there are none).
        /// </summary>
        private void GetDataRange(out DateTime aBegin, out DateTime anEnd)
        {
            aBegin = ganttDiagram != null ? ganttDiagram.Begin : DateTime.MinValue;
            anEnd = ganttDiagram != null ? ganttDiagram.End : DateTime.MinValue;
            if (aBegin != DateTime.MinValue && anEnd != DateTime.MinValue && anEnd >= aBegin)
            {   return;
            }

            DateTime min = DateTime.MaxValue;
            DateTime max = DateTime.MinValue;
            if (ganttDiagram != null)
            {
                AlfaGanttDiagramRowArray rows = ganttDiagram.AllRows;
                for (int i = 0; i < rows.Count; i++)
                {
                    for (int j = 0; j < rows[i].Items.Count; j++)
                    {
                        AlfaGanttItem item = rows[i].Items[j];
                        if (item.Begin != DateTime.MinValue && item.Begin < min)
                        {   min = item.Begin;
                        }
                        if (item.End != DateTime.MinValue && item.End > max)
                        {   max = item.End;
                        }
                        if (item.Begin > max)
                        {   max = item.Begin;
                        }
                    }
                }
            }
            if (aBegin == DateTime.MinValue)
            {   aBegin = min != DateTime.MaxValue ? min : DateTime.Today;
            }
            if (anEnd == DateTime.MinValue || anEnd < aBegin)
            {   anEnd = max != DateTime.MinValue && max >= aBegin ? max : aBegin;
            }
        }

        private DateTime AlignToUnit(DateTime aDate, AlfaGanttTimeUnit anUnit)
        {
            DateTime d = aDate.Date;
            switch (anUnit)
            {
                case AlfaGanttTimeUnit.Year:
                    if (UseFiscalYearCalendarInGantt)
                    {
                        DateTime fiscal = d + FiscalYearDateOffset;
                        return new DateTime(fiscal.Year, 1, 1) - FiscalYearDateOffset;
                    }
                    return new DateTime(d.Year, 1, 1);
                case AlfaGanttTimeUnit.Quarter:
                    if (UseFiscalYearCalendarInGantt)
                    {
                        DateTime fiscal = d + FiscalYearDateOffset;
                        return new DateTime(fiscal.Year, (fiscal.Month - 1) / 3 * 3 + 1, 1) - FiscalYearDateOffset;
                    }
                    return new DateTime(d.Year, (d.Month - 1) / 3 * 3 + 1, 1);
                case AlfaGanttTimeUnit.Week:
                    int back = ((int)d.DayOfWeek + 6) % 7;
                    return d.AddDays(-back);
                case AlfaGanttTimeUnit.Day:
                    return d;
                default:
                    return new DateTime(d.Year, d.Month, 1);
            }
        }

        /// <summary>
        /// Number of header rows: years; then quarters, months or weeks; then days.
        /// </summary>
        private int HeaderRowCount
        {
            get
            {
                switch (TimeUnit)
                {
                    case AlfaGanttTimeUnit.Year:
                        return 1;
                    case AlfaGanttTimeUnit.Day:
                        return 3;
                    default:
                        return 2;
                }
            }
        }

        /// <summary>
        /// The rows that take a place of their own in the grid. In the stacked style only the
        /// leaves do; their ancestors are drawn beside them.
        /// </summary>
        private bool HasOwnSlot(AlfaGanttDiagramRow aRow)
        {
            return GanttStyle != AlfaGanttStyle.StackedFlowGantt || aRow.Rows.Count == 0;
        }

        /// <summary>
        /// Computes cell size, the time grid, the fixed areas and the rectangles of rows, items and
        /// connections at the current zoom and scroll position, and numbers the items.
        /// </summary>
        public void CreateLayout()
        {
            labelling = new GanttLabeling();
            endColumns = dataSet != null ? dataSet.Info.GetEndColumns() : null;

            int unitWidth = ganttDiagram != null ? ganttDiagram.GetPixelsInUnit() : 20;
            realCellSize = new Size(Math.Max(1, GetZoomedValue(unitWidth)), Math.Max(1, GetZoomedValue(cellHeight)));

            // Time grid: the start of every unit from the first one to the one after the last.
            AlfaGanttDateTime first = null, last = null;
            GetLayoutDateRange(ref first, ref last);
            AlfaGanttTimeUnit unit = TimeUnit;
            List<long> starts = new List<long>();
            DateTime dt = first.DateTime;
            while (dt <= last.DateTime)
            {
                starts.Add(dt.Ticks);
                dt = AlfaGanttDateTime.AddUnits(dt, 1, unit);
            }
            starts.Add(dt.Ticks);
            unitStarts = starts.ToArray();
            contentCols = unitStarts.Length - 1;
            long span = unitStarts[unitStarts.Length - 1] - unitStarts[0];
            pixelsInTick = span > 0 ? (double)contentCols * realCellSize.Width / span : 0;

            // Tree levels and caption widths.
            treeLevel = 0;
            if (ganttDiagram != null)
            {
                if (ganttDiagram.TreeLevel > 0)
                {   treeLevel = ganttDiagram.TreeLevel;
                }
                else
                {
                    bool bHierarchy = false;
                    for (int i = 0; i < ganttDiagram.Rows.Count && !bHierarchy; i++)
                    {   bHierarchy = ganttDiagram.Rows[i].Rows.Count > 0;
                    }
                    if (bHierarchy)
                    {   treeLevel = ganttDiagram.EnumerateLevels() + 1;
                    }
                }
            }

            int captionWidth = ganttDiagram != null ? ganttDiagram.CaptionWidth : 120;
            AlfaGanttDiagramRowArray rows = ganttDiagram != null ? ganttDiagram.Rows : new AlfaGanttDiagramRowArray();
            int maxLevel = Math.Max(0, treeLevel - 1);
            for (int i = 0; i < rows.Count; i++)
            {   maxLevel = Math.Max(maxLevel, rows[i].Level);
            }
            for (int level = 0; level <= maxLevel; level++)
            {
                if (!columnsWidth.ContainsKey(level))
                {   columnsWidth[level] = captionWidth;
                }
            }
            if (GanttStyle == AlfaGanttStyle.StackedFlowGantt)
            {
                rowCaptionWidth = 0;
                float factor = zoom.Factor > 0 ? zoom.Factor : 1.0f;
                for (int level = 0; level <= maxLevel; level++)
                {   rowCaptionWidth += (int)(columnsWidth[level] * factor);
                }
            }
            else
            {   rowCaptionWidth = GetZoomedValue(captionWidth);
            }

            dsWidth = 0;
            if (endColumns != null)
            {
                for (int i = 0; i < endColumns.Count; i++)
                {   dsWidth += GetColumnPixelWidth(i);
                }
            }

            fixedWidth = rowCaptionWidth + dsWidth;
            fixedHeight = HeaderRowCount * realCellSize.Height;

            // Rows and their items.
            int scrollX = xScroll * realCellSize.Width;
            int scrollY = yScroll * realCellSize.Height;
            int rowHeight = realCellSize.Height;
            int slot = 0;
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaGanttDiagramRow row = rows[i];
                if (!HasOwnSlot(row))
                {
                    row.Rectangle = Rectangle.Empty;
                    row.ClearVisuals();
                    continue;
                }
                int top = fixedHeight + slot * rowHeight - scrollY;
                row.Rectangle = new Rectangle(0, top, rowCaptionWidth, rowHeight);
                row.VisualRect = new Rectangle(0, top, fixedWidth + contentCols * realCellSize.Width, rowHeight);
                for (int j = 0; j < row.Items.Count; j++)
                {   LayoutItem(row.Items[j], top, rowHeight, scrollX);
                }
                slot++;
            }
            contentRows = slot;
            realSize = new Size(fixedWidth + contentCols * realCellSize.Width, fixedHeight + contentRows * rowHeight);

            labelling.staticFixedHight = fixedHeight;
            labelling.staticFixedWidth = fixedWidth;
            labelling.fixedHeight = fixedHeight;
            labelling.fixedWidth = fixedWidth;
            labelling.staticMSize = realSize;
            labelling.mSize = realSize;

            if (ganttDiagram != null)
            {
                ganttDiagram.SetItemsID();
                for (int i = 0; i < ganttDiagram.Connections.Count; i++)
                {   LayoutConnection(ganttDiagram.Connections[i]);
                }
                RestoreSelection();
            }
            bLayoutCreated = true;
        }

        /// <summary>
        /// Pixel position of a date in the time grid, relative to the start of the grid: the
        /// unit that holds it plus the part of that unit already passed. Dates outside the grid
        /// are put at its edges.
        /// </summary>
        private int DateToX(DateTime aDate)
        {
            if (unitStarts.Length < 2)
            {   return 0;
            }
            long ticks = aDate.Ticks;
            if (ticks <= unitStarts[0])
            {   return 0;
            }
            int lastIndex = unitStarts.Length - 1;
            if (ticks >= unitStarts[lastIndex])
            {   return lastIndex * realCellSize.Width;
            }
            int index = Array.BinarySearch(unitStarts, ticks);
            if (index < 0)
            {   index = ~index - 1;
            }
            long unitTicks = unitStarts[index + 1] - unitStarts[index];
            double part = unitTicks > 0 ? (double)(ticks - unitStarts[index]) / unitTicks : 0;
            return (int)Math.Round((index + part) * realCellSize.Width);
        }

        /// <summary>
        /// Rectangle is the item's time span over the whole row height; VisualRect is what is
        /// drawn: a bar inset from the row borders, or a square centred on the date for milestones
        /// and icon lines.
        /// </summary>
        private void LayoutItem(AlfaGanttItem anItem, int aTop, int aRowHeight, int aScrollX)
        {
            int left = fixedWidth - aScrollX;
            switch (anItem.ItemType)
            {
                case AlfaGanttItemType.Milestone:
                case AlfaGanttItemType.IconLine:
                {
                    int size = Math.Max(1, aRowHeight - 2 * Math.Max(1, aRowHeight / 5));
                    int x = left + DateToX(anItem.Begin);
                    anItem.Rectangle = new Rectangle(x - size / 2, aTop, size, aRowHeight);
                    anItem.VisualRect = new Rectangle(x - size / 2, aTop + (aRowHeight - size) / 2, size, size);
                    break;
                }
                default:
                {
                    int x1 = DateToX(anItem.Begin);
                    int x2 = DateToX(anItem.End);
                    if (x2 < x1)
                    {   x2 = x1;
                    }
                    int pad = Math.Max(1, aRowHeight / 5);
                    anItem.Rectangle = new Rectangle(left + x1, aTop, x2 - x1, aRowHeight);
                    anItem.VisualRect = new Rectangle(left + x1, aTop + pad, x2 - x1, Math.Max(1, aRowHeight - 2 * pad));
                    break;
                }
            }
        }

        /// <summary>
        /// A connection runs from the end of its source item to the start of its target item:
        /// right out of the source, down or up to the target's row, and into the target.
        /// </summary>
        private void LayoutConnection(AlfaGanttConnection aConnection)
        {
            Rectangle from = aConnection.FromItem != null ? aConnection.FromItem.VisualRect : Rectangle.Empty;
            Rectangle to = aConnection.ToItem != null ? aConnection.ToItem.VisualRect : Rectangle.Empty;
            if (from.IsEmpty || to.IsEmpty)
            {
                aConnection.Points = null;
                aConnection.Rectangle = Rectangle.Empty;
                aConnection.VisualRect = Rectangle.Empty;
                return;
            }
            int gap = Math.Max(2, GetZoomedValue(6));
            Point start = new Point(from.Right, from.Top + from.Height / 2);
            Point end = new Point(to.Left, to.Top + to.Height / 2);
            Point[] points;
            if (end.X - gap >= start.X + gap)
            {
                int midX = start.X + gap;
                points = new Point[] { start, new Point(midX, start.Y), new Point(midX, end.Y), end };
            }
            else
            {
                int midY = from.Top + from.Height / 2 < end.Y ? from.Bottom + (to.Top - from.Bottom) / 2 : from.Top - (from.Top - to.Bottom) / 2;
                points = new Point[]
                {
                    start,
                    new Point(start.X + gap, start.Y),
                    new Point(start.X + gap, midY),
                    new Point(end.X - gap, midY),
                    new Point(end.X - gap, end.Y),
                    end
                };
            }
            aConnection.Points = points;
            Rectangle bounds = aConnection.GetPointsRectangle();
            aConnection.Rectangle = bounds;
            aConnection.VisualRect = bounds;
        }
        #endregion

        #region Export
        /// <summary>
        /// Cuts the content of the laid-out diagram into pages of aClientSize (the fixed areas are
        /// on every page) by whole cells. With bFitToPage the whole diagram goes on one page, to
        /// be scaled down by the caller.
        /// </summary>
        public GanttExportSlicing CalculateExportSlicing(Size aClientSize, bool bFitToPage)
        {
            if (!bLayoutCreated)
            {   CreateLayout();
            }

            GanttExportSlicing slicing = new GanttExportSlicing();
            slicing.CellSize = realCellSize;
            slicing.ContentCols = contentCols;
            slicing.ContentRows = contentRows;

            if (bFitToPage)
            {
                slicing.SliceContentCols = Math.Max(1, contentCols);
                slicing.SliceContentRows = Math.Max(1, contentRows);
            }
            else
            {
                int pageWidth = aClientSize.Width - fixedWidth;
                int pageHeight = aClientSize.Height - fixedHeight;
                slicing.SliceContentCols = Math.Max(1, pageWidth / realCellSize.Width);
                slicing.SliceContentRows = Math.Max(1, pageHeight / realCellSize.Height);
            }
            slicing.ContentPageWidth = slicing.SliceContentCols * realCellSize.Width;
            slicing.ContentPageHeight = slicing.SliceContentRows * realCellSize.Height;
            slicing.HorSlicesCount = Math.Max(1, (contentCols + slicing.SliceContentCols - 1) / slicing.SliceContentCols);
            slicing.VertSlicesCount = Math.Max(1, (contentRows + slicing.SliceContentRows - 1) / slicing.SliceContentRows);
            return slicing;
        }
        #endregion

        #region Selection
        /// <summary>The selected row, item or connection (null when none).</summary>
        public AlfaGanttItemBase SelectedItem
        {
            get { return selectedItem; }
        }

        public bool IsRowSelected
        {
            get { return selectedItem is AlfaGanttDiagramRow; }
        }

        public bool IsItemSelected
        {
            get { return selectedItem is AlfaGanttItem; }
        }

        public override AlfaRefArray GetSelection()
        {
            AlfaRefArray sel = new AlfaRefArray();
            if (selectedItem != null && selectedItem.RefImage != null && !AlfaReference.IsNullOrEmpty(selectedItem.RefImage.Reference))
            {   sel.Add(selectedItem.RefImage.Reference);
            }
            return sel;
        }

        /// <summary>
        /// Selects the row, item or connection with the given id; an unknown id clears the
        /// selection.
        /// </summary>
        public void SetSelection(int anId)
        {
            selectedItem = ganttDiagram != null && anId >= 0 ? ganttDiagram.FindItemByID(anId) : null;
            if (ganttDiagram != null)
            {   ganttDiagram.SelectedItem = selectedItem != null ? anId.ToString(CultureInfo.InvariantCulture) : "";
            }
        }

        /// <summary>
        /// The selection made on the client: the event's result (or the "id" of its payload) is
        /// the id of the selected row or item. It is saved so that it survives the next rescan.
        /// </summary>
        public void CommitSelection(PresentationEvent e, AlfaPresentationManager manager)
        {
            string result = e?.Result;
            if (string.IsNullOrEmpty(result) && e?.EventPayload != null)
            {   result = (string)e.EventPayload["id"];
            }
            if (!int.TryParse(result, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
            {   id = -1;
            }
            SetSelection(id);
            SaveRunTimeSettings();
        }

        /// <summary>
        /// After a new layout the ids are renumbered: the selection is looked up again by the
        /// reference of the selected element, or by the id kept in the diagram.
        /// </summary>
        private void RestoreSelection()
        {
            if (selectedItem != null)
            {
                AlfaReference selRef = selectedItem.RefImage?.Reference;
                AlfaGanttItemBase found = null;
                if (!AlfaReference.IsNullOrEmpty(selRef))
                {   found = FindByReference(selRef, selectedItem is AlfaGanttDiagramRow);
                }
                selectedItem = found ?? (ContainsItem(selectedItem) ? selectedItem : null);
                ganttDiagram.SelectedItem = selectedItem != null ? selectedItem.ID.ToString(CultureInfo.InvariantCulture) : "";
            }
            else if (int.TryParse(ganttDiagram.SelectedItem, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
            {   selectedItem = ganttDiagram.FindItemByID(id);
            }
        }

        private bool ContainsItem(AlfaGanttItemBase anItem)
        {
            return anItem.ID >= 0 && ReferenceEquals(ganttDiagram.FindItemByID(anItem.ID), anItem);
        }

        private AlfaGanttItemBase FindByReference(AlfaReference aRef, bool bRow)
        {
            AlfaGanttDiagramRowArray rows = ganttDiagram.AllRows;
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaGanttDiagramRow row = rows[i];
                if (bRow)
                {
                    if (aRef.Equals(row.RefImage?.Reference))
                    {   return row;
                    }
                    continue;
                }
                for (int j = 0; j < row.Items.Count; j++)
                {
                    if (aRef.Equals(row.Items[j].RefImage?.Reference))
                    {   return row.Items[j];
                    }
                }
            }
            return null;
        }
        #endregion

        #region Client edits
        /// <summary>
        /// Takes over the dates of a bar moved or resized on the client. The payload holds the
        /// "id" of the item (or none: then all bars of the row that stands for aSender change) and
        /// its new "startdate"/"enddate" (also read as "startDate"/"endDate" or "start"/"end").
        /// Returns the changed items.
        /// </summary>
        public List<AlfaGanttItem> UpdateGanttRowData(AlfaReference aSender, JObject aData)
        {
            List<AlfaGanttItem> result = new List<AlfaGanttItem>();
            if (ganttDiagram == null || aData == null)
            {   return result;
            }

            DateTime? begin = ReadDate(aData, "startdate", "startDate", "start");
            DateTime? end = ReadDate(aData, "enddate", "endDate", "end");
            int? id = ReadInt(aData, "id");

            AlfaGanttDiagramRowArray rows = ganttDiagram.AllRows;
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaGanttDiagramRow row = rows[i];
                bool bRowMatches = aSender != null && aSender.Equals(row.RefImage?.Reference);
                for (int j = 0; j < row.Items.Count; j++)
                {
                    AlfaGanttItem item = row.Items[j];
                    bool bMatch = id.HasValue ? item.ID == id.Value || (bRowMatches && row.ID == id.Value)
                        : bRowMatches || aSender != null && aSender.Equals(item.RefImage?.Reference);
                    if (!bMatch || item.ItemType == AlfaGanttItemType.IconLine)
                    {   continue;
                    }
                    if (begin.HasValue)
                    {   item.Begin = begin.Value;
                    }
                    if (end.HasValue && item.ItemType != AlfaGanttItemType.Milestone)
                    {   item.End = end.Value;
                    }
                    item.CheckBeginEnd();
                    result.Add(item);
                }
            }
            if (result.Count > 0)
            {   CreateLayout();
            }
            return result;
        }

        /// <summary>
        /// Changes the type (and ends) of the dependency with the payload's "id". Returns null when
        /// there is no such dependency.
        /// </summary>
        public GanttEditTaskItemResponseModel UpdateDependencies(JObject aData)
        {
            AlfaGanttConnection conn = FindConnection(aData);
            if (conn == null)
            {   return null;
            }
            ApplyDependencyData(conn, aData);
            CreateLayout();
            return CreateDependencyResponse(conn);
        }

        /// <summary>
        /// Removes the dependency with the payload's "id".
        /// </summary>
        public void DeleteDependencies(JObject aData)
        {
            AlfaGanttConnection conn = FindConnection(aData);
            if (conn == null)
            {   return;
            }
            ganttDiagram.Connections.Remove(conn);
            if (ReferenceEquals(selectedItem, conn))
            {   selectedItem = null;
            }
            conn.Dispose();
            CreateLayout();
        }

        /// <summary>
        /// Adds a dependency between the items with the payload's "predecessorId" and
        /// "successorId". Returns null when one of them is missing.
        /// </summary>
        public GanttEditTaskItemResponseModel CreateDependencies(JObject aData)
        {
            if (ganttDiagram == null || aData == null)
            {   return null;
            }
            int? fromId = ReadInt(aData, "predecessorId");
            int? toId = ReadInt(aData, "successorId");
            AlfaGanttItem from = fromId.HasValue ? ganttDiagram.FindItemByID(fromId.Value) as AlfaGanttItem : null;
            AlfaGanttItem to = toId.HasValue ? ganttDiagram.FindItemByID(toId.Value) as AlfaGanttItem : null;
            if (from == null || to == null)
            {   return null;
            }
            AlfaGanttConnection conn = ganttDiagram.CreateConnection(from, to);
            conn.FromDate = from.End;
            conn.ToDate = to.Begin;
            ApplyDependencyData(conn, aData);
            CreateLayout();
            return CreateDependencyResponse(conn);
        }

        private AlfaGanttConnection FindConnection(JObject aData)
        {
            if (ganttDiagram == null || aData == null)
            {   return null;
            }
            int? id = ReadInt(aData, "id");
            string refStr = (string)aData["refStr"] ?? (string)aData["RefStr"];
            for (int i = 0; i < ganttDiagram.Connections.Count; i++)
            {
                AlfaGanttConnection conn = ganttDiagram.Connections[i];
                if (id.HasValue && conn.ID == id.Value)
                {   return conn;
                }
                if (!string.IsNullOrEmpty(refStr) && conn.RefImage != null && conn.RefImage.Reference.ToRefString() == refStr)
                {   return conn;
                }
            }
            return null;
        }

        /// <summary>
        /// The payload's "type" is the position of the dependency type in the ProjectDependencyType
        /// enumeration (as handed to the client); "typeName" may name it directly.
        /// </summary>
        private void ApplyDependencyData(AlfaGanttConnection aConnection, JObject aData)
        {
            string typeName = (string)aData["typeName"];
            int? typeId = ReadInt(aData, "type") ?? ReadInt(aData, "typeId");
            if (string.IsNullOrEmpty(typeName) && typeId.HasValue && typeId.Value >= 0)
            {
                AlfaDataSet types = ms.Context.CreateEnumDataSet("ProjectDependencyType", false, false);
                if (types != null && typeId.Value < types.Rows.Count)
                {   typeName = types.GetString(typeId.Value, "Name");
                }
            }
            if (!string.IsNullOrEmpty(typeName))
            {   aConnection.DependencyType = typeName;
            }
        }

        private static GanttEditTaskItemResponseModel CreateDependencyResponse(AlfaGanttConnection aConnection)
        {
            return new GanttEditTaskItemResponseModel
            {
                RefId = aConnection.RefImage != null ? aConnection.RefImage.Reference.ToRefString() : "",
                DependencyType = aConnection.DependencyType,
                Hint = aConnection.Hint,
                ID = aConnection.ID.ToString(CultureInfo.InvariantCulture)
            };
        }

        private static int? ReadInt(JObject aData, string aKey)
        {
            JToken token = aData[aKey];
            if (token == null || token.Type == JTokenType.Null)
            {   return null;
            }
            if (int.TryParse(token.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {   return value;
            }
            return null;
        }

        private static DateTime? ReadDate(JObject aData, params string[] aKeys)
        {
            foreach (string key in aKeys)
            {
                JToken token = aData[key];
                if (token == null || token.Type == JTokenType.Null)
                {   continue;
                }
                if (token.Type == JTokenType.Date)
                {   return token.Value<DateTime>();
                }
                if (DateTime.TryParse(token.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime value))
                {   return value;
                }
            }
            return null;
        }
        #endregion
    }
}
