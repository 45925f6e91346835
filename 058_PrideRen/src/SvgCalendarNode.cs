/*
 * Forms the tree behind SvgCalendar: a Year node holds Month nodes, and each Month node holds one
 * Day node whose Length is the month's day count. CreateChildNodes builds the children for a date
 * span. CreateRectangle then sizes from the bottom up: a Day node is DaySize.Width times its
 * Length, and each parent is the sum of its children. Every Rect keeps X and Y at 0, so positions
 * come from the caller adding up widths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PrideRen
{
    public class SvgCalendarNode
    {
        int number;
        /// <summary>
        /// Set only on Day nodes, to the number of days in the month.
        /// </summary>
        int length;
        /// <summary>
        /// Null until CreateChildNodes runs, so a Month or Year node needs that call before
        /// CreateRectangle.
        /// </summary>
        SvgCalendarNodeArray nodes;
        AlfaGanttTimeUnit unit = AlfaGanttTimeUnit.Year;
        Rectangle rect = Rectangle.Empty;
        public SvgCalendarNode(int aNumber, AlfaGanttTimeUnit aUnit)
        {
            number = aNumber;
            unit = aUnit;
        }

        public int Number { get => number; set => number = value; }
        public int Length { get => length; set => length = value; }
        public AlfaGanttTimeUnit Unit { get => unit; set => unit = value; }
        public SvgCalendarNodeArray Nodes { get => nodes; }
        public Rectangle Rect { get => rect; set => rect = value; }

        /// <summary>
        /// Replaces any existing children. The Month branch takes its year only from aStart, and
        /// anEnd contributes only its month. For example, March 1 to December 31 gives months 3 to
        /// 12.
        /// </summary>
        public void CreateChildNodes(DateTime aStart, DateTime anEnd, AlfaGanttTimeUnit aUnit)
        {
            nodes = new SvgCalendarNodeArray();
            if (aUnit == AlfaGanttTimeUnit.Day)
            {
                // The node is numbered by month, not day; Length carries the day count, e.g. 29
                // for February 2024.
                SvgCalendarNode node = new SvgCalendarNode(aStart.Month, AlfaGanttTimeUnit.Day);
                nodes.Add(node);
                node.length = DateTime.DaysInMonth(aStart.Year, aStart.Month);
            }
            else
            if (aUnit == AlfaGanttTimeUnit.Month)
            {
                int monthIndex = aStart.Month;
                int monthEnd = anEnd.Month;
                for (int i = monthIndex; i <= monthEnd; i++)
                {
                    SvgCalendarNode node = new SvgCalendarNode(i, AlfaGanttTimeUnit.Month);
                    nodes.Add(node);
                    DateTime beginMonthDate = new DateTime(aStart.Year, i, 1);
                    DateTime endMonthDate = new DateTime(aStart.Year, i, DateTime.DaysInMonth(beginMonthDate.Year, beginMonthDate.Month));
                    node.CreateChildNodes(beginMonthDate, endMonthDate, AlfaGanttTimeUnit.Day);
                }
            }
        }
        public void CreateRectangle()
        {
            switch (unit)
            {
                case AlfaGanttTimeUnit.Day:
                    {
                        // With the default DaySize, a 31-day month is 31 * 12 = 372 wide.
                        rect = new Rectangle(0, 0, SvgCalendar.DaySize.Width * length, SvgCalendar.DaySize.Height);
                        break;
                    }
                case AlfaGanttTimeUnit.Month:
                    {
                        // Each child is sized before being summed, so one call on a Year node
                        // sizes its whole subtree.
                        int sumWidth = 0;
                        for (int monthIndex = 0; monthIndex < nodes.Count; monthIndex++)
                        {
                            nodes[monthIndex].CreateRectangle();
                            sumWidth += nodes[monthIndex].rect.Width;
                        }
                        rect = new Rectangle(0, 0, sumWidth, SvgCalendar.DaySize.Height);
                        break;
                    }
                case AlfaGanttTimeUnit.Year:
                    {
                        int sumWidth = 0;
                        for (int monthIndex = 0; monthIndex < nodes.Count; monthIndex++)
                        {
                            nodes[monthIndex].CreateRectangle();
                            sumWidth += nodes[monthIndex].rect.Width;
                        }
                        rect = new Rectangle(0, 0, sumWidth, SvgCalendar.DaySize.Height);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// A named list type that adds nothing beyond List&lt;SvgCalendarNode&gt;.
    /// </summary>
    public class SvgCalendarNodeArray : List<SvgCalendarNode>
    {
        public SvgCalendarNodeArray() : base()
        {

        }
    }



}
