using ObdaLix.NodeInNodeRendering;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A stop-inflating limit of 0 means the container never stops growing for count reasons, so
/// items that do not fit the initial container are all packed after it grows.
/// </summary>
public class RectangleContainerPackerTests
{
    [Fact]
    public void ZeroStopLimitGrowsContainerUntilAllItemsFit()
    {
        var (containerSize, _, _, countedItems) = RectangleContainerPacker.PackItemsInflatingContainer(
            new AlfaDSize(10, 10), 4, new AlfaDSize(10, 10), 0, AlfaDSize.Empty);

        Assert.Equal(4, countedItems);
        Assert.Equal(20, containerSize.Width);
        Assert.Equal(20, containerSize.Height);
    }
}
