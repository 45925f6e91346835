using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A property grid that is not sorted descending lists its properties in ascending name order.
/// </summary>
public class AlfaPresentationPropertyGridTests
{
    [Fact]
    public void AscendingSortPutsAlphaBeforeBeta()
    {
        var comparer = new AlfaPresentationPropertyGrid.ObjPropDescrComparer(AlfaPresentationPropertyGrid.ViewTypes.Alphabetical, false);

        int result = comparer.Compare(new AlfaMemberDescriptor(null, "1", "Alpha"), new AlfaMemberDescriptor(null, "2", "Beta"));

        Assert.True(result < 0);
    }
}
