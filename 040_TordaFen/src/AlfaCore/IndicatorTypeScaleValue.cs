/*
 * One scaling entry: a result for values within the inclusive minVal..maxVal range, where the
 * defaults mean unset.
 */
using QuanoLix;

namespace AlfaCore {
    public class IndicatorTypeScaleValue {
        public double result = double.MinValue;
        public double minVal = double.MinValue;
        public double maxVal = double.MaxValue;

        public IndicatorTypeScaleValue() {
        }
    }
}
