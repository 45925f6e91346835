using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A minimal instruction, a one-letter function with empty parentheses and the semicolon, is
/// parsed into that function with one empty argument instead of being refused as invalid.
/// </summary>
public class AlfaDataSetInstructionTests
{
    [Fact]
    public void MinimalInstructionIsParsed()
    {
        AlfaDataSetInstruction instruction = new AlfaDataSetInstruction("f();");

        Assert.Equal("f", instruction.Function);
        Assert.Equal(new[] { "" }, instruction.Args);
    }
}
