/*
 * Divides a date range into yearly, quarterly or monthly periods and maps between dates, period
 * indexes and period names. The constructor snaps the minimum to its period start and the maximum
 * to the start of the period after it, so both end periods count in StepCount. Instance methods
 * number periods from that snapped minimum, while static helpers do the calendar arithmetic for
 * any step string. Unknown step strings give MinValue period starts, empty names and a count of
 * one, while GetNext treats them as yearly.
 */
using System;

namespace ITPlanSolution
{
	public class TimeRangeCalculator
	{
		public static string							Yearly = "Yearly";
		public static string							Quarterly = "Quarterly";
		public static string							Monthly = "Monthly";

		private int										stepCount = 0;
		private string									step = Yearly;
		/// <summary>
		/// The constructor aligns both bounds to periods: minDate is the first period's start and
		/// maxDate is the start of the period after the last.
		/// </summary>
		private DateTime								minDate = DateTime.MinValue;
		private DateTime								maxDate = DateTime.MinValue;

		//------//
		// CTOR //
		//------//
		public TimeRangeCalculator(DateTime aMinDate, DateTime aMaxDate, string aStep)
		{
			minDate								= GetStepDate(aMinDate, aStep);
			maxDate								= GetNextStepDate(aMaxDate, aStep);
			step								= aStep;
			
			// Example: monthly from 15 Jan to 10 Mar gives minDate 1 Jan, maxDate 1 Apr and a
			// StepCount of 3.
			stepCount							= GetStepCount();
		}

		//----------//
		// METHODS //
		//----------//
		public int									StepCount
		{
			get { return stepCount; }
		}

		public string								Step
		{
			get { return step; }
			set
			{
				step							= value;
				// The bounds stay aligned to the step used in the constructor; only the count is
				// recomputed with the new step.
				stepCount						= GetStepCount();
			}
		}

		/// <summary>
		/// Returns the share of the range's whole days that falls in period stepIndex. Example:
		/// yearly, with a range from 1 Dec 2020 to 31 Jan 2021 (61 days), gives 30/61 for the 2021
		/// period and 31/61 for 2020.
		/// </summary>
		public double								GetDaysRatio(DateTime rangeStart, DateTime rangeEnd, int stepIndex)
		{
			DateTime								stepDate					= GetStepDate(stepIndex);
			DateTime								nextStepDate				= GetStepDate(stepIndex + 1);
			// When rangeStart equals rangeEnd this is zero, so the whole range counts for the period
			// holding rangeStart.
			double									rangeDiff					= rangeEnd.Subtract(rangeStart).Days;

			if (rangeDiff == 0)
				return (rangeStart >= stepDate && rangeStart < nextStepDate) ? 1.0 : 0.0;

			DateTime								start						= stepDate < rangeStart ? rangeStart : stepDate;
			DateTime								end							= nextStepDate > rangeEnd ? rangeEnd : nextStepDate;

			// If the period lies outside the range, end is before start and the ratio is negative.
			// The ratio is clamped to [0, 1].
			double									ddaa						= end.Subtract(start).Days / rangeDiff;
			
			if (ddaa > 1.0)
				ddaa									= 1.0;

			if (ddaa < 0.0)
				ddaa									= 0.0;

			return ddaa;
		}

		public DateTime								GetStepDate(DateTime aDate)
		{
			return GetStepDate(aDate, step);
		}

		/// <summary>
		/// Offset 0 is minDate's period; the offset is not limited to StepCount.
		/// </summary>
		public DateTime								GetStepDate(int offset)
		{
			return GetStepDate(minDate, offset, step);
		}

		public DateTime								GetNextStepDate(DateTime aDate)
		{
			return GetNextStepDate(aDate, step);
		}

		public string								GetStepName(DateTime aDate)
		{
			return GetStepName(aDate, step);
		}

		public int									GetStepCount()
		{
			return GetStepCount(minDate, maxDate, step);
		}

		public int									GetStepIndex(DateTime aDate)
		{
			DateTime								stepDate					= GetStepDate(aDate);
			// Counts whole periods from minDate to the date's period start. Example: quarterly
			// from 1 Jan 2021, a date of 15 May 2021 gives 1; dates before minDate or at or after
			// maxDate give -1.
			int										result						= GetStepCount(minDate, stepDate, step);

			if (result >= 0 && result < stepCount)
				return result;

			return -1;
		}

		public string								GetStepName(int stepIndex)
		{
			DateTime								stepDate					= GetStepDate(stepIndex);

			return GetStepName(stepDate);
		}

		public DateTime								GetStepDateFromName(string aStepName)
		{
			// Linear search over all periods; a name that matches none gives MinValue.
			int										stepCount					= GetStepCount();

			for(int i = 0; i < stepCount; i++)
			{
				if (GetStepName(i) == aStepName)
				{
					return GetStepDate(i);
				}
			}

			return DateTime.MinValue;
		}

