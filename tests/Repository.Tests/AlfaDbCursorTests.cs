using System;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// The database cursor on a table of its own: moving back reads the row moved to, a field set
	/// to NULL on a loaded row is written to the database, and so is an edited key.
	/// </summary>
	public class AlfaDbCursorTests
	{
		private static void WithTable(Action<AlfaModelSource, string> aTest)
		{
			string table = "CURSOR_TEST_" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			try
			{
				ms.DB.ExecuteSql("CREATE TABLE " + table + " (ID INTEGER NOT NULL PRIMARY KEY, NAME VARCHAR(40))");
				ms.DB.ExecuteSql("INSERT INTO " + table + " (ID, NAME) VALUES (1, 'first')");
				ms.DB.ExecuteSql("INSERT INTO " + table + " (ID, NAME) VALUES (2, 'second')");
				aTest(ms, table);
			}
			finally
			{
				ms.DB.ExecuteSql("DROP TABLE IF EXISTS " + table);
				ms.Clear();
			}
		}

		[Fact]
		public void PriorRecordReadsThePreviousRow()
		{
			WithTable((ms, table) =>
			{
				// not disposed: a cursor disposes the connection of its database
				AlfaDbCursor cursor = ms.DB.CreateCursor();
				cursor.Execute("SELECT ID, NAME FROM " + table + " ORDER BY ID");
				Assert.True(cursor.NextRecord());
				Assert.True(cursor.NextRecord());
				Assert.True(cursor.PriorRecord());

				bool isBlank;
				Assert.Equal("first", cursor.GetStringField(cursor.GetFieldIndex("NAME"), out isBlank));
			});
		}

		[Fact]
		public void AFieldSetToNullIsWrittenToTheDatabase()
		{
			WithTable((ms, table) =>
			{
				AlfaDbCursor cursor = ms.DB.CreateCursor();
				cursor.Open(table);
				while (cursor.NextRecord())
				{
					bool isBlank;
					if (cursor.GetStringField(cursor.GetFieldIndex("NAME"), out isBlank) == "second")
						cursor.PutEmptyField(cursor.GetFieldIndex("NAME"));
				}
				cursor.ApplyChanges();

				Assert.Equal(1L, Convert.ToInt64(ms.DB.ExecuteScalar("SELECT COUNT(*) FROM " + table + " WHERE ID = 2 AND NAME IS NULL")));
			});
		}

		/// <summary>An edited key column is written back to the row it was read from (as 057's Oracle cursor).</summary>
		[Fact]
		public void AnEditedKeyUpdatesTheRowItWasReadFrom()
		{
			WithTable((ms, table) =>
			{
				AlfaDbCursor cursor = ms.DB.CreateCursor();
				cursor.Open(table);
				while (cursor.NextRecord())
				{
					bool isBlank;
					if (cursor.GetStringField(cursor.GetFieldIndex("NAME"), out isBlank) == "first")
						cursor.PutIntField(cursor.GetFieldIndex("ID"), 3);
				}
				cursor.ApplyChanges();

				Assert.Equal(3L, Convert.ToInt64(ms.DB.ExecuteScalar("SELECT ID FROM " + table + " WHERE NAME = 'first'")));
			});
		}
	}
}
