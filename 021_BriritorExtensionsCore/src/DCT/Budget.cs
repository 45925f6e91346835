using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The budget settings of a cost template: the time buckets (from a bucket report, or the
    /// years between start and end), the currencies and monetary codes, and the error met while
    /// reading them.
    /// </summary>
    public partial class Budget
    {
        public DateTime BucketStart { get; set; }
        public DateTime BucketEnd { get; set; }

        /// <summary>The report whose first column lists the buckets; empty when start and end give them.</summary>
        public AlfaReference BucketProviderReport { get; set; }

        /// <summary>The buckets (years) of the budget.</summary>
        public List<int> Buckets { get; set; } = new List<int>();

        public List<AlfaReference> CurrencyList { get; set; }
        public string MonetaryCodeId { get; set; }
        public string ExportMonetaryCodeId { get; set; }

        public bool HasError { get; set; }
        public string Msg { get; set; }
    }
}
