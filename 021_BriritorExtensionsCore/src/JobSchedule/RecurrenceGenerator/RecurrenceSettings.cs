using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.JobSchedule.RecurrenceGenerator
{
    /// <summary>
    /// A series of run dates that starts at StartDate (its time of day is the time of every run) and
    /// ends after NumberOfOccurrences dates or at EndDate, as TypeOfEndDate says.
    /// </summary>
    public abstract class RecurrenceSettings
    {
        protected RecurrenceSettings(DateTime startDate)
        {
            StartDate = startDate;
        }

        public DateTime StartDate { get; private set; }

        public EndDateType TypeOfEndDate { get; set; } = EndDateType.NoEndDate;

        public int NumberOfOccurrences { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// The dates of the series in ascending order, none before StartDate, without end.
        /// </summary>
        protected abstract IEnumerable<DateTime> Dates();

        /// <summary>
        /// The first date of the series at or after aDate; DateTime.MinValue when the series has
        /// ended before it.
        /// </summary>
        public DateTime GetNextDate(DateTime aDate)
        {
            int count = 0;
            foreach (DateTime date in Dates())
            {
                count++;
                if (TypeOfEndDate == EndDateType.NumberOfOccurrences && count > NumberOfOccurrences)
                    break;
                if (TypeOfEndDate == EndDateType.SpecificDate && date > EndDate)
                    break;
                if (date >= aDate)
                    return date;
            }
            return DateTime.MinValue;
        }
    }
}
