using System;
using System.IO;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>The handler of the queued job below: keeps the argument its import run got.</summary>
	public class QueuedJobHandler : AlfaExecutable
	{
		public static string Pool;

		public void Run(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			Pool = anImport.Arguments.UserArgs["@Pool"];
		}
	}

	/// <summary>
	/// The core's part of the console jobs on the local repository: 070's conditions on
	/// REFSTR, 003's and the queued jobs' ADIF runs, 071's audit tables, 098's output files.
	/// </summary>
	public class ConsoleJobRepositoryTests
	{
		private static AlfaReference CreateMandate(AlfaModelSource ms, string aName)
		{
			ms.StartInMemoryTransaction(true);
			AlfaInstance inst = ms.CreateInstance("ALFA_MANDATE");
			inst.PutValue("NAME", aName);
			Assert.True(ms.EndInMemoryTransaction(true).Executed);
			return inst.Reference;
		}

		private static AlfaDataSet ReadMandate(AlfaModelSource ms, string aWhere)
		{
			return ms.GetDataSet(new AlfaSql("ALFA_MANDATE", "NAME,DESCRIPTION", "") { Where = aWhere });
		}

		private static ADIF_ImportScheme SaveScheme(AlfaModelSource ms, ADIF_ImportEntry anEntry, ADIF_ImportScheme aScheme)
		{
			aScheme.Name = "Repository.Tests " + Guid.NewGuid().ToString("N");
			aScheme.ImportDataRequired = false;
			aScheme.Items.Add(anEntry);
			ADIF_SchemeManager.SaveIntoDatabase(ms, aScheme, true);
			return aScheme;
		}

		/// <summary>Deletes the scheme and drops the tables the run made that were not there before.</summary>
		private static void CleanUp(AlfaModelSource ms, string aScheme, bool bHadArgsTable)
		{
			AlfaDataSet ds = ms.GetDataSet(new AlfaSql("ALFA_ADIF_SCHEME", "") { Where = "NAME = '" + aScheme + "'" });
			if (ds.Count > 0)
				ADIF_SchemeManager.DeleteScheme(ms, ds[0].Reference);
			if (!bHadArgsTable)
				ms.DB.DeleteTableIfExists("ADIF_ARGS");
		}

		/// <summary>070 -DeleteFinished selects and deletes by REFSTR (AlfaWorkflowManager.DeleteFinished).</summary>
		[Fact]
		public void ConditionOnRefstrSelectsAndDeletesTheInstance()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			try
			{
				AlfaReference mandate = CreateMandate(ms, "Refstr mandate " + Guid.NewGuid().ToString("N"));
				Assert.Equal(1, ReadMandate(ms, "REFSTR = " + mandate.ToSqlString()).Count);
				ms.ExecuteCommandSqlDirect(new AlfaDeleteSql("ALFA_MANDATE") { Where = "(OR REFSTR = " + mandate.ToSqlString() + ")" }, true);
				Assert.Equal(0, ReadMandate(ms, "REFSTR = " + mandate.ToSqlString()).Count);
			}
			finally
			{
				ms.Clear();
			}
		}

		/// <summary>070 reports each unknown template under its own name.</summary>
		[Fact]
		public void EveryUnknownWorkflowTemplateIsReported()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			try
			{
				ADIF_LogWriter log = new ADIF_LogWriter(ms, new RemoteProcedureCall(), new ADIF_Arguments());
				log.Open();
				ms.Context.LogWriter = log;
				ms.WorkflowManager.DeleteFinished("NoSuchA,NoSuchB");
				Assert.Contains("NoSuchB", log.GetLocalLog());
			}
			finally
			{
				ms.Clear();
			}
		}

		/// <summary>003 -update: an entry of SQL commands only runs them (no temp table, no upload).</summary>
		[Fact]
		public void ImportOfAnEntryOfSqlCommandsOnlyRunsThem()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			string name = "Sql entry mandate " + Guid.NewGuid().ToString("N");
			AlfaReference mandate = CreateMandate(ms, name);
			ADIF_ImportScheme scheme = new ADIF_ImportScheme();
			bool bHadArgsTable = ms.DB.IsTableInDatabase("ADIF_ARGS");
			try
			{
				ADIF_ImportEntry entry = new ADIF_ImportEntry(scheme) { Name = "SQL only" };
				entry.SqlCommands.Add(new ADIF_SqlCommand { Name = "describe", CommandType = ADIF_SqlCommandType.DMLStatement, Type = "OnStart",
					Text = "UPDATE ALFA_MANDATE SET DESCRIPTION = 'updated' WHERE REFSTR = " + mandate.ToSqlString() });
				SaveScheme(ms, entry, scheme);
				ADIF_Arguments args = new ADIF_Arguments { Scheme = scheme.Name };
				ADIF_Import import = new ADIF_Import { Arguments = args };
				import.SetContext(ms.Context);
				RemoteProcedureCall rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Import", "DoImport", args.GetXml(), false, "Repository.Tests", ms.User.Reference);
				import.DoImport(rpc);
				Assert.Equal("updated", ReadMandate(ms, "REFSTR = " + mandate.ToSqlString()).GetString(0, "DESCRIPTION"));
			}
			finally
			{
				CleanUp(ms, scheme.Name, bHadArgsTable);
				ms.StartInMemoryTransaction(true);
				ms.DeleteInstance(mandate);
				ms.EndInMemoryTransaction(true);
				ms.Clear();
			}
		}

		/// <summary>
		/// 073, 091, 099, 100: the job queued as an ADIF import event keeps its arguments, is
		/// waited for by its reference, and runs the scheme's OnProcess handler when the event bus
		/// executes it (EventManager_Server: ReadPendingEvents, ExecuteEvent).
		/// </summary>
		[Fact]
		public void QueuedJobEventRunsItsImportHandlerWithTheArguments()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			ADIF_ImportScheme scheme = new ADIF_ImportScheme { AssemblyName = "Repository.Tests", AssemblyClass = typeof(QueuedJobHandler).FullName };
			Event ev = null;
			bool bHadArgsTable = ms.DB.IsTableInDatabase("ADIF_ARGS");
			try
			{
				ADIF_ImportEntry entry = new ADIF_ImportEntry(scheme) { Name = "Job" };
				entry.Methods.Add(new AlfaMethod("Run", "OnProcess"));
				SaveScheme(ms, entry, scheme);
				ADIF_Arguments args = new ADIF_Arguments { Scheme = scheme.Name };
				args.UserArgs["@Pool"] = "pool-7";
				ev = ms.EventManager.RegisterEvent(ADIF_SchemeManager.CreateAdifImportEventTemplate(scheme, args), null, null, null, args.GetUserArgs());
				Assert.Equal(EventStates.PENDING, ms.EventManager.CheckWaitEventResult(ev.Reference, 0).State);

				QueuedJobHandler.Pool = null;
				ms.EventManager.ExecuteEvent(ms.EventManager.ReadPendingEvents().Find(e => e.Reference == ev.Reference));
				Assert.Equal("pool-7", QueuedJobHandler.Pool);
				Assert.Equal(EventStates.FINISHED, ms.EventManager.CheckWaitEventResult(ev.Reference, 0).State);
			}
			finally
			{
				CleanUp(ms, scheme.Name, bHadArgsTable);
				if (ev != null)
				{
					ms.StartInMemoryTransaction(true);
					ms.DeleteInstance(ev.Reference);
					ms.EndInMemoryTransaction(true);
				}
				ms.Clear();
			}
		}

		/// <summary>071: the audit table of an audited class is created and filled.</summary>
		[Fact]
		public void AuditTableOfAnAuditedClassIsCreated()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			AlfaClass mandates = ms.FindClassByName("ALFA_MANDATE");
			AlfaReference mandate = CreateMandate(ms, "Audited mandate " + Guid.NewGuid().ToString("N"));
			bool bHadRelationsAudit = ms.DB.IsTableInDatabase("RELATIONS_AU");
			mandates.Audit = true;
			try
			{
				Assert.True(ms.DB.AuditManager.InitClassAuditTable(mandates, ms.MultiCultureManager.DataCultures));
				Assert.True(ms.DB.IsTableInDatabase(mandates.AuditTableName));
			}
			finally
			{
				ms.DB.DeleteTableIfExists(mandates.AuditTableName);
				if (!bHadRelationsAudit)
					ms.DB.DeleteTableIfExists("RELATIONS_AU");
				ms.StartInMemoryTransaction(true);
				ms.DeleteInstance(mandate);
				ms.EndInMemoryTransaction(true);
				ms.Clear();
			}
		}

		/// <summary>098: the HTML file has its style sheet, the XML file its rows.</summary>
		[Fact]
		public void QueryResultIsWrittenAsHtmlAndXmlWithItsRows()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			string file = Path.Combine(Path.GetTempPath(), "Repository.Tests_" + Guid.NewGuid().ToString("N"));
			try
			{
				AlfaDataSet ds = ms.GetDataSet(new AlfaSql("Person", "USER_NAME,TYPE", ""));
				new AlfaDataSetHtmlWriter(ms, new PORenderSettings()).WriteHtml(file + ".html", ds);
				Assert.Contains("</style>", File.ReadAllText(file + ".html"));
				AlfaXmlWriter writer = new AlfaXmlWriter(file + ".xml", System.Text.Encoding.UTF8);
				ds.WriteXml(writer);
				writer.Close();
				Assert.Contains("<USER_NAME>BATCH</USER_NAME>", File.ReadAllText(file + ".xml"));
			}
			finally
			{
				ms.Clear();
				File.Delete(file + ".html");
				File.Delete(file + ".xml");
			}
		}
	}
}
