using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: an application object with no other application of the same definition among its
/// parents is created; the loop check does not count the object itself as a loop.
/// </summary>
public class AlfaPresentationApplicationTests
{
    [Fact]
    public void ApplicationWithoutLoopIsCreated()
    {
        var app = new AlfaPresentationApplication(null, new AlfaAppDef("Main"));

        Assert.Equal("Main", app.AppDef.Name);
        Assert.Empty(app.Explorers);
    }
}
