using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: a WHERE clause holding one comparison in parentheses is parsed, not rejected as missing
/// its closing parenthesis.
/// </summary>
public class AlfaSqlParser_ExtTests
{
    [Fact]
    public void SingleComparisonInParenthesesIsParsed()
    {
        var parser = new AlfaSqlParser_Ext(null) { TypeCheck = false };

        AlfaSqlQuery query = parser.CreateQuery("BRIRITOR_QUERY_500 FIND APP AS a WHERE (a.Name = 'x') SHOW a.Name");

        AlfaSqlItem where = query.SearchRoot.Children[0];
        Assert.Equal("Name", where.Children[0].PropName);
    }
}
