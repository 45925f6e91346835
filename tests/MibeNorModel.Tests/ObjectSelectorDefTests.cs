using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A class element that follows an include written with a separate end tag is still read.
/// </summary>
public class ObjectSelectorDefTests
{
    [Fact]
    public void ClassAfterIncludeWithEndTagIsRead()
    {
        ObjectSelectorDef def = new ObjectSelectorDef();

        def.ReadXml("<ObjectSelectorDef Name=\"S\"><Include Selector=\"Other\"></Include><Class Name=\"Application\"/></ObjectSelectorDef>", null);

        Assert.Equal(1, def.ClassDefs.Count);
    }
}
