using System;
using System.Globalization;
using MibeNor.Configuration;

namespace PrideRen.Infrastructure
{
    /// <summary>
    /// Provides conversion of units on client side, depending on device characteristics
    /// </summary>
    class DefaultClientMediaUnitProvider : IClientMediaUnitProvider
    {
        private const string pixels = "px";

        public string GetCssUnits(double units)
        {
            // Rounds to whole pixels using banker's rounding, so 2.5 gives "2px" and 3.5 gives
            // "4px"; the invariant culture keeps a "." decimal point.
            return Math.Round(units).ToString(CultureInfo.InvariantCulture) + pixels;
        }
    }
}
