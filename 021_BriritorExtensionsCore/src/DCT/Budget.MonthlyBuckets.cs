using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briritor.Extensions.Core.DCT
{
    public partial class Budget
    {
        /// <summary>
        /// The twelve monthly buckets of a cash-out plan for the fiscal year that starts on the
        /// given month and day of that year: each key the bucket's start date as "yyyy-MM-dd" (the
        /// column name, parsed back into the cash-out value's Date on import), each value its
        /// caption "yyyy-MM" (as the cash-out manager writes months).
        /// </summary>
        public static Dictionary<string, string> GetMonthlyBucketProperties(int fiscalYear, int month, int day)
        {
            var buckets = new Dictionary<string, string>();
            DateTime start = new DateTime(fiscalYear, month, day);
            for (int i = 0; i < 12; i++)
            {
                DateTime bucket = start.AddMonths(i);
                buckets.Add(bucket.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), bucket.ToString("yyyy-MM", CultureInfo.InvariantCulture));
            }
            return buckets;
        }
    }
}
