using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public partial class AlfaPresentationGanttDiagram
    {
        /// <summary>
        /// Limits the data-set columns shown beside the row captions to aMaxWidth unzoomed pixels
        /// in all: when their widths (a column without a width counts as its caption, at least 4
        /// characters) add up to more, each visible column is narrowed in proportion. A negative
        /// width or a data set without end columns changes nothing.
        /// </summary>
        public void ChangeDataSetWidth(int aMaxWidth)
        {
            AlfaDataSetColInfoArray cols = EndColumns;
            if (cols == null || aMaxWidth < 0)
            {   return;
            }
            int charWidth = ganttDiagram != null ? ganttDiagram.DefCharWidth : 8;
            int[] widths = new int[cols.Count];
            int total = 0;
            for (int i = 0; i < cols.Count; i++)
            {
                AlfaDataSetColInfo col = cols[i];
                if (!col.IsVisible)
                {   continue;
                }
                widths[i] = col.Width > 0 ? col.Width : Math.Max(4, (col.ShowName ?? "").Length) * charWidth;
                total += widths[i];
            }
            if (total <= aMaxWidth)
            {   return;
            }
            for (int i = 0; i < cols.Count; i++)
            {
                if (cols[i].IsVisible)
                {   cols[i].Width = Math.Max(1, (int)((long)widths[i] * aMaxWidth / total));
                }
            }
        }
    }
}
