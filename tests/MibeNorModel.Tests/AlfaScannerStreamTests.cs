using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: ReadToEnd after some characters were scanned returns exactly the rest of the text, not
/// the reader's buffered text followed by the rest again.
/// </summary>
public class AlfaScannerStreamTests
{
    [Fact]
    public void ReadToEndAfterScanningReturnsTheRest()
    {
        var scanner = new AlfaScannerStream();
        scanner.Setup("abcdefghij");
        scanner.GetNextChar();
        scanner.GetNextChar();
        scanner.GetNextChar();

        Assert.Equal("defghij", scanner.ReadToEnd());
    }
}
