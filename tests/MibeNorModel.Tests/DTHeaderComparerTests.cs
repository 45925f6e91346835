using AlfaCore;
using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

public class DTHeaderComparerTests
{
    /// <summary>
    /// Headers whose values are plain strings are ordered by their text, the same way in either
    /// argument order.
    /// </summary>
    [Fact]
    public void StringHeadersCompareByTheirText()
    {
        DTHeader a = new DTHeader("a") { Value = new AlfaStrValue("Alpha") };
        DTHeader b = new DTHeader("b") { Value = new AlfaStrValue("Beta") };
        DTHeaderComparer comparer = new DTHeaderComparer(SqlSortOrder.Ascending);

        Assert.True(comparer.Compare(a, b) < 0);
        Assert.True(comparer.Compare(b, a) > 0);
    }
}
