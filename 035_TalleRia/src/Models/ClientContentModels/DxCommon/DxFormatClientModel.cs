/*
 * Holds a number or date format for the client. Type names the kind of formatting and is meant to
 * be one of the FormatType constants, while Currency, Precision and the accounting-style property
 * refine it. The class only carries values; nothing here checks them or ties them together.
 */
namespace TalleRia.Models.ClientContentModels.DxCommon
{
    /// <summary>
    /// Specifies a number or date format
    /// </summary>
    public class DxFormatClientModel
    {
        /// <summary>
        /// Describes types of numbers or dates in formatting
        /// </summary>
        public static class FormatType
        {
            /// <summary>
            /// Each value is an exact, case-sensitive string such as "fixedPoint" or
            /// "shortDateShortTime", so changing its case or spelling changes what the client
            /// receives.
            /// </summary>
            public const string Billions = "billions";
            public const string Currency = "currency";
            public const string Day = "day";
            public const string Decimal = "decimal";
            public const string Exponential = "exponential";
            public const string FixedPoint = "fixedPoint";
            public const string LargeNumber = "largeNumber";
            public const string LongDate = "longDate";
            public const string LongTime = "longTime";
            public const string Millions = "millions";
            public const string Millisecond = "millisecond";
            public const string Month = "month";
            public const string MonthAndDay = "monthAndDay";
            public const string MonthAndYear = "monthAndYear";
            public const string Percent = "percent";
            public const string Quarter = "quarter";
            public const string QuarterAndYear = "quarterAndYear";
            public const string ShortDate = "shortDate";
            public const string ShortTime = "shortTime";
            public const string Thousands = "thousands";
            public const string Trillions = "trillions";
            public const string Year = "year";
            public const string DayOfWeek = "dayOfWeek";
            public const string Hour = "hour";
            public const string LongDateLongTime = "longDateLongTime";
            public const string Minute = "minute";
            public const string Second = "second";
            public const string ShortDateShortTime = "shortDateShortTime";
        }
        
        public string Currency { get; set; }
        /// <summary>
        /// Nullable, so an unset precision stays null and is kept apart from an explicit 0.
        /// </summary>
        public int? Precision { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// This is a string, not a bool, so it holds whatever text the caller sets; nothing here
        /// converts it.
        /// </summary>
        public string UseCurrencyAccountingStyle { get; set; }
    }
}
