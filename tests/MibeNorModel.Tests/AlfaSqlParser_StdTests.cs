using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: a WHERE condition with a nested upper/lower case function is parsed into one property.
/// </summary>
public class AlfaSqlParser_StdTests
{
    [Fact]
    public void NestedCaseFunctionIsParsed()
    {
        var parser = new AlfaSqlParser_Std(null) { TypeCheck = false };

        AlfaSqlQuery query = parser.CreateQuery("BRIRITOR_QUERY_400 FIND Person WHERE (UPPER (LOWER USER_NAME)) = 'x' SHOW USER_NAME");

        Assert.Single(query.SearchRoot.Children);
        AlfaSqlItem prop = query.SearchRoot.Children[0].Children[0];
        Assert.Equal("USER_NAME", prop.PropName);
        Assert.Equal("=", prop.Operator);
    }
}
