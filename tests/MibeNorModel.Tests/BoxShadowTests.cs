using System.Drawing;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A shadow with offsets and a color but no blur and no spread is a hard, visible shadow: it is
/// not empty, so it is kept when the style is saved and rendered.
/// </summary>
public class BoxShadowTests
{
    [Fact]
    public void HardShadowWithOffsetsIsNotEmpty()
    {
        BoxShadow shadow = new BoxShadow { XOffset = 3, YOffset = 3, Color = Color.Black };

        Assert.False(shadow.IsEmpty);
    }
}
