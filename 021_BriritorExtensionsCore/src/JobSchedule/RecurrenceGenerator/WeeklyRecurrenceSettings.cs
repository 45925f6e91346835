/*
 * Produces the weekly series: GetValues stores the week interval and the selected days. Dates
 * walks one Sunday-based week at a time and returns the chosen days of each week in order, from
 * StartDate onward.
 */
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.JobSchedule.RecurrenceGenerator
{
    /// <summary>
    /// A run on the selected days of every x-th week (weeks start on Sunday), counted from the week
    /// of the start date; with no day selected, the start date's day.
    /// </summary>
    public class WeeklyRecurrenceSettings : RecurrenceSettings
    {
        private int _weeks = 1;
        private SelectedDayOfWeekValues _days;

        public WeeklyRecurrenceSettings(DateTime startDate) : base(startDate)
        {
        }

        public WeeklyRegenType RegenType { get; private set; } = WeeklyRegenType.OnEveryXWeeks;

        public void GetValues(int weeks, SelectedDayOfWeekValues selectedDays)
        {
            // An interval below 1 is taken as 1 week.
            _weeks = Math.Max(1, weeks);
            _days = selectedDays;
        }

        private bool IsSelected(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Sunday: return _days.Sunday;
                case DayOfWeek.Monday: return _days.Monday;
                case DayOfWeek.Tuesday: return _days.Tuesday;
                case DayOfWeek.Wednesday: return _days.Wednesday;
                case DayOfWeek.Thursday: return _days.Thursday;
                case DayOfWeek.Friday: return _days.Friday;
                default: return _days.Saturday;
            }
        }

        protected override IEnumerable<DateTime> Dates()
        {
            bool anyDay = _days.Sunday || _days.Monday || _days.Tuesday || _days.Wednesday
                || _days.Thursday || _days.Friday || _days.Saturday;
            // Steps back to the Sunday of the start week with the same time of day; a Wednesday
            // start (DayOfWeek 3) goes back 3 days.
            DateTime weekStart = StartDate.AddDays(-(int)StartDate.DayOfWeek);
            for (; ; weekStart = weekStart.AddDays(7 * _weeks))
            {
                for (int i = 0; i < 7; i++)
                {
                    DateTime date = weekStart.AddDays(i);
                    bool selected = anyDay ? IsSelected(date.DayOfWeek) : date.DayOfWeek == StartDate.DayOfWeek;
                    // Days of the first week that come before StartDate are skipped, so the first
                    // run may fall in a later week.
                    if (selected && date >= StartDate)
                        yield return date;
                }
            }
        }
    }
}
