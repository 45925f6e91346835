using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A quoted literal holding a doubled apostrophe followed by more text is read as one literal.
/// </summary>
public class AEMF_ExprTokenTests
{
    [Fact]
    public void ALiteralGoesOnAfterADoubledApostrophe()
    {
        AlfaConditionExpression expr = new AlfaConditionExpression(new AlfaConditionDef { Content = "@a == 'it''s here'" }, "Owner");

        List<AEMF_ExprToken> tokens = expr.Parse();

        Assert.Equal(AEMF_ExprToken.TokenType.VALUE, tokens[2].Type);
        Assert.Equal("'it''s here'", tokens[2].Value);
        Assert.Equal(AEMF_ExprToken.TokenType.EXPR_END, tokens[3].Type);
    }
}
