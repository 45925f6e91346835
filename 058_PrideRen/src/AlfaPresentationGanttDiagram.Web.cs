using System;
using System.Globalization;

namespace PrideRen
{
    /// <summary>
    /// What the classic web client's Gantt control reads and calls: the layout sizes it writes into
    /// the page and the tree operations of its row and level events.
    /// </summary>
    public partial class AlfaPresentationGanttDiagram
    {
        /// <summary>Unzoomed width of the row captions (0 without a diagram: no caption column).</summary>
        public int CaptionWidth
        {
            get { return ganttDiagram != null ? ganttDiagram.CaptionWidth : 0; }
        }

        /// <summary>
        /// Height of one row at the current zoom; setting it gives the unzoomed row height the next
        /// layout uses (DefaultCellHeight until a handler sets one).
        /// </summary>
        public int RowHeight
        {
            get { return realCellSize.Height; }
            set { cellHeight = Math.Max(1, value); }
        }

        /// <summary>
        /// Width of the whole fixed area (row captions and data-set columns) as laid out; the client
        /// may narrow the fixed area to this width at most.
        /// </summary>
        public int MaxFixedWidth
        {
            get { return fixedWidth; }
        }

        /// <summary>
        /// Pixel offset of the diagram's current time from the start of the time grid; -1 when the
        /// current time lies outside the laid-out grid.
        /// </summary>
        public int LayoutTodayOffset
        {
            get
            {
                if (ganttDiagram == null || unitStarts.Length < 2)
                    return -1;
                long ticks = ganttDiagram.CurrentTime.Ticks;
                if (ticks < unitStarts[0] || ticks > unitStarts[unitStarts.Length - 1])
                    return -1;
                return DateToX(ganttDiagram.CurrentTime);
            }
        }

        /// <summary>
        /// Numbers the rows of the flat row list by their position, the index the row events send back.
        /// </summary>
        public void EnumerateAllRows()
        {
            if (ganttDiagram == null)
                return;
            for (int i = 0; i < ganttDiagram.Rows.Count; i++)
                ganttDiagram.Rows[i].Index = i;
        }

        /// <summary>Expands or collapses the row at the given position of the flat row list.</summary>
        public void OnToggleGanttRow(int aRow)
        {
            if (ganttDiagram != null)
                ganttDiagram.ToggleRow(aRow);
        }

        /// <summary>
        /// Shows the tree down to the given level: every row above that level is expanded, all others
        /// collapsed (level 0 shows the top-level rows only).
        /// </summary>
        public void SetExpandLevel(int aLevel)
        {
            if (ganttDiagram == null)
                return;
            ganttDiagram.CollapseAllRows();
            bool bContinue;
            do
            {
                bContinue = false;
                for (int i = ganttDiagram.Rows.Count - 1; i >= 0; i--)
                {
                    AlfaGanttDiagramRow row = ganttDiagram.Rows[i];
                    if (row.Level < aLevel && row.HasChildren && !row.IsExpanded)
                    {
                        ganttDiagram.ExpandRow(i);
                        bContinue = true;
                        break;
                    }
                }
            } while (bContinue);
        }

        /// <summary>Selects the row or item with the given id (as the page writes it); another text clears the selection.</summary>
        public void SetSelection(string anId)
        {
            int id;
            SetSelection(int.TryParse(anId, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? id : -1);
        }
    }
}
