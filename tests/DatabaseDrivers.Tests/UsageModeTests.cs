using AlfaCore;
using Xunit;

namespace DatabaseDrivers.Tests;

public class UsageModeTests
{
    /// <summary>
    /// A restricted report's read-only pass leaves a driver without its own SetReadOnlyMode in the
    /// user mode that UseAsUser and the rights manager ask for, as the SQL Server driver does.
    /// </summary>
    [Fact]
    public void ReadOnlyPassEndsInTheUserMode()
    {
        var db = new BrasaTo.AlfaOraDevArtDatabase();
        db.SetReadOnlyMode(true);
        Assert.Equal(AlfaDatabase.UsageModes.ReadOnlyUser, db.UsageMode);
        db.SetReadOnlyMode(false);
        Assert.Equal(AlfaDatabase.UsageModes.User, db.UsageMode);
    }
}
