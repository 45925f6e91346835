using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A condition evaluates comparisons joined by AND or OR without parentheses around each
/// comparison, and an IN list written with a space after each comma.
/// </summary>
public class AlfaConditionExpressionTests
{
    private static bool Evaluate(string aContent, params string[] aNamesAndValues)
    {
        AlfaConditionExpression expr = new AlfaConditionExpression(new AlfaConditionDef { Content = aContent }, "Owner");
        AlfaNameValueCollection values = new AlfaNameValueCollection();
        for (int i = 0; i < aNamesAndValues.Length; i += 2)
        {
            values.Add(aNamesAndValues[i], aNamesAndValues[i + 1]);
        }
        return expr.Evaluate(expr.Parse(), values);
    }

    [Fact]
    public void ComparisonsJoinedByAndWithoutParenthesesAreBothChecked()
    {
        Assert.True(Evaluate("@a == 'x' & @b == 'y'", "@a", "x", "@b", "y"));
        Assert.False(Evaluate("@a == 'x' & @b == 'y'", "@a", "x", "@b", "z"));
    }

    [Fact]
    public void AnInListWithSpacesAfterTheCommasMatchesItsLaterItems()
    {
        Assert.True(Evaluate("@a IN ['x', 'y']", "@a", "y"));
    }
}
