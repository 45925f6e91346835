using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: a publication generation error raised without a node keeps its text in Message.
/// </summary>
public class AlfaPublicationGenerationExceptionTests
{
    [Fact]
    public void MessageWithoutNodeKeepsTheErrorText()
    {
        var ex = new AlfaPublicationGenerationException("The publication template could not be opened.");

        Assert.Equal("The publication template could not be opened.", ex.Message);
    }
}
