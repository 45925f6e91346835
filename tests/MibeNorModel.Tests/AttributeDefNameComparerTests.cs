using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: two values without a definition compare as equal, so the comparer stays consistent.
/// </summary>
public class AttributeDefNameComparerTests
{
    [Fact]
    public void TwoValuesWithoutDefinitionCompareEqual()
    {
        var comparer = new AttributeDefNameComparer();
        var first = new AttributeValue();
        var second = new AttributeValue();

        Assert.Equal(0, comparer.Compare(first, second));
        Assert.Equal(0, comparer.Compare(second, first));
    }
}
