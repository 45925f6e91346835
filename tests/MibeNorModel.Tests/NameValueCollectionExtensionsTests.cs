using System.Collections.Specialized;
using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

public class NameValueCollectionExtensionsTests
{
    /// <summary>
    /// A space after a quoted value's delimiter, a quoted value ending in an escaped quote and a
    /// trailing backslash are all parsed.
    /// </summary>
    [Fact]
    public void ParametersAfterQuotedValuesAndATrailingBackslashAreRead()
    {
        NameValueCollection coll = new NameValueCollection();

        coll.ParseParameters("a=\"x,y\" , b=\"say \\\"hi\\\"\", c=d\\");

        Assert.Equal("x,y", coll["a"]);
        Assert.Equal("say \"hi\"", coll["b"]);
        Assert.Equal("d\\", coll["c"]);
    }
}
