using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// An indicator range stored as an interval is read back by IsInterval in the form
    /// SetValueAsInterval writes it.
    /// </summary>
    public class IndicatorLookupTableSourceRangeTests
    {
        [Fact]
        public void AnIntervalWithANegativeLowerBoundIsReadBack()
        {
            double min = double.MinValue, max = double.MinValue;

            bool isInterval = IndicatorLookupTableSourceRange.IsInterval(IndicatorLookupTableSourceRange.SetValueAsInterval(-5, 10), ref min, ref max);

            Assert.True(isInterval);
            Assert.Equal(-5, min);
            Assert.Equal(10, max);
        }
    }
}
