using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A function definition whose UsageType holds an unknown value is read with usage Viewer, as the
/// first attribute chain does, instead of aborting the load.
/// </summary>
public class AlfaBFunctionTests
{
    [Fact]
    public void UnknownUsageTypeIsReadAsViewer()
    {
        AlfaBFunction function = new AlfaBFunction();

        Assert.True(function.ReadXml("<AlfaBFunction Name=\"F1\" UsageType=\"Viewr\" />"));

        Assert.Equal(FunctionUsageType.Viewer, function.UsageType);
    }
}
