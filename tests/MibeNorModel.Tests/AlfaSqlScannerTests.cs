using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: an integer literal above 2^24, such as a record id, keeps its exact value.
/// </summary>
public class AlfaSqlScannerTests
{
    [Fact]
    public void LargeIntegerKeepsItsValue()
    {
        var scanner = new AlfaSqlScanner();
        scanner.Setup("16777217");

        AlfaSqlToken token = scanner.GetNextToken();

        Assert.Equal(SqlTokenType.Number, token.Type);
        Assert.Equal("16777217", token.Value);
    }
}
