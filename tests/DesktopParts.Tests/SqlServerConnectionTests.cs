using Microsoft.Data.SqlClient;
using Xunit;
using ZalraNo.DB.MSSQL;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 005: the administrator's SQL Server connection builder makes the connection string it
    /// tests and stores; a Windows login carries no user or password.
    /// </summary>
    public class SqlServerConnectionTests
    {
        [Fact]
        public void AWindowsLoginLeavesTheUserAndPasswordOut()
        {
            SqlConnectionStringBuilder sql = new SqlConnectionStringBuilder(DbHelper.ConnectionBuilder("dbhost", false, "sa", "pa;ss", "repo"));
            SqlConnectionStringBuilder win = new SqlConnectionStringBuilder(DbHelper.ConnectionBuilder("dbhost", true, "sa", "pa;ss"));

            Assert.Equal("pa;ss", sql.Password);
            Assert.Equal("repo", sql.InitialCatalog);
            Assert.False(sql.Pooling);
            Assert.True(win.IntegratedSecurity);
            Assert.Equal("", win.UserID);
            Assert.Equal("master", win.InitialCatalog);
        }
    }
}
