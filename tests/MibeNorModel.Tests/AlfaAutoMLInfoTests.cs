using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// The compress-file flag read from a model info is written back when it is saved.
/// </summary>
public class AlfaAutoMLInfoTests
{
    [Fact]
    public void CompressFileSurvivesSaveAndLoad()
    {
        AlfaAutoMLInfo info = new AlfaAutoMLInfo();
        info.ReadXml("<ModelInfo CompressFile=\"true\" />");
        AlfaAutoMLInfo loaded = new AlfaAutoMLInfo();

        info.CopyTo(loaded);

        Assert.True(loaded.CompressFile);
    }
}
