using System;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace DatabaseDrivers.Tests;

/// <summary>
/// The PostgreSQL driver's temporary table of references, in the forms its callers read it (the
/// rights check's IN (SELECT VALUE FROM ..), 093's INNER JOIN .. t ON .. = t.VALUE), on the local
/// repository (the shipped alias file beside the tests).
/// </summary>
public class PostgreSqlTemporaryTableTests
{
	[Fact]
	public void TheReferencesTableIsReadAndJoinedByItsName()
	{
		AlfaModelSource ms = PostgreSqlLikeTests.OpenModelSource();
		try
		{
			AlfaReference admin = ms.UserManager.ReadUser("ADMIN").Reference;
			var (tableName, sb) = ms.DB.GetTemporaryTableQuery(new[] { admin, new AlfaReference("23-999-0") });
			sb.AppendLine(" SELECT PERSON.REFSTR FROM PERSON WHERE PERSON.REFSTR IN (SELECT VALUE FROM " + tableName + ");");
			Assert.Equal(admin, ms.GetDataSetSql(sb.ToString()).GetReference(0, "REFSTR"));

			// a second table of the same name on the same connection, joined with an alias
			(tableName, sb) = ms.DB.GetTemporaryTableQuery(new[] { admin });
			sb.AppendLine(" SELECT PERSON.USER_NAME FROM PERSON INNER JOIN " + tableName + " t ON PERSON.REFSTR = t.VALUE;");
			AlfaDataSet ds = ms.GetDataSetSql(sb.ToString());
			Assert.Equal(1, ds.Count);
			Assert.Equal("ADMIN", ds.GetString(0, "USER_NAME"));
		}
		finally
		{
			ms.Clear();
		}
	}
}
