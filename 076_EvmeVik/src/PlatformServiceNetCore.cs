/*
 * Implements the runtime platform service on .NET Core. Plain URL, HTML and JavaScript encoding go
 * to HttpUtility, and the AntiXSS variants use the default System.Text.Encodings.Web encoders held
 * in two fields. The rounding factory turns a customer-facing midpoint rule into a delegate that
 * takes a value and a decimal count.
 */
using System;
using System.Web;
using QuanoLix;
using System.Text.Encodings.Web;

namespace EvmeVik
{
    public class PlatformServiceNetCore: IRuntimePlatformService
    {
        public string UrlEncode(string aSource)
        {
            return HttpUtility.UrlEncode(aSource);
        }
        public string HtmlEncode(string aSource)
        {
            return HttpUtility.HtmlEncode(aSource);
        }
        public string JavaScriptStringEncode(string aSource)
        {
            return HttpUtility.JavaScriptStringEncode(aSource);
        }
        public string AntiXSSHtmlEncode(string aSource, bool useNamedEntities)
        {
            return _htmlEncoder.Encode(aSource);
        }
        public string AntiXSSUrlEncode(string aSource)
        {
            return _urlEncoder.Encode(aSource);
        }

        private UrlEncoder _urlEncoder = UrlEncoder.Default;
        private HtmlEncoder _htmlEncoder = HtmlEncoder.Default;

        public Func<double, int, double> GetCustomerFacedNumberRoundingMethod(AlfaCustomerFacedMidPointRoundingRule aRule)
        {
            MidpointRounding roundingType;

            switch (aRule)
            {
                case AlfaCustomerFacedMidPointRoundingRule.ToEven:
                    roundingType = MidpointRounding.ToEven;
                    break;
                case AlfaCustomerFacedMidPointRoundingRule.ToZero:
                    // A midpoint rule like the other two: only an exact midpoint goes toward zero
                    // (1.5 gives 1, -1.5 gives -1, 1.6 gives 2). MidpointRounding.ToZero would
                    // truncate every value (1.6 would give 1).
                    return (double aValue, int aDecimals) =>
                    {
                        if (aDecimals < 0 || aDecimals > 15)
                            throw new ArgumentOutOfRangeException(nameof(aDecimals));
                        // Multiplying by the sign makes the scaled value a positive magnitude, so
                        // Ceiling(x - 0.5) rounds a half down toward zero, and dividing by the
                        // signed power restores the sign. For -1.25 with 1 decimal: 12.5 - 0.5
                        // gives 12, and 12 / -10 gives -1.2.
                        double lPower = Math.Pow(10, aDecimals) * Math.Sign(aValue);
                        // Zero is returned unchanged because Math.Sign gives 0 for it, which would
                        // make lPower zero and the division 0/0.
                        return aValue == 0 ? aValue : Math.Ceiling(aValue * lPower - 0.5) / lPower;
                    };
                case AlfaCustomerFacedMidPointRoundingRule.AwayFromZero:
                    roundingType = MidpointRounding.AwayFromZero;
                    break;
                default:
                    // Any value outside the three handled rules throws instead of returning a
                    // delegate.
                    throw new NotImplementedException("Invalid mdipoint rounding rule value.");
            }

            // The delegate captures the chosen mode. With 2.5 and no decimals, ToEven gives 2 and
            // AwayFromZero gives 3.
            return (double aValue, int aDecimals) => Math.Round(aValue, aDecimals, roundingType);
        }

    }
}
