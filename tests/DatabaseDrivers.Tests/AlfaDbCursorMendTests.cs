using System;
using AlfaCore;
using Xunit;

namespace DatabaseDrivers.Tests;

/// <summary>
/// 040's cursor (as 057's Oracle cursor): an edited key column is written back to the row it was
/// read from, on the local repository (the shipped alias file beside the tests).
/// </summary>
public class AlfaDbCursorMendTests
{
	[Fact]
	public void AnEditedKeyUpdatesTheRowItWasReadFrom()
	{
		AlfaModelSource ms = PostgreSqlLikeTests.OpenModelSource();
		string table = "CURSOR_KEY_" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
		try
		{
			ms.DB.ExecuteSql("CREATE TABLE " + table + " (ID VARCHAR(10) PRIMARY KEY, NAME VARCHAR(20))");
			ms.DB.ExecuteSql("INSERT INTO " + table + " (ID, NAME) VALUES ('A', 'first')");

			AlfaDbCursor cursor = ms.DB.CreateCursor();
			cursor.Open(table);
			Assert.True(cursor.NextRecord());
			cursor.PutStringField(cursor.GetFieldIndex("ID"), "B");
			cursor.ApplyChanges();

			Assert.Equal("B", ms.DB.ExecuteScalar("SELECT ID FROM " + table + " WHERE NAME = 'first'"));
		}
		finally
		{
			ms.DB.ExecuteSql("DROP TABLE IF EXISTS " + table);
			ms.Clear();
		}
	}
}
