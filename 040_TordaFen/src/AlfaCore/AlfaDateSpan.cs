/*
 * Holds a calendar span of years, months and days, with both end dates counted; the two dates may
 * be given in either order. GetEndDate reverses it, so a span from the 3rd to the 5th of one month
 * gives 3 days and 3rd+3−1 = 5th.
 */
using System;

namespace AlfaCore
{
	public class AlfaDateSpan
	{
		int years, months, days;
		object tag;

		public AlfaDateSpan( DateTime aDate1, DateTime aDate2 )
		{
			Set( aDate1, aDate2 );
		}
		void Set( DateTime aDate1, DateTime aDate2 )
		{
			DateTime d;
			if( aDate1 > aDate2 )
			{
				d = aDate1;
				aDate1 = aDate2;
				aDate2 = d;
			}
			aDate2.AddDays(1);
			if( aDate1.Year == aDate2.Year && aDate1.Month == aDate2.Month )
			{
				days = aDate2.Day - aDate1.Day;
				days++;
				return;
			}
			while( true )
			{
				if( aDate1.AddMonths(1) > aDate2 )
					break;
				aDate1 = aDate1.AddMonths(1);
				months++;
			}
			years = (int)Math.Floor( months * 1.0/12.0 );
			months -= years * 12;
			// Example: from Jan 10 to Mar 15, the month loop stops at Mar 10 with 2 months, and
			// this loop counts Mar 10 through Mar 15 as 6 days.
			while( aDate1 <= aDate2 )
			{
				days ++;
				aDate1 = aDate1.AddDays(1);
			}
		}

		public int Years
		{
			get { return years; }
		}

		public int Months
		{
			get { return months; }
		}

		public int Days
		{
			get { return days; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public void SetDuration( int aYears=0, int aMonths=0, int aDays=0 )
		{
			years = aYears;
			months = aMonths;
			days = aDays;
		}

		public DateTime GetEndDate( DateTime aStartDate )
		{
			DateTime res = aStartDate;
			res = res.AddYears( years );
			res = res.AddMonths( months );
			res = res.AddDays( days );
			res = res.AddDays(-1);
			return res;
		}
	}
}
