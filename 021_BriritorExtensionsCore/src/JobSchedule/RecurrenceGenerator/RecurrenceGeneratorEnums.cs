/*
 * Holds the settings enums and the weekday struct for building recurrence patterns. Most enums
 * reserve -1 as NotSet and start real choices at 0, so a field left at its default of 0 holds a
 * real choice, such as OnEveryXDays, rather than NotSet; code must assign NotSet explicitly to
 * mark a setting as missing. The month enum instead runs 1 to 12, leaving 0 unnamed.
 */
namespace Briritor.Extensions.Core.JobSchedule.RecurrenceGenerator
{
    public enum DailyRegenType
    {
        NotSet = -1,
        OnEveryXDays=0,
        OnEveryWeekday=1,
    };

    public enum EndDateType
    {
        NotDefined=-1,
        NoEndDate=0,
        SpecificDate=1,
        NumberOfOccurrences=2,
    };

    public enum HourlyRegenType
    {
        NotSet=-1,
        OnEveryXHours=0,
    };

    public enum MonthlyRegenType
    {
        NotSet=-1,
        OnSpecificDayOfMonth=0,
        OnCustomDateFormat=1,
        AfterOccurrenceCompleted=2,
    };

    /// <summary>
    /// First to Fourth are 0 to 3, so adding 1 gives the ordinal; for example Third is 2, giving
    /// the third occurrence, while Last is a separate case at 4.
    /// </summary>
    public enum MonthlySpecificDatePartOne
    {
        NotSet=-1,
        First=0,
        Second=1,
        Third=2,
        Fourth=3,
        Last=4,
    };

    /// <summary>
    /// Sunday to Saturday are 3 to 9, so subtracting 3 gives System.DayOfWeek; for example
    /// Wednesday is 6, and 6 minus 3 is 3, which is DayOfWeek.Wednesday. Values 0 to 2 are the Day,
    /// Weekday and WeekendDay groupings.
    /// </summary>
    public enum MonthlySpecificDatePartTwo
    {
        NotSet=-1,
        Day = 0,
        Weekday = 1,
        WeekendDay = 2,
        Sunday = 3,
        Monday = 4,
        Tuesday = 5,
        Wednesday = 6,
        Thursday = 7,
        Friday = 8,
        Saturday = 9,
    };

    public enum PatternType
    {
        NotSet=-1,
        Absolute=0,
        Relative=1,
    };

    public enum RecurrenceType
    {
        NotSet=-1,
        Daily=0,
        Weekly=1,
        Monthly=2,
        Yearly=3,
        Once=4,
        Hourly=5,
    };

    /// <summary>
    /// A value type, so assigning it copies all seven flags; every flag starts false, so a fresh
    /// value selects no days.
    /// </summary>
    public struct SelectedDayOfWeekValues
    {
        public bool Sunday;
        public bool Monday;
        public bool Tuesday;
        public bool Wednesday;
        public bool Thursday;
        public bool Friday;
        public bool Saturday;
    }

    public enum WeeklyRegenType
    {
        NotSet=-1,
        OnEveryXWeeks=0,
    };

    public enum YearlyRegenType
    {
        NotSet = -1,
        OnSpecificDayOfYear=0,
        OnCustomDateFormat=1,
        AfterOccurrenceCompleted=2,
    };

    public enum YearlySpecificDatePartOne
    {
        NotSet=-1,
        First=0,
        Second=1,
        Third=2,
        Fourth=3,
        Last=4,
    };

    /// <summary>
    /// Months match calendar numbers 1 to 12, the same numbering as DateTime.Month, so a cast
    /// converts either way.
    /// </summary>
    public enum YearlySpecificDatePartThree
    {
        NotSet=-1,
        January=1,
        February=2,
        March=3,
        April=4,
        May=5,
        June=6,
        July=7,
        August=8,
        September=9,
        October=10,
        November=11,
        December=12,
    }
    /// <summary>
    /// Uses the same numbering as MonthlySpecificDatePartTwo, so the subtract-3 conversion to
    /// DayOfWeek applies here too.
    /// </summary>
    public enum YearlySpecificDatePartTwo
    {
        NotSet=-1,
        Day = 0,
        Weekday = 1,
        WeekendDay = 2,
        Sunday = 3,
        Monday = 4,
        Tuesday = 5,
        Wednesday = 6,
        Thursday = 7,
        Friday = 8,
        Saturday = 9,
    };

}
