using AlfaCore;
using Xunit;

namespace DatabaseDrivers.Tests;

/// <summary>
/// Each driver writes the SQL of its own server: the column types of the tables it creates and the
/// row limit of a query. None of these needs a connection.
/// </summary>
public class DriverSqlTests
{
    [Fact]
    public void SqlServerDriversPutTheRowLimitIntoTheSelect()
    {
        Assert.Equal("SELECT TOP 10 NAME FROM ALFACLASS", new BelteNix.AlfaMsSqlDatabase().GetSqlWithLimit("SELECT NAME FROM ALFACLASS", 10));
        Assert.Equal("SELECT TOP 10 NAME FROM ALFACLASS", new EvdeLio.AlfaSqlDatabase().GetSqlWithLimit("SELECT NAME FROM ALFACLASS", 10));
    }

    /// <summary>
    /// The Hadoop ODBC driver and the ODBC driver keep text columns of up to 255 characters as
    /// VARCHAR and make longer ones MEMO, as Access does (its driver, 041, needs Windows OLE DB).
    /// </summary>
    [Fact]
    public void OdbcDriversMakeLongTextsMemo()
    {
        Assert.Equal("VARCHAR(255)", new BraraVio.AlfaHadoopDatabase().GetColumnTypeSqlName(AlfaDbColumnType.String, 255, true));
        Assert.Equal("MEMO", new BraraVio.AlfaHadoopDatabase().GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 300, true));
        Assert.Equal("NVARCHAR(40)", new AlfaODBCDriver.AlfaODBCDatabase().ConvertColumnTypeToSqlDataTypeName(AlfaDbColumnType.UnicodeString, 40));
        Assert.Equal("MEMO", new AlfaODBCDriver.AlfaODBCDatabase().ConvertColumnTypeToSqlDataTypeName(AlfaDbColumnType.String, 300));
    }

    [Fact]
    public void OracleDriverWritesOracleColumnTypes()
    {
        var db = new BrasaTo.AlfaOraDevArtDatabase();

        Assert.StartsWith("NVARCHAR2(64)", db.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 64, true));
        Assert.StartsWith("TIMESTAMP(9)", db.GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, true));
    }
}
