using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class SimpleTabItemArrayTests
{
    /// <summary>
    /// An item written with a separate closing tag ends there; the items after it are read too.
    /// </summary>
    [Fact]
    public void ReadsItemsAfterAnItemWithAClosingTag()
    {
        SimpleTabItemArray items = new SimpleTabItemArray();
        items.ReadXml("<SimpleTab><Item Name=\"a\" Caption=\"A\"></Item><Item Name=\"b\" Caption=\"B\" /></SimpleTab>");

        Assert.Equal(2, items.Count);
        Assert.Equal("a", items[0].Name);
        Assert.Equal("b", items[1].Name);
    }
}
