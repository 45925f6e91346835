using System;
using AlfaCore;
using AlfaCore.Events;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// 070's step closure and responsibility rescan (the reads of a workflow, its run-time template
	/// and its steps) and 003's export queued on the event bus.
	/// </summary>
	public class WorkflowAndExportEventTests
	{
		/// <summary>
		/// AlfaWorkflowManager.ReadRunTimeTemplate's form: a joined query showing a text column
		/// reads each row's values; an empty reference cell reads as the empty reference (as
		/// AlfaWorkflow.LockStep tests the Locker).
		/// </summary>
		[Fact]
		public void JoinedQueryReadsTextColumnAndEmptyReferenceAsEmpty()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			AlfaReference def = AlfaReference.Empty;
			try
			{
				ms.StartInMemoryTransaction(true);
				AlfaInstance inst = ms.CreateInstance("ALFA_INSTANCE_EXPORT_DEF");
				inst.PutValue("NAME", Guid.NewGuid().ToString("N"));
				inst.PutValue("XMLDEF", "<AlfaWorkflowTemplate />");
				def = inst.Reference;
				Assert.True(ms.EndInMemoryTransaction(true).Executed);

				AlfaSelectSql sql = new AlfaSelectSql("ALFA_INSTANCE_EXPORT_DEF", def, "ALFA_INSTANCE_EXPORT_DEF.XMLDEF,ALFA_IDOCUMENT.USER");
				sql.Join = "LEFTJOIN ALFA_IDOCUMENT ON ALFA_INSTANCE_EXPORT_DEF.NAME = ALFA_IDOCUMENT.NAME";
				AlfaDataSet ds = ms.GetDataSet(sql);
				Assert.Equal("<AlfaWorkflowTemplate />", ds.GetString(0, "ALFA_INSTANCE_EXPORT_DEF.XMLDEF"));
				Assert.True(ds.GetReference(0, "ALFA_IDOCUMENT.USER").IsEmpty);
			}
			finally
			{
				if (!def.IsEmpty)
				{
					ms.StartInMemoryTransaction(true);
					ms.DeleteInstance(def);
					ms.EndInMemoryTransaction(true);
				}
				ms.Clear();
			}
		}

		/// <summary>
		/// 003 -export: the export event queued as 003 queues it names its file and is run by the
		/// event bus's path (ReadPendingEvents, ExecuteEvent) in another model source, as on a
		/// server: the export runs (its entry's OnStart command), and 003's wait sees the event
		/// finished.
		/// </summary>
		[Fact]
		public void QueuedExportEventRunsItsExportAndIsSeenFinished()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			AlfaModelSource bus = ModelSourceTests.OpenModelSource();
			ADIF_ExportScheme scheme = new ADIF_ExportScheme { Name = "Repository.Tests " + Guid.NewGuid().ToString("N") };
			Event ev = null;
			ms.StartInMemoryTransaction(true);
			AlfaInstance mandate = ms.CreateInstance("ALFA_MANDATE");
			mandate.PutValue("NAME", scheme.Name);
			Assert.True(ms.EndInMemoryTransaction(true).Executed);
			try
			{
				ADIF_ExportEntry entry = new ADIF_ExportEntry(scheme) { Name = "Export", ExportType = ADIF_ExportType.CSV, ExportTable = "EXPORT" };
				entry.SqlCommands.Add(new ADIF_SqlCommand { Name = "mark", CommandType = ADIF_SqlCommandType.DMLStatement, Type = "OnStart",
					Text = "UPDATE ALFA_MANDATE SET DESCRIPTION = 'exported' WHERE REFSTR = " + mandate.Reference.ToSqlString() });
				scheme.Items.Add(entry);
				ADIF_SchemeManager.SaveIntoDatabase(ms, scheme, true);
				ADIF_Arguments args = new ADIF_Arguments { Scheme = scheme.Name, IDocFile = "EXPORT.ZIP" };
				ev = ms.EventManager.RegisterEvent(ADIF_SchemeManager.CreateAdifExportEventTemplate(scheme, args), null, null, null, args.GetUserArgs());

				Event pending = bus.EventManager.ReadPendingEvents().Find(e => e.Reference == ev.Reference);
				Assert.Contains("EXPORT.ZIP", pending.Args);
				bus.EventManager.ExecuteEvent(pending);
				Assert.Equal(EventStates.FINISHED, ms.EventManager.CheckWaitEventResult(ev.Reference, 0).State);
				AlfaSql sql = new AlfaSql("ALFA_MANDATE", "DESCRIPTION", "") { Where = "REFSTR = " + mandate.Reference.ToSqlString() };
				Assert.Equal("exported", bus.GetDataSet(sql).GetString(0, "DESCRIPTION"));
			}
			finally
			{
				AlfaDataSet ds = ms.GetDataSet(new AlfaSql("ALFA_ADIF_SCHEME", "") { Where = "NAME = '" + scheme.Name + "'" });
				if (ds.Count > 0)
					ADIF_SchemeManager.DeleteScheme(ms, ds[0].Reference);
				ms.StartInMemoryTransaction(true);
				ms.DeleteInstance(mandate.Reference);
				if (ev != null)
					ms.DeleteInstance(ev.Reference);
				ms.EndInMemoryTransaction(true);
				bus.Clear();
				ms.Clear();
			}
		}

		/// <summary>
		/// 003 downloads its export from "IDOC:\ADIF_SYS\" (ADIF_Process.FOLDER_PATH): a folder
		/// the document manager creates has a backslash path on every platform.
		/// </summary>
		[Fact]
		public void DocumentFolderHasItsBackslashPath()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			string name = "RT" + Guid.NewGuid().ToString("N");
			DocNodeInfo folder = ms.DocManager.CreateFolder(null, name, false);
			try
			{
				Assert.Equal("IDOC:\\" + name + "\\", ms.DocManager.RefToPath(folder.Reference));
			}
			finally
			{
				ms.DocManager.DeleteFolder(folder);
				ms.Clear();
			}
		}
	}
}
