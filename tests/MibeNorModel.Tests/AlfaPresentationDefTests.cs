using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 036: a presentation definition keeps a non-default orientation when it is copied through its
/// XML.
/// </summary>
public class AlfaPresentationDefTests
{
    [Fact]
    public void CopyKeepsVerticalOrientation()
    {
        var saved = new AlfaPresentationDef { Name = "P1", Orientation = POOrientation.Vertical };

        var loaded = new AlfaPresentationDef();
        loaded.Set(saved);

        Assert.Equal(POOrientation.Vertical, loaded.Orientation);
    }
}
