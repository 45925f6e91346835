using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class CustomerFacedRoundingTests
{
    /// <summary>
    /// The runtime's platform service rounds customer-faced numbers by the solution's midpoint rule:
    /// toward zero moves only an exact midpoint, as the .NET Framework service does.
    /// </summary>
    [Fact]
    public void ToZeroRuleMovesOnlyTheMidpoint()
    {
        var round = AlfaRunTimeEnv.RuntimePlatformService.GetCustomerFacedNumberRoundingMethod(AlfaCustomerFacedMidPointRoundingRule.ToZero);

        Assert.Equal(1.0, round(1.5, 0));
        Assert.Equal(-1.0, round(-1.5, 0));
        Assert.Equal(2.0, round(1.6, 0));
        Assert.Equal(1.66, round(1.665, 2));
        Assert.Equal(-1.67, round(-1.666, 2));
    }
}
