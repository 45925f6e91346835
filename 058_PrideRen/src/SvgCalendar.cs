/*
 * Builds a calendar tree of years and months for a date range and writes it as SVG fragments for a
 * Gantt chart header. The constructor stores the range, widens it to whole months for the Day
 * unit, and calls CreateNodes. CreateNodes makes one SvgCalendarNode per year with month children,
 * then sizes the nodes from the bottom up. GetSvgText walks the sized tree twice: first it draws
 * the year band across the top, then the month band under it, with a day-pattern strip below each
 * month. Both passes advance x by each node's width.
 */
using System;
using System.Text;
using System.Drawing;
using System.Globalization;
using System.Threading;

namespace PrideRen
{
    public class SvgCalendar
    {
        /// <summary>
        /// DaySize.Width sets the width of one day in every node width. The heights of YearSize,
        /// MonthSize and DaySize set the three band heights in GetSvgText.
        /// </summary>
        public static Size DaySize = new Size(12, 14);
        public static Size MonthSize = new Size(12, 14);
        public static Size WeekSize = new Size(12, 14);
        public static Size QuoterSize = new Size(12, 14);
        public static Size YearSize = new Size(12, 14);

        DateTime start = DateTime.MinValue;
        DateTime end = DateTime.MinValue;
        AlfaGanttTimeUnit unit = AlfaGanttTimeUnit.Day;
        /// <summary>
        /// Holds one Year node for each calendar year of the range, in ascending order.
        /// </summary>
        SvgCalendarNodeArray nodes = new SvgCalendarNodeArray();
        /// <summary>
        /// For the Day unit the range is widened so every month is drawn whole. For example,
        /// 2023-03-15..2024-02-10 becomes 2023-03-01..2024-02-29. Other units keep the given dates.
        /// </summary>
        public SvgCalendar(DateTime aStart, DateTime anEnd, AlfaGanttTimeUnit aUnit)
        {
            start = aStart;
            end = anEnd;
            unit = aUnit;
            if (aUnit == AlfaGanttTimeUnit.Day)
            {
                start = new DateTime(start.Year, start.Month, 1);
                end = new DateTime(end.Year, end.Month, DateTime.DaysInMonth(end.Year, end.Month));
            }
            CreateNodes();
        }

        /// <summary>
        /// Setting Start or End does not rebuild Nodes, so call CreateNodes afterwards for a new
        /// range to take effect.
        /// </summary>
        public DateTime Start { get => start; set => start = value; }
        public DateTime End { get => end; set => end = value; }
        public AlfaGanttTimeUnit Unit { get => unit; }
        public SvgCalendarNodeArray Nodes { get => nodes; }