		/// <summary>
		/// Sums the monthly values inside period stepIndex, with index 0 of monthlyValues being
		/// minDate's month. Example: quarterly from January, step 1 spans Apr to Jul and sums
		/// entries 3, 4 and 5.
		/// </summary>
		public double								GetValueForMonthlyRange(int stepIndex, double[] monthlyValues)
		{
			double									result						= 0.0;

			DateTime								stepDate					= GetStepDate(stepIndex);
			int										startIndex					= GetStepCount(minDate, stepDate, Monthly);

			// A period starting before minDate starts the sum at entry 0, and months beyond the
			// array's end are ignored.
			if (startIndex < 0) startIndex = 0;

			if (startIndex < monthlyValues.Length)
			{
				int										endIndex					= GetStepCount(minDate, GetNext(stepDate, step), Monthly);
				
				if (endIndex >= 0)
				{
					for(int index = startIndex; index < endIndex; index++)
					{
						if (index >= monthlyValues.Length)
							break;
					
						result							+= monthlyValues[index];
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gives the same half-open month range as GetValueForMonthlyRange, clamped at zero but not
		/// to any array length, and it always returns true.
		/// </summary>
		public bool									GetIndexesForMonthlyRange(int stepIndex, ref int startIndex, ref int nextIndex)
		{
			DateTime								stepDate					= GetStepDate(stepIndex);
			int										start						= GetStepCount(minDate, stepDate, Monthly);
			int										next						= GetStepCount(minDate, GetNext(stepDate, step), Monthly);

			if (start < 0) 
				start									= 0;
			
			if (next < 0)
				next									= 0;

			startIndex									= start;
			nextIndex									= next;

			return true;
		}

		//
		// STATIC METHODS
		//

		public static DateTime						GetStepDate(DateTime aDate, string step)
		{
			// Quarters start in January, April, July and October; example: 20 Aug snaps to 1 Jul.
			if (step == Yearly)
			{
				return new DateTime(aDate.Year, 1, 1);
			}
			if (step == Monthly)
			{
				return new DateTime(aDate.Year, aDate.Month, 1);
			}
			if (step == Quarterly)
			{
				if (aDate.Month < 4)
					return new DateTime(aDate.Year, 1, 1);
				else if (aDate.Month < 7)
					return new DateTime(aDate.Year, 4, 1);
				else if (aDate.Month < 10)
					return new DateTime(aDate.Year, 7, 1);
				else
					return new DateTime(aDate.Year, 10, 1);
			}

			return DateTime.MinValue;
		}

		public static DateTime						GetNextStepDate(DateTime aDate, string step)
		{
			return GetNext(GetStepDate(aDate, step), step);
		}

		public static DateTime						GetStepDate(DateTime aDate, int offset, string step)
		{
			DateTime								stepDate					= GetStepDate(aDate, step);

			// For an unknown step the offset is ignored and one year is added to the snapped date.
			if (step == Yearly)
				return stepDate.AddYears(offset);
			else if (step == Monthly)
				return stepDate.AddMonths(offset);
			else if (step == Quarterly)
				return stepDate.AddMonths(3 * offset);
			else
				return stepDate.AddYears(1);	
		}

		/// <summary>
		/// Example names: "2021" yearly, "2021/03" monthly and "2021/III" quarterly for an August
		/// date.
		/// </summary>
		public static string						GetStepName(DateTime aDate, string step)
		{
			if (step == Yearly)
				return aDate.Year.ToString();
			else if (step == Monthly)
				return aDate.Year.ToString() + "/" + aDate.Month.ToString("D2");
			else if (step == Quarterly)
				return aDate.Year.ToString() + "/" + (aDate.Month < 4 ? "I" : (aDate.Month < 7 ? "II" : (aDate.Month < 10 ? "III" : "IV")));
			
			return "";
		}

		public static DateTime						GetNext(DateTime aDate, string step)
		{
			if (step == Yearly)
				return aDate.AddYears(1);
			else if (step == Monthly)
				return aDate.AddMonths(1);	
			else if (step == Quarterly)
				return aDate.AddMonths(3);	
			else
				return aDate.AddYears(1);	
		}

		public static int							GetStepCount(DateTime aStartDate, DateTime anEndDate, string step)
		{
			DateTime								start						= GetStepDate(aStartDate, step);
			DateTime								end							= GetStepDate(anEndDate, step);
			
			// An end that is not already a period start is pushed to the next one, so a partial
			// last period counts. Example: monthly from 10 Jan to 1 Mar gives 2, and to 2 Mar
			// gives 3.
			if (anEndDate != end)
				end										= GetNext(end, step);

			if (step == Yearly)
			{
				return end.Year - start.Year;
			}
			if (step == Monthly)
			{
				int			startMonths					= start.Year * 12 + start.Month;
				int			endMonths					= end.Year * 12 + end.Month;
				
				return endMonths - startMonths;
			}
			if (step == Quarterly)
			{
				int			startMonths					= start.Year * 12 + start.Month;
				int			endMonths					= end.Year * 12 + end.Month;
				
				// Both ends are quarter starts, so the month difference is always a multiple of
				// three.
				return (endMonths - startMonths) / 3;
			}

			return 1;
		}
	};
};
