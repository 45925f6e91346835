/*
 * Wraps the HttpUtility and AntiXssEncoder encoders and hands out rounding functions picked by a
 * midpoint rule. AwayFromZero and ToEven map to Math.Round, while ToZero and any other value use
 * ToZeroRound.
 */
using System;
using System.Web;
using System.Web.Security.AntiXss;
using QuanoLix;

namespace ObteTro
{
    public class PlatformServiceNetFramework : IRuntimePlatformService
    {
        /// <summary>
        /// The index is the number of decimals, so these sixteen entries set the 0 to 15 range that
        /// ToZeroRound accepts.
        /// </summary>
        private static double[] _powers10 = new double[] { 1.0, 10.0, 100.0, 1_000.0, 10_000.0, 100_000.0, 1_000_000.0, 10_000_000.0, 100_000_000.0, 1_000_000_000.0, 10_000_000_000.0, 100_000_000_000.0, 1_000_000_000_000.0, 10_000_000_000_000.0, 100_000_000_000_000.0, 1_000_000_000_000_000.0 };

        public string UrlEncode(string aSource) => HttpUtility.UrlEncode(aSource);

        public string HtmlEncode(string aSource) => HttpUtility.HtmlEncode(aSource);

        public string JavaScriptStringEncode(string aSource) => HttpUtility.JavaScriptStringEncode(aSource);

        public string AntiXSSHtmlEncode(string aSource, bool useNamedEntities) => AntiXssEncoder.HtmlEncode(aSource, useNamedEntities);

        public string AntiXSSUrlEncode(string aSource) => AntiXssEncoder.UrlEncode(aSource);

        public Func<double, int, double> GetCustomerFacedNumberRoundingMethod(AlfaCustomerFacedMidPointRoundingRule aRule)
        {
            switch (aRule)
            {
                case AlfaCustomerFacedMidPointRoundingRule.AwayFromZero:
                    return (double aVal, int aDecimals) => Math.Round(aVal, aDecimals, MidpointRounding.AwayFromZero);
                case AlfaCustomerFacedMidPointRoundingRule.ToEven:
                    return (double aVal, int aDecimals) => Math.Round(aVal, aDecimals, MidpointRounding.ToEven);
                case AlfaCustomerFacedMidPointRoundingRule.ToZero:
                default:
                    return ToZeroRound;
            }
        }

        /// <summary>
        /// Rounds to the nearest step and sends exact midpoints toward zero. For example, 2.345 at
        /// 2 decimals scales to 234.5, Ceiling(234.0) gives 234, so the result is 2.34.
        /// </summary>
        private double ToZeroRound(double aValue, int aDecimals)
        {
            if (aDecimals < 0 || aDecimals > 15)
                throw new ArgumentOutOfRangeException(nameof(aDecimals));
            double lPower = _powers10[aDecimals];
            // A negative power makes the scaled value positive, so the same ceiling step turns
            // -2.345 into -2.34.
            if (aValue < 0)
                lPower = -lPower;

            aValue *= lPower;
            aValue = Math.Ceiling(aValue - 0.5);
            aValue /= lPower;
            return aValue;
        }
    }
}
