/*
 * Date helpers: tests for interval overlap and membership, Min and Max that treat
 * DateTime.MinValue as an unset date, and builders of SQL interval conditions whose dates are
 * formatted by the context. DateTimePeriod wraps a start and an end for the same SQL helper.
 */
namespace ITPlanSolution
{
    using System;
    
    using AlfaCore;
    
    public class DateTimeUtil
    {
	    /// <summary>
	    /// Both ranges are treated as half-open [start, end). For example, [1,5) and [3,8) overlap
	    /// because anEnd1 = 5 lies in (3,8], while [1,5) and [5,8) only touch and give false.
	    /// </summary>
	    public static bool HasIntersection(DateTime aStart1, DateTime anEnd1, DateTime aStart2, DateTime anEnd2)
	    {
		    if( aStart1 >= aStart2 && aStart1 < anEnd2 )
			    return true;
		    if( anEnd1 > aStart2 && anEnd1 <= anEnd2 )
			    return true;
		    if( aStart2 >= aStart1 && aStart2 < anEnd1 )
			    return true;
		    if( anEnd2 > aStart1 && anEnd2 <= anEnd1 )
			    return true;
		    return false;
	    }
        
        public static bool IsInInterval(DateTime aVal, DateTime aStart, DateTime anEnd)
		{
			if (aVal >= aStart && aVal <= anEnd)
				return true;

			return false;
		}
	    
	    public static DateTime Min(DateTime aDate1, DateTime aDate2)
	    {
	        // DateTime.MinValue counts as no date: Min(MinValue, d) returns d, and only two unset
	        // dates give MinValue.
	        if( aDate1 == DateTime.MinValue && aDate2 == DateTime.MinValue )
	            return aDate1;
	        if( aDate1 == DateTime.MinValue && aDate2 != DateTime.MinValue )
	            return aDate2;
	        if( aDate1 != DateTime.MinValue && aDate2 == DateTime.MinValue )
	            return aDate1; 
	        if(aDate1 < aDate2)
	            return aDate1;
	        return aDate2;
	    }

	    public static DateTime Max(DateTime aDate1, DateTime aDate2)
	    {
	        if( aDate1 == DateTime.MinValue && aDate2 == DateTime.MinValue )
	            return aDate1;
	        if( aDate1 == DateTime.MinValue && aDate2 != DateTime.MinValue )
	            return aDate2;
	        if( aDate1 != DateTime.MinValue && aDate2 == DateTime.MinValue )
	            return aDate1; 
	        if(aDate1 > aDate2)
	            return aDate1;
	        return aDate2;
	    }

	    public static string GetIsInIntervalSql(IAlfaContext aCntx, string aPropName, DateTime aStart, DateTime anEnd)
	    {
	        // Both bounds are inclusive, and each date is placed in single quotes after the
	        // context formats it.
	        return aPropName + " >= '" + aCntx.GetDateSqlString(aStart)+ "' "+ aPropName+" <= '" + aCntx.GetDateSqlString(anEnd) + "'";
	    }
	    
	    public static string GetIntervalSql(IAlfaContext aCntx, string begPropName, string endPropName, DateTime aVal)
	    {
			string val = aCntx.GetDateSqlString(aVal);
			// Matches rows whose begin property is at or before aVal and whose end property is at
			// or after it.
			return begPropName + " <= '" + val + "' " + endPropName + " >= '" + val + "'";
		}
    }

    public class DateTimePeriod
    {
        /// <summary>
        /// Both fields default to the clock reading at construction, so a period built without
        /// arguments spans almost no time.
        /// </summary>
        public DateTime Start = DateTime.Now;
        public DateTime End = DateTime.Now;
        
        public DateTimePeriod()
        {
        }

        public DateTimePeriod(DateTime aStart, DateTime anEnd)
        {
            Start = aStart;
            End = anEnd;
        }
        
        public string GetIsInIntervalSql(IAlfaContext aCntx, string aPropName)
	    {
	        return DateTimeUtil.GetIsInIntervalSql(aCntx, aPropName, Start, End);
	    }
    }
}