        public void CreateNodes()
        {
            // Clearing first lets CreateNodes be called again without duplicating years.
            nodes.Clear();
            int yearBegin = start.Year;
            int yearEnd = end.Year;
            for (int yearIndex = yearBegin; yearIndex <= yearEnd; yearIndex++)
            {
                SvgCalendarNode node = new SvgCalendarNode(yearIndex, AlfaGanttTimeUnit.Year);
                nodes.Add(node);
                // DaysInMonth(year, 1) is 31, so the default is January 31. CreateChildNodes uses
                // only its month and year, which gives month 1 unless start falls later in that
                // year.
                DateTime beginDate = new DateTime(yearIndex, 1, DateTime.DaysInMonth(yearIndex, 1));
                if (start > beginDate)
                    beginDate = start;
                DateTime endDate = new DateTime(yearIndex, 12, 31);
                // Clipping to end limits the last year. With the range above, 2023 gets months 3
                // to 12 and 2024 gets months 1 to 2.
                if (end < endDate)
                    endDate = end;
                node.CreateChildNodes(beginDate, endDate, AlfaGanttTimeUnit.Month);
            }
            // Sizing runs only after the whole tree exists, because each year's width is the sum
            // of its months' widths.
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].CreateRectangle();
            }
        }
        /// <summary>
        /// Month names use the thread culture captured at entry. Numbers go through ToString("F2")
        /// with the invariant culture.
        /// </summary>
        public string GetSvgText()
        {
            // Captured once, so every month label in this call uses the same culture.
            CultureInfo savedCulture = Thread.CurrentThread.CurrentCulture;
            CultureInfo invariant = CultureInfo.InvariantCulture;
            StringBuilder text = new StringBuilder();
            float x = 0;
            float y = 0;
            float x2 = 0;
            float y2 = 0;
            string tagText = "";
            // First pass: the year band runs from y 0 to YearSize.Height, with one cell per year
            // laid out left to right.
            for (int i = 0; i < nodes.Count; i++)
            {
                SvgCalendarNode node = nodes[i];
                tagText = string.Format(invariant, "<rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"none\" stroke-width=\"0\"/>", x.ToString("F2", invariant), "0.0", node.Rect.Width, YearSize.Height);
                text.AppendLine(tagText);
                // The label x is the cell centre shifted left by two day widths. For example, a
                // 365-day year at 12 per day is 4380 wide, so a label in the first cell starts at
                // 2190 - 24 = 2166.
                x2 = (float)(x + node.Rect.Width / 2.0 - DaySize.Width * 2);
                // 14 / 1.3 puts the text baseline at about 10.77, inside the 14-high band.
                y2 = (float)(YearSize.Height / 1.3);
                tagText = string.Format(invariant, "<text class=\"ct\" x=\"{0}\" y=\"{1}\">{2}</text>", x2.ToString("F2", invariant), y2.ToString("F2", invariant), node.Number);
                text.AppendLine(tagText);
                // The right divider sits half a unit inside the cell edge. The next line draws the
                // bottom border from x to that divider.
                x2 = x + node.Rect.Width - 0.5f;
                y = 0;
                y2 = y + YearSize.Height - 0.5f;
                tagText = string.Format(invariant, "<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" class=\"cl\"/>", x2.ToString("F2", invariant), y.ToString("F2", invariant), x2.ToString("F2", invariant), y2.ToString("F2", invariant));
                text.AppendLine(tagText);
                tagText = string.Format(invariant, "<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" class=\"cl\"/>", x.ToString("F2", invariant), y2.ToString("F2", invariant), x2.ToString("F2", invariant), y2.ToString("F2", invariant));
                text.AppendLine(tagText);

                // Cells are placed by accumulating widths, since every node Rect has X at 0.
                x += node.Rect.Width;
            }

            // The second pass restarts at x 0. Month cells line up under their year cell because a
            // year's width is the sum of its month widths.
            x = 0;
            y = 0;
            x2 = 0;
            y2 = 0;
            for (int yearIndex = 0; yearIndex < nodes.Count; yearIndex++)
            {
                SvgCalendarNode node = nodes[yearIndex];
                for (int monthIndex = 0; monthIndex < node.Nodes.Count; monthIndex++)
                {
                    SvgCalendarNode monthNode = node.Nodes[monthIndex];
                    y = YearSize.Height;
                    tagText = string.Format(invariant, "<rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"none\" stroke-width=\"0\"/>", x.ToString("F2", invariant), y.ToString("F2", invariant), monthNode.Rect.Width, MonthSize.Height);
                    text.AppendLine(tagText);
                    x2 = (float)(x + monthNode.Rect.Width / 2.0 - DaySize.Width * 2);
                    y += (float)(MonthSize.Height / 1.3);
                    // The label reads as month name plus year, e.g. "March 2023" under an English
                    // culture.
                    string monthText = savedCulture.DateTimeFormat.GetMonthName(monthNode.Number) + " " + node.Number.ToString();
                    tagText = string.Format(invariant, "<text class=\"ct\" x=\"{0}\" y=\"{1}\">{2}</text>", x2.ToString("F2", invariant), y.ToString("F2", invariant), monthText);
                    text.AppendLine(tagText);

                    x2 = x + monthNode.Rect.Width - 0.5f;
                    y = YearSize.Height;
                    y2 = y + MonthSize.Height - 0.5f;
                    tagText = string.Format(invariant, "<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" class=\"cl\"/>", x2.ToString("F2", invariant), y.ToString("F2", invariant), x2.ToString("F2", invariant), y2.ToString("F2", invariant));
                    text.AppendLine(tagText);
                    tagText = string.Format(invariant, "<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" class=\"cl\"/>", x.ToString("F2", invariant), y2.ToString("F2", invariant), x2.ToString("F2", invariant), y2.ToString("F2", invariant));
                    text.AppendLine(tagText);
                    // CreateChildNodes gives each Month node exactly one Day child, so index 0 is
                    // its only day node.
                    SvgCalendarNode dayNode = monthNode.Nodes[0];
                    // The day strip sits under both bands, starting at y YearSize.Height +
                    // MonthSize.Height.
                    y = YearSize.Height + MonthSize.Height;
                    int dayHeight = DaySize.Height;
                    // The fill id is built from the day count, e.g. a 30-day month gives
                    // "_30DaysPattern". This method writes no pattern definitions itself.
                    string pattern = "_" + dayNode.Length.ToString() + "DaysPattern";
                    tagText = string.Format(invariant, "<rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"url(#{4})\" stroke-width=\"0\"/>", x.ToString("F2", invariant), y.ToString("F2", invariant), dayNode.Rect.Width.ToString("F2", invariant), dayHeight.ToString("F2", invariant), pattern);
                    text.AppendLine(tagText);
                    x += monthNode.Rect.Width;
                }
            }
            return text.ToString();
        }

    }
}
