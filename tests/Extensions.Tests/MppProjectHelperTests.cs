/*
 * Writes fractional cost values as text to an Aspose.Tasks task through MppProjectHelper and reads
 * them back, checking that 12.5 and 7.25 keep their fractions.
 */
using System.Globalization;
using Aspose.Tasks;
using Briritor.Extensions.MPPIntegration;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 025: a task's fixed cost and cost written from text keep their fractional amount.
    /// </summary>
    public class MppProjectHelperTests
    {
        [Fact]
        public void FractionalCostsAreKept()
        {
            CultureInfo old = CultureInfo.CurrentCulture;
            // Under the invariant culture, "12.5" and "7.25" parse with a dot as the decimal
            // separator whatever the machine's culture is; finally restores the old culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var helper = new MppProjectHelper();
                Task task = new Project().RootTask.Children.Add("T");

                helper.SetTaskProperties("12.5", "FixedCost", task);
                helper.SetTaskProperties("7.25", "Cost", task);

                Assert.Equal(12.5, helper.GetValueFromTaskProperty<double>("FixedCost", task));
                Assert.Equal(7.25m, helper.GetValueFromTaskProperty<decimal>("Cost", task));
            }
            finally
            {
                CultureInfo.CurrentCulture = old;
            }
        }
    }
}
