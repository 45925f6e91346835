/*
 * Produces the monthly series: one of two GetValues overloads picks a fixed day of the month or a
 * relative day and sets RegenType. Dates steps from the first day of the start month by the month
 * interval and asks DateInMonth for each month's run date. It drops any date before StartDate, so
 * the first month can be skipped.
 */
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.JobSchedule.RecurrenceGenerator
{
    /// <summary>
    /// A run in every x-th month, counted from the month of the start date: on a day of the month
    /// (the month's last day where it is shorter), or on a relative day such as the second Monday,
    /// the last weekday or the first weekend day.
    /// </summary>
    public class MonthlyRecurrenceSettings : RecurrenceSettings
    {
        private int _months = 1;
        private int _dayOfMonth = 1;
        private MonthlySpecificDatePartOne _index = MonthlySpecificDatePartOne.NotSet;
        private MonthlySpecificDatePartTwo _day = MonthlySpecificDatePartTwo.NotSet;

        public MonthlyRecurrenceSettings(DateTime startDate) : base(startDate)
        {
        }

        public MonthlyRegenType RegenType { get; private set; } = MonthlyRegenType.OnSpecificDayOfMonth;

        public void GetValues(int dayOfMonth, int months)
        {
            // Both counts are held at 1 or more; a day beyond a month's length is trimmed later in
            // DateInMonth.
            _dayOfMonth = Math.Max(1, dayOfMonth);
            _months = Math.Max(1, months);
            RegenType = MonthlyRegenType.OnSpecificDayOfMonth;
        }

        public void GetValues(MonthlySpecificDatePartOne index, MonthlySpecificDatePartTwo day, int months)
        {
            _index = index;
            _day = day;
            _months = Math.Max(1, months);
            RegenType = MonthlyRegenType.OnCustomDateFormat;
        }

        private bool Matches(DateTime date)
        {
            switch (_day)
            {
                case MonthlySpecificDatePartTwo.NotSet:
                case MonthlySpecificDatePartTwo.Day:
                    return true;
                case MonthlySpecificDatePartTwo.Weekday:
                    return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
                case MonthlySpecificDatePartTwo.WeekendDay:
                    return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
                default:
                    // For a single named day, the member's distance from Sunday in the enum is
                    // compared with the DayOfWeek number, Sunday being 0.
                    return (int)date.DayOfWeek == (int)_day - (int)MonthlySpecificDatePartTwo.Sunday;
            }
        }

        private DateTime DateInMonth(DateTime monthStart)
        {
            int daysInMonth = DateTime.DaysInMonth(monthStart.Year, monthStart.Month);
            if (RegenType == MonthlyRegenType.OnSpecificDayOfMonth)
                return monthStart.AddDays(Math.Min(_dayOfMonth, daysInMonth) - 1);

            // The relative case lists every matching day of the month in order and then picks one
            // by position.
            List<DateTime> matching = new List<DateTime>();
            for (int i = 0; i < daysInMonth; i++)
            {
                DateTime date = monthStart.AddDays(i);
                if (Matches(date))
                    matching.Add(date);
            }
            if (_index == MonthlySpecificDatePartOne.Last)
                return matching[matching.Count - 1];
            // The index's numeric value is the position, held between 0 and the last match, so an
            // index past the matches gives the last one.
            return matching[Math.Min(Math.Max(0, (int)_index), matching.Count - 1)];
        }

        protected override IEnumerable<DateTime> Dates()
        {
            // Moves back to the first day of the start month but keeps the start time, so every
            // run carries StartDate's time of day.
            DateTime monthStart = StartDate.Date.AddDays(1 - StartDate.Day).Add(StartDate.TimeOfDay);
            for (; ; monthStart = monthStart.AddMonths(_months))
            {
                DateTime date = DateInMonth(monthStart);
                if (date >= StartDate)
                    yield return date;
            }
        }
    }
}
