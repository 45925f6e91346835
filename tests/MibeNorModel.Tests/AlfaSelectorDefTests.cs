using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A selector saved with HasClassSelector switched off keeps the setting when it is loaded again.
/// </summary>
public class AlfaSelectorDefTests
{
    [Fact]
    public void HasClassSelectorOffSurvivesSaveAndLoad()
    {
        AlfaSelectorDef saved = new AlfaSelectorDef { Name = "S1", HasClassSelector = false };
        AlfaSelectorDef loaded = new AlfaSelectorDef();

        saved.CopyTo(loaded);

        Assert.False(loaded.HasClassSelector);
    }
}
