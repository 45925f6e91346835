/*
 * Wraps a DateTime for the gantt scale and exposes year, quarter, month, week and day numbers. Its
 * Add methods return a new instance and leave this one unchanged. AddUnits does the same step for
 * a plain DateTime, chosen by time unit.
 */
namespace PrideRen {
    using System;
 
    public class AlfaGanttDateTime {
        public AlfaGanttDateTime() : this(DateTime.Now) { }
        /// <summary>
        /// Whichever constructor runs overwrites this initial value.
        /// </summary>
        private DateTime dTime = DateTime.Now;

        public AlfaGanttDateTime(System.DateTime from) {
            // Rebuilding from Ticks keeps the instant but leaves Kind as Unspecified.
            dTime = new DateTime(from.Ticks);
        }

        public AlfaGanttDateTime(AlfaGanttDateTime dt) : this(dt.dTime) {}

        public AlfaGanttDateTime(int year, int month, int day) {
            dTime = new DateTime(year, month, day);
        }

        public AlfaGanttDateTime(long ticks) {
            dTime = new DateTime(ticks);
        }

        public DateTime DateTime { // read-write property
            get {
                return dTime;
            }
            set {
                dTime = value;
            }
        }

        public int Year { // read-only property
            get {
                return dTime.Year;
            }
        }

        public int Quarter { // read-only property
            get {
                // Maps months 1-3 to 1 up through months 10-12 to 4; for example, month 5 gives
                // (5+2)/3 = 2.
                return (dTime.Month + 2) / 3;
            }
        }

        public int Month { // read-only property
            get {
                return dTime.Month;
            }
        }

        public int Week { // read-only property
            get {
                // Counts seven-day blocks from the first day of the year, whatever weekday that
                // is: days 1-7 are week 1, day 8 is week 2, and day 365 is week 53.
                return (dTime.DayOfYear - 1) / 7 + 1;
            }
        }

        public int Day { // read-only property
            get {
                return dTime.Day;
            }
        }

        public DayOfWeek DayOfWeek { // read-only property
            get {
                return dTime.DayOfWeek;
            }
        }

        public long Ticks { // read-only property
            get {
                return dTime.Ticks;
            }
        }

        public AlfaGanttDateTime AddYears(int years) {
            DateTime result = new DateTime(dTime.Ticks);
            result = result.AddYears(years);
            return new AlfaGanttDateTime(result);
        }
        /// <summary>
        /// A quarter is three months; as with AddMonths, the day is clamped to the last day of a
        /// shorter target month.
        /// </summary>
        public AlfaGanttDateTime AddQuarters(int quarters) {
            DateTime result = new DateTime(dTime.Ticks);
            result = result.AddMonths(quarters * 3);
            return new AlfaGanttDateTime(result);
        }
        public AlfaGanttDateTime AddMonths(int months) {
            DateTime result = new DateTime(dTime.Ticks);
            result = result.AddMonths(months);
            return new AlfaGanttDateTime(result);
        }
        public AlfaGanttDateTime AddWeeks(int weeks) {
            DateTime result = new DateTime(dTime.Ticks);
            result = result.AddDays(weeks * 7);
            return new AlfaGanttDateTime(result);
        }
        public AlfaGanttDateTime AddDays(int days) {
            DateTime result = new DateTime(dTime.Ticks);
            result = result.AddDays(days);
            return new AlfaGanttDateTime(result);
        }
        /// <summary>
        /// Any unit not listed returns aDate unchanged.
        /// </summary>
        public static DateTime AddUnits(DateTime aDate,int aValue,AlfaGanttTimeUnit anUnit) {
            switch (anUnit) {
                case AlfaGanttTimeUnit.Day:
                    return aDate.AddDays(aValue);
                case AlfaGanttTimeUnit.Month:
                    return aDate.AddMonths(aValue);
                case AlfaGanttTimeUnit.Quarter:
                    return aDate.AddMonths(aValue * 3);
                case AlfaGanttTimeUnit.Week:
                    return aDate.AddDays(aValue * 7);
                case AlfaGanttTimeUnit.Year:
                    return aDate.AddYears(aValue);
                default:
                    return aDate;
            }
        }
    }


}
