/*
 * Checks the ToZero customer-facing rounding delegate against tables of inputs and expected
 * results, at zero and two decimals, for positive and negative values. The tables require a value
 * exactly at the midpoint to go toward zero, while values past the midpoint go away from it, the
 * same way for both signs.
 */
using QuanoLix;
using ObteTro;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace WelvaNix
{
  [TestClass]
  public class ToZeroRouindingTests
  {
    [TestMethod]
    public void CanCorrectlyRoundPositiveWholeNumbers()
    {
      (double original, double roundedResult)[] testarray = new[]
      {
        (1.0, 1.0),
        (1.1, 1.0),
        (1.2, 1.0),
        (1.3, 1.0),
        (1.4, 1.0),
        (1.5, 1.0),
        (1.6, 2.0),
        (1.7, 2.0),
        (1.8, 2.0),
        (1.9, 2.0),
        (2.0, 2.0)
      };

      // The delegate takes the value and the number of decimals to keep.
      var roundMethod = new PlatformServiceNetFramework().GetCustomerFacedNumberRoundingMethod(AlfaCustomerFacedMidPointRoundingRule.ToZero);

      foreach ((double original, double roundedResult) tupl in testarray)
      {
        var actual = roundMethod(tupl.original, 0);

        // AreEqual on doubles is exact, so the delegate must return precisely the double of the
        // expected literal.
        Assert.AreEqual(tupl.roundedResult, actual);
      }

    }

    [TestMethod]
    public void CanCorrectlyRoundNegativeWholeNumbers()
    {
      (double original, double roundedResult)[] testarray = new[]
      {
        (-1.0, -1.0),
        (-1.1, -1.0),
        (-1.2, -1.0),
        (-1.3, -1.0),
        (-1.4, -1.0),
        (-1.5, -1.0),
        (-1.6, -2.0),
        (-1.7, -2.0),
        (-1.8, -2.0),
        (-1.9, -2.0),
        (-2.0, -2.0)
      };

      var roundMethod = new PlatformServiceNetFramework().GetCustomerFacedNumberRoundingMethod(AlfaCustomerFacedMidPointRoundingRule.ToZero);

      foreach ((double original, double roundedResult) tupl in testarray)
      {
        // For example, -1.5 must give -1.0, while -1.6 gives -2.0.
        var actual = roundMethod(tupl.original, 0);

        Assert.AreEqual(tupl.roundedResult, actual);
      }
    }

    [TestMethod]
    public void CanCorrectlyRoundPositive2Decimals()
    {
      (double original, double roundedResult)[] testarray = new[]
      {
        (1.661, 1.66),
        (1.662, 1.66),
        (1.663, 1.66),
        (1.664, 1.66),
        (1.665, 1.66),
        (1.666, 1.67),
        (1.667, 1.67),
        (1.668, 1.67),
        (1.669, 1.67),
        (1.670, 1.67),
      };

      var roundMethod = new PlatformServiceNetFramework().GetCustomerFacedNumberRoundingMethod(AlfaCustomerFacedMidPointRoundingRule.ToZero);

      foreach ((double original, double roundedResult) tupl in testarray)
      {
        // At two decimals, 1.665 must give 1.66 and 1.666 must give 1.67.
        var actual = roundMethod(tupl.original, 2);

        Assert.AreEqual(tupl.roundedResult, actual);
      }
    }

    [TestMethod]
    public void CanCorrectlyRoundNegative2Decimals()
    {
      (double original, double roundedResult)[] testarray = new[]
      {
        (-1.661, -1.66),
        (-1.662, -1.66),
        (-1.663, -1.66),
        (-1.664, -1.66),
        (-1.665, -1.66),
        (-1.666, -1.67),
        (-1.667, -1.67),
        (-1.668, -1.67),
        (-1.669, -1.67),
        (-1.670, -1.67),
      };

      var roundMethod = new PlatformServiceNetFramework().GetCustomerFacedNumberRoundingMethod(AlfaCustomerFacedMidPointRoundingRule.ToZero);

      foreach ((double original, double roundedResult) tupl in testarray)
      {
        var actual = roundMethod(tupl.original, 2);

        Assert.AreEqual(tupl.roundedResult, actual);
      }
    }
  }
}
