using Xunit;

namespace DatabaseDrivers.Tests;

/// <summary>
/// 042/043: the row limit goes into the outer select, also when only a subquery is distinct.
/// </summary>
public class TorlafenSqlDatabaseTests
{
    [Fact]
    public void RowLimitKeepsTheOuterSelectWhenASubqueryIsDistinct()
    {
        const string sql = "SELECT NAME FROM ALFACLASS WHERE ID IN (SELECT DISTINCT CLASSID FROM ALFAPROPERTY)";
        const string limited = "SELECT TOP 10 NAME FROM ALFACLASS WHERE ID IN (SELECT DISTINCT CLASSID FROM ALFAPROPERTY)";

        Assert.Equal(limited, new EvdeLio.AlfaSqlDatabase().GetSqlWithLimit(sql, 10));
        Assert.Equal(limited, new BelteNix.AlfaMsSqlDatabase().GetSqlWithLimit(sql, 10));
    }
}
