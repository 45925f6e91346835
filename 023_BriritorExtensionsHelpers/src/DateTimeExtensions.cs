using AlfaCore;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Helpers
{
	public static class DateTimeExtensions
	{
		public const string SqlDateFormat = "yyyy-MM-dd";

		/// <summary>
		/// inclusive start and exclusive end: if dateTotCheck is greater or equal to startDate and less than endDate it return true
		/// <code>
		/// gcc.Start.Date.IsInRange(request.StartDate, request.EndDate);
		/// this.UsageDate.IsInRange(fromDate, toDate);
		/// </code>
		/// </summary>
		/// <param name="dateToCheck"></param>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		public static bool IsInRange(this DateTime dateToCheck, DateTime startDate, DateTime endDate) {
			// Start is inclusive and end is exclusive, so dateToCheck equal to endDate returns
			// false.
			return dateToCheck >= startDate && dateToCheck < endDate;
		}

		/// <summary>
		/// Returns every calendar year touched from start to end inclusive, e.g.
		/// 2021-11-05..2023-02-01 gives 2021, 2022, 2023. Returns an empty list if either date is
		/// MinValue or start is after end.
		/// </summary>
		public static List<int> GetListOfYears(DateTime startDate, DateTime endDate) {
			List<int> arYears = new List<int>();

			if (startDate == DateTime.MinValue || endDate == DateTime.MinValue)
				return arYears;

			if (startDate > endDate)
				return arYears;

			arYears.Add(startDate.Year);
			while (startDate.Year < endDate.Year) {
				// AddYears may clamp Feb 29 to Feb 28; only the Year is read, so the result is
				// unaffected.
				startDate = startDate.AddYears(1);
				arYears.Add(startDate.Year);
			}

			return arYears;
		}

		public static DateTime GetDBTime(this IAlfaContext aCntx) {
			// The below function call will return DateTime type equivalent to Db NOW() default fuction.
			return AlfaSql.GetCurrentDbDateTime_AsDateTime(aCntx.ModelSource);
		}
		/// <summary>
		/// Returns a DateTime object with the same values, but with a modified Year.
		/// </summary>
		public static DateTime ChangeYear(this DateTime dt, int newYear) => dt.AddYears(newYear - dt.Year);
	}
}
