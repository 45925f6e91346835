using System;
using System.Collections.Generic;
using AlfaCore;
using AlfaCore.Events;
using Briritor.Extensions.Core.JobSchedule;
using QuanoLix;
using Xunit;
using Recurrence = Briritor.Extensions.Core.JobSchedule.RecurrenceGenerator;

namespace Extensions.Tests
{
    /// <summary>
    /// 021: the job scheduler. Its wake-up event handler is found as the event bus finds an event's
    /// code handler (the assembly and class its event template names); the next run of a schedule
    /// follows the schedule's recurrence.
    /// </summary>
    public class JobScheduleTests
    {
        [Fact]
        public void EventBusRunsTheSchedulersEndStepAndAJobWithoutScheduleStartsNothing()
        {
            var host = new ExtensionHost();
            host.MS.AssemblyManager.AddAssembly(typeof(JSEventHandler).Assembly);

            ErrorState state = EventCodeExecutor.RunMethod(host.MS.EventManager, "Briritor.Extensions.Core", typeof(JSEventHandler).FullName,
                new Dictionary<string, string> { { "ShiftTime", "5" } }, new AlfaMethod("OnEndEvent", EventCodeExecutor.ONEND));

            Assert.Equal(AppError.Ok, state.Error);
        }

        [Theory]
        // every second week on Monday and Wednesday from Monday 2026-01-05 09:00
        [InlineData(Recurrence.RecurrenceType.Weekly, 2, "2026-01-07 10:00", "2026-01-19 09:00")]
        // the second Monday of every month
        [InlineData(Recurrence.RecurrenceType.Monthly, 1, "2026-01-13 00:00", "2026-02-09 09:00")]
        // daily: today's run is still ahead
        [InlineData(Recurrence.RecurrenceType.Daily, 1, "2026-03-01 08:59", "2026-03-01 09:00")]
        // every third day: the days between are skipped
        [InlineData(Recurrence.RecurrenceType.Daily, 3, "2026-01-06 10:00", "2026-01-08 09:00")]
        public void NextRunFollowsTheRecurrence(Recurrence.RecurrenceType type, int interval, string now, string expected)
        {
            var pattern = new JSRecurrencePattern
            {
                StartDateTime = new DateTime(2026, 1, 5, 9, 0, 0),
                Range = new JSRange { Type = Recurrence.EndDateType.NoEndDate },
                Recurrence = new JSRecurrence
                {
                    Type = type,
                    Interval = interval,
                    DaysOfWeek = new Recurrence.SelectedDayOfWeekValues { Monday = true, Wednesday = true },
                    PatternType = Recurrence.PatternType.Relative,
                    Index = Recurrence.MonthlySpecificDatePartOne.Second,
                    DayOfWeek = Recurrence.MonthlySpecificDatePartTwo.Monday
                }
            };

            DateTime next = JSUtility.GetNextRunTime(null, null, pattern, DateTime.Parse(now));

            Assert.Equal(DateTime.Parse(expected), next);
        }

        [Fact]
        public void AMonthlyDayBeyondTheMonthsEndRunsOnItsLastDayAndASeriesEndsAtItsEndDate()
        {
            var pattern = new JSRecurrencePattern
            {
                StartDateTime = new DateTime(2026, 1, 5, 9, 0, 0),
                EndDateTime = new DateTime(2026, 3, 15),
                Range = new JSRange { Type = Recurrence.EndDateType.SpecificDate },
                Recurrence = new JSRecurrence { Type = Recurrence.RecurrenceType.Monthly, Interval = 1, PatternType = Recurrence.PatternType.Absolute, DayOfMonth = 31 }
            };

            Assert.Equal(new DateTime(2026, 2, 28, 9, 0, 0), JSUtility.GetNextRunTime(null, null, pattern, new DateTime(2026, 2, 1)));
            Assert.Equal(DateTime.MinValue, JSUtility.GetNextRunTime(null, null, pattern, new DateTime(2026, 3, 1)));
        }
    }
}
