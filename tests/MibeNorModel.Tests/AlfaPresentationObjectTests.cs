using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// The body of an HTML page whose body start tag has no attributes is the text between the tags,
/// without the '&gt;' that closes the start tag.
/// </summary>
public class AlfaPresentationObjectTests
{
    [Fact]
    public void BodyOfPlainBodyTagIsTheTextBetweenTheTags()
    {
        string body = AlfaPresentationObject.GetHtmlBody("<html><body>Hello</body></html>");

        Assert.Equal("Hello", body);
    }
}
