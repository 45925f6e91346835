using System;
using Briritor.Extensions.Core.JobSchedule;
using Xunit;
using Recurrence = Briritor.Extensions.Core.JobSchedule.RecurrenceGenerator;

namespace Extensions.Tests
{
    /// <summary>
    /// 021: a daily schedule runs on the day interval the user stored.
    /// </summary>
    public class JSUtilityMendTests
    {
        [Fact]
        public void ADailyScheduleEveryThirdDaySkipsTheDaysBetween()
        {
            var pattern = new JSRecurrencePattern
            {
                StartDateTime = new DateTime(2026, 1, 5, 9, 0, 0),
                Range = new JSRange { Type = Recurrence.EndDateType.NoEndDate },
                Recurrence = new JSRecurrence { Type = Recurrence.RecurrenceType.Daily, Interval = 3 }
            };

            DateTime next = JSUtility.GetNextRunTime(null, null, pattern, new DateTime(2026, 1, 6, 10, 0, 0));

            Assert.Equal(new DateTime(2026, 1, 8, 9, 0, 0), next);
        }
    }
}
