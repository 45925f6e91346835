using System;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace DatabaseDrivers.Tests;

/// <summary>
/// The core creates a database driver by the alias's driver type, loading the driver class by its
/// assembly-qualified name (AlfaDatabase.CreateDatabaseObject); a driver whose assembly or class
/// name differs from that name is not found. (The Access driver is left out: its OLE DB connection
/// exists on Windows only, Mono has none.)
/// </summary>
public class DriverLoadingTests
{
    [Theory]
    [InlineData(AlfaDbDriverType.SqlServer, typeof(BelteNix.AlfaMsSqlDatabase))]
    [InlineData(AlfaDbDriverType.ODBC, typeof(AlfaODBCDriver.AlfaODBCDatabase))]
    [InlineData(AlfaDbDriverType.Hadoop, typeof(BraraVio.AlfaHadoopDatabase))]
    [InlineData(AlfaDbDriverType.Oracle, typeof(BrasaTo.AlfaOraDevArtDatabase))]
    public void CreateDatabaseObjectLoadsTheDriverOfTheType(AlfaDbDriverType driverType, Type driverClass)
    {
        AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(driverType, AlfaDbDriverSubType.MSSqlClient,
            DatabaseAccessMode.ReadWrite, 30, "pool");

        Assert.IsType(driverClass, db);
        Assert.Equal(driverType, db.DriverType);
        Assert.Equal(30, db.CommandTimeout);
    }
}
