/*
 * Produces an hourly series: Dates starts at StartDate and adds the interval in hours without end,
 * and the base class's GetNextDate ends the series.
 */
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.JobSchedule.RecurrenceGenerator
{
    /// <summary>
    /// A run every x hours from the start date.
    /// </summary>
    public class HourlyRecurrenceSettings : RecurrenceSettings
    {
        private int _hours = 1;

        public HourlyRecurrenceSettings(DateTime startDate) : base(startDate)
        {
        }

        public HourlyRegenType RegenType { get; private set; } = HourlyRegenType.OnEveryXHours;

        public void GetValues(int hours, HourlyRegenType regenType)
        {
            // Values below 1 become 1; for example 0 gives a run every hour.
            _hours = Math.Max(1, hours);
            RegenType = regenType;
        }

        protected override IEnumerable<DateTime> Dates()
        {
            for (DateTime date = StartDate; ; date = date.AddHours(_hours))
                yield return date;
        }
    }
}
