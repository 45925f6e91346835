// Stand-in for Aspose.Tasks.Duration (paid licence, not to use): an amount of working time in a unit.
using System;

namespace Aspose.Tasks
{
    public struct Duration
    {
        private readonly double minutesPerDay;

        internal Duration(double value, TimeUnitType timeUnitType, double minutesPerDay)
        {
            Value = value;
            TimeUnitType = timeUnitType;
            this.minutesPerDay = minutesPerDay > 0 ? minutesPerDay : 480;
        }

        public double Value { get; }

        public TimeUnitType TimeUnitType { get; }

        /// <summary>The working time as a time span (a working day is MinutesPerDay minutes long).</summary>
        public TimeSpan TimeSpan
        {
            get
            {
                switch (TimeUnitType)
                {
                    case TimeUnitType.Minute:
                    case TimeUnitType.ElapsedMinute:
                        return TimeSpan.FromMinutes(Value);
                    case TimeUnitType.Hour:
                    case TimeUnitType.ElapsedHour:
                        return TimeSpan.FromHours(Value);
                    case TimeUnitType.Day:
                        return TimeSpan.FromMinutes(Value * minutesPerDay);
                    case TimeUnitType.ElapsedDay:
                        return TimeSpan.FromDays(Value);
                    case TimeUnitType.Week:
                        return TimeSpan.FromMinutes(Value * minutesPerDay * 5);
                    case TimeUnitType.ElapsedWeek:
                        return TimeSpan.FromDays(Value * 7);
                    default:
                        return TimeSpan.FromMinutes(Value * minutesPerDay * 20);
                }
            }
        }

        public double ToDouble() => Value;

        public override string ToString() => Value + " " + TimeUnitType;
    }
}
