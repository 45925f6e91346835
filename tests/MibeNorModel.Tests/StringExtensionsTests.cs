using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class StringExtensionsTests
{
    /// <summary>
    /// Characters outside the basic plane are legal XML and stay; only invalid characters go.
    /// </summary>
    [Fact]
    public void RemoveInvalidXmlCharsKeepsSurrogatePairs()
    {
        Assert.Equal("Smile \U0001F600", "Smile \U0001F600".RemoveInvalidXmlChars());
        Assert.Equal("a\U0001F600b", "a\u0001\U0001F600b".RemoveInvalidXmlChars());
    }
}
