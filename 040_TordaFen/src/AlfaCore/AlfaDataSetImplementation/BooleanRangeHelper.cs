/*
 * Converts between nullable booleans and their translated display strings through one dictionary
 * that maps the translated Yes, No and null texts to true, false and null. It works in both
 * directions: DoGetBoolString searches the values to find a text, GetBool indexes by text, and the
 * other methods build on these two.
 */
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore.AlfaDataSetImplementation.DataShaping;

namespace AlfaCore.AlfaDataSetImplementation
{
    public class BooleanRangeHelper
    {
        /// <summary>
        /// The keys are translated when the helper is constructed, so the dictionary initializer
        /// throws if two of these translations come out equal.
        /// </summary>
        private readonly Dictionary<string, bool?> _range = new Dictionary<string, bool?>
        {
            {Tr.Translate("Yes"), true},
            {Tr.Translate("No"), false},
            {Tr.Translate(AlfaStr.StrNull), null}
        };
        private const string NullString = AlfaStr.StrNull;

        public IEnumerable<string> GetBooleanRange(bool bNullable)
        {
            List<string> lst = new List<string>();
            // A nullable range lists the null text first, then Yes, then No.
            if(bNullable)
                lst.Add(DoGetBoolString(null));
            lst.Add(DoGetBoolString(true));
            lst.Add(DoGetBoolString(false));
            return lst;
        }

        public string GetBoolString(AlfaBoolValue v)
        {
            bool? bVal = !v.Defined() ? (bool?) null : v.Datum;
            string sVal = DoGetBoolString(bVal);
            return sVal;
        }

        public string DoGetBoolString(bool? bVal)
        {
            // This is a linear search over the three entries, and First cannot fail because every
            // bool? value has an entry.
            return _range.Where(t => t.Value == bVal).Select(t => t.Key).First();
        }

        public AlfaBoolValue GetBool(string aStr)
        {
            aStr = aStr ?? NullString;
            // Any text that is not one of the three keys makes the indexer throw
            // KeyNotFoundException.
            bool? b = _range[aStr];
            return b == null ? new AlfaBoolValue() : new AlfaBoolValue(b.Value);
        }

        public DataShapingBooleanConfiguration ConfigureBooleanShaping(bool bCompareAsBoolean)
        {
            if(bCompareAsBoolean)
                return new DataShapingBooleanConfiguration
                {
                    CompareAsBoolean = true,
                };
            return new DataShapingBooleanConfiguration
            {
                CompareAsBoolean = false,
                BooleanTruePresentation = DoGetBoolString(true),
                BooleanFalsePresentation = DoGetBoolString(false),
            };
        }
    }
}
