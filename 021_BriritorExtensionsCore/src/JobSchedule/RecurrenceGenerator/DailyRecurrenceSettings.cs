/*
 * Produces the daily series: GetValues picks every x-th day or every weekday, and Dates walks
 * forward from StartDate without end, leaving the end of the series to GetNextDate.
 */
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.JobSchedule.RecurrenceGenerator
{
    /// <summary>
    /// A run every x days, or on every weekday (Monday to Friday), from the start date.
    /// </summary>
    public class DailyRecurrenceSettings : RecurrenceSettings
    {
        private int _days = 1;

        public DailyRecurrenceSettings(DateTime startDate) : base(startDate)
        {
        }

        public DailyRegenType RegenType { get; private set; } = DailyRegenType.OnEveryXDays;

        public void GetValues(int days, DailyRegenType regenType)
        {
            // Below 1 the step is taken as 1, so 0 or a negative count still moves forward one
            // day.
            _days = Math.Max(1, days);
            RegenType = regenType;
        }

        protected override IEnumerable<DateTime> Dates()
        {
            if (RegenType == DailyRegenType.OnEveryWeekday)
            {
                // Weekday mode never leaves this loop; the interval is ignored and Saturdays and
                // Sundays are skipped.
                for (DateTime date = StartDate; ; date = date.AddDays(1))
                {
                    if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                        yield return date;
                }
            }
            for (DateTime date = StartDate; ; date = date.AddDays(_days))
                yield return date;
        }
    }
}
