// Stand-in for the small enums of Aspose.Tasks (paid licence, not to use).
namespace Aspose.Tasks
{
    public enum TaskType
    {
        FixedUnits = 0,
        FixedDuration = 1,
        FixedWork = 2
    }

    public enum TimeUnitType
    {
        Minute = 3,
        ElapsedMinute = 4,
        Hour = 5,
        ElapsedHour = 6,
        Day = 7,
        ElapsedDay = 8,
        Week = 9,
        ElapsedWeek = 10,
        Month = 11,
        ElapsedMonth = 12,
        Percent = 19,
        ElapsedPercent = 20,
        Null = 21
    }

    public enum BaselineType
    {
        Baseline = 0,
        Baseline1 = 1,
        Baseline2 = 2,
        Baseline3 = 3,
        Baseline4 = 4,
        Baseline5 = 5,
        Baseline6 = 6,
        Baseline7 = 7,
        Baseline8 = 8,
        Baseline9 = 9,
        Baseline10 = 10
    }

    public enum CostAccrualType
    {
        Start = 1,
        Prorated = 2,
        End = 3
    }

    public enum CurrencySymbolPositionType
    {
        After = 0,
        Before = 1,
        AfterWithSpace = 2,
        BeforeWithSpace = 3
    }

    public enum DateFormat
    {
        DateDddMmDdYyHhMmAmPm = 0,
        DateDddMmDdYy = 1,
        DateMmDdYyyy = 2,
        DateMmDdYy = 3,
        DateDdMmmYyyy = 4
    }

    public enum DayType
    {
        Exception = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 3,
        Wednesday = 4,
        Thursday = 5,
        Friday = 6,
        Saturday = 7
    }

    public enum EarnedValueMethodType
    {
        PercentComplete = 0,
        PhysicalPercentComplete = 1
    }

    public enum Month
    {
        Undefined = -1,
        January = 0,
        February = 1,
        March = 2,
        April = 3,
        May = 4,
        June = 5,
        July = 6,
        August = 7,
        September = 8,
        October = 9,
        November = 10,
        December = 11
    }

    public enum TaskStartDateType
    {
        ProjectStartDate = 0,
        CurrentDate = 1
    }

    public enum CalculationMode
    {
        None = 0,
        Manual = 1,
        Automatic = 2
    }

    public enum CustomFieldType
    {
        Cost = 0,
        Date = 1,
        Duration = 2,
        Finish = 3,
        Flag = 4,
        Number = 5,
        Start = 6,
        Text = 7,
        OutlineCode = 8
    }

    public enum ViewScreen
    {
        Gantt = 1,
        NetworkDiagram = 2,
        TaskSheet = 5,
        ResourceSheet = 7
    }

    public enum ConstraintType
    {
        AsSoonAsPossible = 0,
        AsLateAsPossible = 1,
        MustStartOn = 2,
        MustFinishOn = 3,
        StartNoEarlierThan = 4,
        StartNoLaterThan = 5,
        FinishNoEarlierThan = 6,
        FinishNoLaterThan = 7
    }

    public enum RscKey
    {
        Uid = 0,
        Id = 1,
        Name = 2
    }

    public enum AsnKey
    {
        Uid = 0,
        Task = 1,
        Resource = 2,
        Units = 3
    }
}
