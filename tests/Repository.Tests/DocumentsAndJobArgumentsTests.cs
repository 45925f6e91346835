/*
 * Each test makes its own rows in the test repository, with GUID-based names so they cannot clash
 * with other data. It then drives one repository feature and removes what it made in a finally
 * block before clearing the model source. The features are copying an external document into the
 * database, the table arguments stored with a queued import event, an import scheme with one
 * active and one inactive entry, and the sort of a query.
 */
using System;
using System.IO;
using System.Text;
using AlfaCore;
using AlfaCore.Events;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// 052's copies of the external documents (their content in ALFA_BINDATA, named by
	/// the document's BINDATA), 099's table arguments (ALFA_EVENT_TABLE), 003 -update's inactive
	/// entries, 049's sort.
	/// </summary>
	public class DocumentsAndJobArgumentsTests
	{
		/// <summary>
		/// Every reference is deleted inside one in-memory transaction, which is ended with true.
		/// Other test classes call this helper as well.
		/// </summary>
		internal static void DeleteInstances(AlfaModelSource ms, params AlfaReference[] refs)
		{
			ms.StartInMemoryTransaction(true);
			foreach (AlfaReference r in refs)
				ms.DeleteInstance(r);
			ms.EndInMemoryTransaction(true);
		}

		/// <summary>052 (AlfaDocMan.MoveFilesFromExternalStorageToDb): the copy downloads with the file's content.</summary>
		[Fact]
		public void ExternalDocumentCopiedIntoTheDatabaseDownloadsWithItsContent()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			// A GUID-based folder name keeps this storage folder and the database folder named
			// after it apart from those of other runs.
			string folderName = "RT" + Guid.NewGuid().ToString("N");
			string storage = Path.Combine(Path.GetTempPath(), folderName);
			Directory.CreateDirectory(storage);
			File.WriteAllText(Path.Combine(storage, "report.txt"), "content of the report");
			ms.StartInMemoryTransaction(true);
			AlfaInstance external = ms.CreateInstance("ALFA_IDOCUMENT");
			external.PutValue("NAME", "report.txt");
			external.PutValue("PATH", "IDOC:\\report.txt");
			external.PutValue("EXTERNAL_SOURCE_ID", "report.txt");
			Assert.True(ms.EndInMemoryTransaction(true).Executed);
			try
			{
				ms.DocManager.StoragePath = storage;
				ms.DocManager.MoveFilesFromExternalStorageToDb(folderName);
				// The copy is looked up under a folder named after the argument passed to the
				// move, with the file's own name.
				DocNodeInfo copy = ms.DocManager.FindDocumentByPath("IDOC:\\" + folderName + "\\report.txt");
				using (MemoryStream content = new MemoryStream())
				{
					Assert.True(ms.DocManager.DownloadDocument(copy, content));
					Assert.Equal("content of the report", Encoding.UTF8.GetString(content.ToArray()));
				}
			}
			finally
			{
				// The folder exists only if the move got as far as creating it, so it is deleted
				// only when found.
				DocNodeInfo folder = ms.DocManager.FindFolderByName(null, folderName);
				if (folder != null)
					ms.DocManager.DeleteFolder(folder);
				DeleteInstances(ms, external.Reference);
				// The rescan runs after the folder and the instance are deleted, before the
				// storage folder on disk is removed.
				ms.DocManager.RescanDocuments();
				Directory.Delete(storage, true);
				ms.Clear();
			}
		}

		/// <summary>099: the job's -readtables/-writetables/-indextables are stored with its event.</summary>
		[Fact]
		public void QueuedJobEventStoresItsTableArguments()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			ADIF_ImportScheme scheme = new ADIF_ImportScheme { Name = "RescanColorRules" };
			ADIF_Arguments args = new ADIF_Arguments { Scheme = scheme.Name, ReadTables = "PERSON", WriteTables = "ALFA_MANDATE", IndexTables = "ALFA_GUIDEF" };
			Event ev = ms.EventManager.RegisterEvent(ADIF_SchemeManager.CreateAdifImportEventTemplate(scheme, args), null, null, null, args.GetUserArgs(), "", new DateTime());
			AlfaRefArray rows = new AlfaRefArray();
			try
			{
				// The rows are sorted by TABLE_NAME, so the assertions below can read them by
				// position in alphabetical order.
				AlfaSql sql = new AlfaSql("ALFA_EVENT_TABLE", "TABLE_NAME,USAGE_MODE,INDEX_REBUILD", "TABLE_NAME") { Where = "EVENT = " + ev.Reference.ToSqlString() };
				AlfaDataSet ds = ms.GetDataSet(sql);
				rows = ds.GetRowsReferences();
				Assert.Equal(3, ds.Count);
				Assert.Equal(new[] { "ALFA_GUIDEF", "ALFA_MANDATE", "PERSON" }, new[] { ds.GetString(0, "TABLE_NAME"), ds.GetString(1, "TABLE_NAME"), ds.GetString(2, "TABLE_NAME") });
				// PERSON, given only as a read table, stores 1. ALFA_MANDATE, a write table, and
				// ALFA_GUIDEF, an index table, both store 2.
				Assert.Equal(new[] { 2, 2, 1 }, new[] { ds.GetInt(0, "USAGE_MODE"), ds.GetInt(1, "USAGE_MODE"), ds.GetInt(2, "USAGE_MODE") });
				// Only the table given as an index table has INDEX_REBUILD set; the check on
				// PERSON is left out.
				Assert.True(ds.GetBool(0, "INDEX_REBUILD"));
				Assert.False(ds.GetBool(1, "INDEX_REBUILD"));
			}
			finally
			{
				// The event goes after its table rows, so the rows that name it are deleted first.
				rows.Add(ev.Reference);
				DeleteInstances(ms, (AlfaReference[])rows.ToArray(typeof(AlfaReference)));
				ms.Clear();
			}
		}

		/// <summary>003 -update: an entry marked inactive does not run; the active one does.</summary>
		[Fact]
		public void ImportSkipsTheInactiveEntry()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			string name = "Inactive entry mandate " + Guid.NewGuid().ToString("N");
			ms.StartInMemoryTransaction(true);
			AlfaInstance mandate = ms.CreateInstance("ALFA_MANDATE");
			mandate.PutValue("NAME", name);
			Assert.True(ms.EndInMemoryTransaction(true).Executed);
			ADIF_ImportScheme scheme = new ADIF_ImportScheme { Name = "Repository.Tests " + Guid.NewGuid().ToString("N"), ImportDataRequired = false };
			// Cleanup drops ADIF_ARGS only when this run made it.
			bool bHadArgsTable = ms.DB.IsTableInDatabase("ADIF_ARGS");
			try
			{
				// Both entries write their own name into the same row. A final value of "active"
				// shows that the active entry ran and the inactive one did not overwrite it.
				foreach (bool active in new[] { true, false })
				{
					ADIF_ImportEntry entry = new ADIF_ImportEntry(scheme) { Name = active ? "active" : "inactive", IsActive = active };
					entry.SqlCommands.Add(new ADIF_SqlCommand { Name = "describe", CommandType = ADIF_SqlCommandType.DMLStatement, Type = "OnStart",
						Text = "UPDATE ALFA_MANDATE SET DESCRIPTION = '" + entry.Name + "' WHERE REFSTR = " + mandate.Reference.ToSqlString() });
					scheme.Items.Add(entry);
				}
				ADIF_SchemeManager.SaveIntoDatabase(ms, scheme, true);
				ADIF_Arguments args = new ADIF_Arguments { Scheme = scheme.Name };
				ADIF_Import import = new ADIF_Import { Arguments = args };
				import.SetContext(ms.Context);
				import.DoImport(new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Import", "DoImport", args.GetXml(), false, "Repository.Tests", ms.User.Reference));
				AlfaSql sql = new AlfaSql("ALFA_MANDATE", "DESCRIPTION", "") { Where = "REFSTR = " + mandate.Reference.ToSqlString() };
				Assert.Equal("active", ms.GetDataSet(sql).GetString(0, "DESCRIPTION"));
			}
			finally
			{
				// The scheme is found by its saved name, and it is deleted only if saving it
				// reached the database.
				AlfaDataSet ds = ms.GetDataSet(new AlfaSql("ALFA_ADIF_SCHEME", "") { Where = "NAME = '" + scheme.Name + "'" });
				if (ds.Count > 0)
					ADIF_SchemeManager.DeleteScheme(ms, ds[0].Reference);
				if (!bHadArgsTable)
					ms.DB.DeleteTableIfExists("ADIF_ARGS");
				DeleteInstances(ms, mandate.Reference);
				ms.Clear();
			}
		}

		/// <summary>049: an AlfaSql with sort attributes (and no sort order of its own) reads its rows in that order.</summary>
		[Fact]
		public void QueryOfAnAlfaSqlIsInTheOrderOfItsSortAttributes()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			string prefix = "Sorted " + Guid.NewGuid().ToString("N");
			ms.StartInMemoryTransaction(true);
			AlfaInstance first = ms.CreateInstance("ALFA_MANDATE");
			first.PutValue("NAME", prefix + " A");
			AlfaInstance second = ms.CreateInstance("ALFA_MANDATE");
			second.PutValue("NAME", prefix + " B");
			Assert.True(ms.EndInMemoryTransaction(true).Executed);
			try
			{
				// NAME is the sort attribute. The two names differ only in their last letter, so
				// ascending order gives A then B, and the GUID prefix keeps any other mandate out
				// of the LIKE match.
				AlfaSql sql = new AlfaSql("ALFA_MANDATE", "NAME", "NAME") { Where = "NAME LIKE '" + prefix + "%'" };
				AlfaDataSet ds = ms.GetDataSet(sql);
				Assert.Equal(new[] { prefix + " A", prefix + " B" }, new[] { ds.GetString(0, "NAME"), ds.GetString(1, "NAME") });
			}
			finally
			{
				DeleteInstances(ms, first.Reference, second.Reference);
				ms.Clear();
			}
		}
	}
}
