using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// Text with a run of spaces is written as "&amp;nbsp;" entities; reading the text back turns
/// them into spaces again, so the words keep their spacing.
/// </summary>
public class OutlineTextTests
{
    [Fact]
    public void TextWithDoubleSpaceReadsBackWithItsSpaces()
    {
        OutlineText text = new OutlineText("Total  Cost");

        Assert.Equal("Total  Cost", text.Text);
    }
}
