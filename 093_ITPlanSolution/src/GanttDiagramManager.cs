/*
 * Reorders the rows of a Gantt diagram, at every nesting level, either by each row's earliest item
 * start or by caption. The static manager walks the row tree and picks one of two row comparers
 * for a non-generic Sort. Two further generic comparers order individual Gantt items by start and
 * then by image, or by image alone. Every comparer treats a null argument as smaller than any
 * non-null one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    public class GanttDiagramManager
    {
        /// <summary>
        /// Sorts the top-level rows first and then descends into each one, so every level of the
        /// tree ends up ordered by the same key.
        /// </summary>
        public static void SortSchedule(AlfaGanttDiagram aDiagram, bool bSortByDate)
        {
            SortSchedule(aDiagram.Rows, bSortByDate);
            for (int i = 0; i < aDiagram.Rows.Count; i++)
            {
                SortScheduleSubRows(aDiagram.Rows[i], bSortByDate);
            }
        }

        public static void SortScheduleSubRows(AlfaGanttDiagramRow aRow, bool bSortByDate)
        {
            // A leaf row stops the recursion. A single child needs no sort but is still descended
            // into, because its own children may need ordering.
            if (aRow.Rows == null || aRow.Rows.Count == 0) return;
            if (aRow.Rows.Count > 1)
            {
                SortSchedule(aRow.Rows, bSortByDate);
            }
            for (int i = 0; i < aRow.Rows.Count; i++)
            {
                SortScheduleSubRows(aRow.Rows[i], bSortByDate);
            }
        }

        /// <summary>
        /// A null row array is ignored. A fresh comparer is built for each array sorted.
        /// </summary>
        public static void SortSchedule(AlfaGanttDiagramRowArray rows, bool bSortByDate)
        {
            if (rows == null) return;
            IComparer comparer = null;
            if (bSortByDate)
            {
                comparer = new GanttDiagramDateComparer();
            }
            else
            {
                comparer = new GanttDiagramNameComparer();
            }
            rows.Sort(comparer);
        }
    }

    public class GanttDiagramDateComparer : IComparer
    {
        /// <summary>
        /// No constructor or member assigns this flag, so rows are always ordered ascending.
        /// </summary>
        private bool bDescending = false;

        public GanttDiagramDateComparer()
        {
        }

        public int Compare(object obj1, object obj2)
        {
            if (obj1 == obj2) return 0;
            AlfaGanttDiagramRow row1 = (AlfaGanttDiagramRow)obj1;
            AlfaGanttDiagramRow row2 = (AlfaGanttDiagramRow)obj2;
            // The casts run before these checks; a null argument sorts before any real row.
            if (row1 == null) return -1;
            if (row2 == null) return 1;
            DateTime dt1 = GetRowBegin(row1);
            DateTime dt2 = GetRowBegin(row2);
            if (bDescending)
            {
                if (dt1 < dt2) return 1;
                if (dt1 > dt2) return -1;
            }
            else
            {
                if (dt1 < dt2) return -1;
                if (dt1 > dt2) return 1;
            }
            // Rows with the same begin value are ordered by caption, keeping the sort
            // deterministic for rows that start together.
            if (bDescending)
            {
                return row2.Caption.CompareTo(row1.Caption);
            }
            return row1.Caption.CompareTo(row2.Caption);
        }

        /// <summary>
        /// Returns the earliest Begin among the row's items, ignoring DateTime.MinValue as unset.
        /// For items with begins of day 5, unset and day 2, the result is day 2. A row with no
        /// dated items yields MinValue, so it sorts before every dated row.
        /// </summary>
        private DateTime GetRowBegin(AlfaGanttDiagramRow row)
        {
            DateTime dt = DateTime.MinValue;
            AlfaGanttItem item = null;
            if (row.Items.Count > 0)
            {
                for (int i = 0; i < row.Items.Count; i++)
                {
                    item = row.Items[i];
                    if (item.Begin != DateTime.MinValue)
                    {
                        if (dt == DateTime.MinValue)
                        {
                            dt = item.Begin;
                        }
                        else
                        {
                            if (item.Begin < dt)
                            {
                                dt = item.Begin;
                            }
                        }
                    }
                }
            }
            return dt;
        }
    }

    public class GanttDiagramNameComparer : IComparer
    {
        /// <summary>
        /// Like the date comparer, nothing sets this flag, so captions always sort ascending.
        /// </summary>
        private bool bDescending = false;

        public GanttDiagramNameComparer()
        {
        }

        public int Compare(object obj1, object obj2)
        {
            if (obj1 == obj2) return 0;
            AlfaGanttDiagramRow row1 = (AlfaGanttDiagramRow)obj1;
            AlfaGanttDiagramRow row2 = (AlfaGanttDiagramRow)obj2;
            if (row1 == null) return -1;
            if (row2 == null) return 1;
            if (bDescending)
            {
                return row2.Caption.CompareTo(row1.Caption);
            }
            return row1.Caption.CompareTo(row2.Caption);
        }
    }

    /// <summary>
    /// Orders Gantt items by Begin, then by RefImage.Image when starts are equal. The optional
    /// constructor flag reverses both keys.
    /// </summary>
    public class GanttItemDateComparer : IComparer<AlfaGanttItem>
    {
        private bool bDescending = false;

        public GanttItemDateComparer()
        {
        }

        public GanttItemDateComparer(bool aDescending)
        {
            bDescending = aDescending;
        }

        public int Compare(AlfaGanttItem item1, AlfaGanttItem item2)
        {
            // The same reference, including two nulls, is equal; otherwise a null item sorts
            // first.
            if (item1 == item2) return 0;
            if (item1 == null) return -1;
            if (item2 == null) return 1;
            DateTime dt1 = item1.Begin;
            DateTime dt2 = item2.Begin;
            if (bDescending)
            {
                if (dt1 < dt2) return 1;
                if (dt1 > dt2) return -1;
            }
            else
            {
                if (dt1 < dt2) return -1;
                if (dt1 > dt2) return 1;
            }
            if (bDescending)
            {
                return item2.RefImage.Image.CompareTo(item1.RefImage.Image);
            }
            return item1.RefImage.Image.CompareTo(item2.RefImage.Image);
        }
    }

    /// <summary>
    /// Orders Gantt items by RefImage.Image only; pass true to the constructor for descending
    /// order.
    /// </summary>
    public class GanttItemImageComparer : IComparer<AlfaGanttItem>
    {
        private bool bDescending = false;

        public GanttItemImageComparer()
        {
        }

        public GanttItemImageComparer(bool aDescending)
        {
            bDescending = aDescending;
        }

        public int Compare(AlfaGanttItem item1, AlfaGanttItem item2)
        {
            if (item1 == item2) return 0;
            if (item1 == null) return -1;
            if (item2 == null) return 1;
            if (bDescending)
            {
                return item2.RefImage.Image.CompareTo(item1.RefImage.Image);
            }
            return item1.RefImage.Image.CompareTo(item2.RefImage.Image);
        }
    }

}
