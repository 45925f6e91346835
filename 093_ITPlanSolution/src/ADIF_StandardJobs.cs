/*
 * Runs a catalogue of maintenance jobs as handlers that an ADIF import calls, each with the import
 * and its current entry. Most handlers copy named user arguments (keys with an @ prefix) into an
 * AlfaInterfaceArguments bag, flatten it into a RemoteProcedureCall, give a new job object this
 * handler's context through SetContext, and execute it. The others work on the model source
 * directly: deleting rows picked by a report, rebuilding indices, and managing maintenance
 * windows, workflows, schedules and meta-model updates. Many handlers point the shared context log
 * writer at the import's log writer and restore the old one in a finally block, while
 * BatchJobExecutor, WorkflowCommandPrompt and PublicationEvent assign it with no restore step.
 * When a job reports temporary tables, the handler passes that list back to the import through
 * TmpTablesToRemove.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Lucene.Net.Analysis;
using ZendeLin;
using Syncfusion.XlsIO;
using System.Collections.Concurrent;
using QuanoLix.Cryptography;
using System.Web;

namespace ITPlanSolution
{
	/// <summary>
	/// The AlfaClass name given here is the same ADIF_ImportHandler name repeated as the first
	/// argument of every AlfaMethod attribute below.
	/// </summary>
	[AlfaClass("ADIF_ImportHandler")]
	public class ADIF_StandardJobs : AlfaExecutable
	{
		/// <summary>
		/// The class declares no fields; its state comes from the import arguments and from Cntx,
		/// which is not declared in this class.
		/// </summary>
		public ADIF_StandardJobs() {}

		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void RescanIndicators(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.RescanIndicators");
			// The previous writer is kept so the finally block can put it back even when the job
			// throws; the job receives this same context through SetContext, so the swap also
			// covers its output.
			IAlfaLogWriter lOldLogWriter = Cntx.LogWriter;
			try
			{
				Cntx.LogWriter = anImport.LogWriter;
				anImport.DebugProcess(anEntry, Tr.Translate("The RescanIndicators job is running."), null, LogLevelDepth.Debug);

				AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
				// Each @-prefixed user argument is copied under the key name used in the job's
				// command-line arguments, for example @ClassName becomes className.
				lArguments.ResultArguments["className"] = anImport.Arguments.UserArgs["@ClassName"];
				lArguments.ResultArguments["evaluationType"] = anImport.Arguments.UserArgs["@EvaluationType"];
				lArguments.ResultArguments["indicatorType"] = anImport.Arguments.UserArgs["@IndicatorType"];
				lArguments.ResultArguments["report"] = anImport.Arguments.UserArgs["@Report"];
				string lConfigFile = anImport.Arguments.UserArgs["@ConfigContent"];
				// Inline content wins: if @ConfigContent holds any non-whitespace text, the scheme
				// file is never read.
				if (!string.IsNullOrWhiteSpace(lConfigFile))
				{
					//xml content is handled directly
					lArguments.ResultArguments["configFile"] = lConfigFile;
				}
				else if (!string.IsNullOrWhiteSpace(anImport.BaseScheme.FileName))
				{
					// The file's content, not its path, is stored, so the job gets XML text under
					// configFile in both branches.
					string lConfigContent = Utils.ReadFileContent(anImport.BaseScheme.FileName);
					lArguments.ResultArguments["configFile"] = lConfigContent;
				}
				// Every handler in this class that builds a RemoteProcedureCall passes the same
				// trailing arguments: false, an empty string and null.
				RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);
				RescanIndicatorsJob lJob = new RescanIndicatorsJob();
				// SetContext must come before Execute so the job works on this handler's model
				// source and the log writer installed above.
				lJob.SetContext(this.Cntx);
				lJob.Execute(lRemoteCall);
			}
			finally
			{
				Cntx.LogWriter = lOldLogWriter;
			}
		}

        /// <summary>
        /// Flexible variant of the indicator rescan: selects by class, single object or object
        /// list, by evaluation type name or reference, with a bulk-save option, and calls
        /// ExecuteFlex instead of Execute.
        /// </summary>
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void RescanIndicatorsFlex(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.RescanIndicatorsFlex");
            IAlfaLogWriter lOldLogWriter = Cntx.LogWriter;
            try
            {
                Cntx.LogWriter = anImport.LogWriter;
                anImport.DebugProcess(anEntry, string.Format(Tr.Translate(AlfaLog.CalledFromMethod), "RescanIndicatorsFlex"), null, LogLevelDepth.Debug);

                AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
                lArguments.ResultArguments["class"] = anImport.Arguments.UserArgs["@Class"];
                lArguments.ResultArguments["object"] = anImport.Arguments.UserArgs["@Object"];
                lArguments.ResultArguments["objectList"] = anImport.Arguments.UserArgs["@ObjectList"];
                lArguments.ResultArguments["evaluationTypeName"] = anImport.Arguments.UserArgs["@EvaluationTypeName"];
                lArguments.ResultArguments["evaluationTypeRef"] = anImport.Arguments.UserArgs["@EvaluationTypeRef"];
                lArguments.ResultArguments["indicatorType"] = anImport.Arguments.UserArgs["@IndicatorType"];
                lArguments.ResultArguments["bulkSave"] = anImport.Arguments.UserArgs["@BulkSave"];
                RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);

                RescanIndicatorsJob lJob = new RescanIndicatorsJob();
                lJob.SetContext(this.Cntx);
                lJob.ExecuteFlex(lRemoteCall);
                // Read only after ExecuteFlex returns, so the import learns which temporary tables
                // the job left behind; if the job throws, this assignment is skipped and the
                // import's list is left unchanged.
                anImport.TmpTablesToRemove = lJob.TmpTablesToRemove;
            }
            finally
            {
                Cntx.LogWriter = lOldLogWriter;
            }
        }

        /// <summary>
        /// Passes an empty argument set, and unlike the indicator handlers leaves the context log
        /// writer untouched.
        /// </summary>
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void RescanColorRules(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.RescanColorRules");
            anImport.DebugProcess(anEntry, Tr.Translate("The RescanColorRules job is running."), null, LogLevelDepth.Debug);

            AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
            RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);
            RescanColorRulesJob lJob = new RescanColorRulesJob(); 
            lJob.SetContext(this.Cntx);
            lJob.Execute(lRemoteCall);
        }

		/// <summary>
		/// Runs the FullTextSearchUtil job for the search group and language named in the user
		/// arguments.
		/// </summary>
		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void FullTextSearchUtil(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.FullTextSearchUtil");
			anImport.DebugProcess(anEntry, Tr.Translate("The FullTextSearchUtil.exe is running."), null, LogLevelDepth.Debug);
			
			AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
			lArguments.ResultArguments["searchGroupName"] = anImport.Arguments.UserArgs["@SearchGroupName"];
			lArguments.ResultArguments["language"] = anImport.Arguments.UserArgs["@Language"]; 
			RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);
			FullTextSearchUtil lJob = new FullTextSearchUtil();
			lJob.SetContext(this.Cntx);
			lJob.Execute(lRemoteCall);
		}

		/// <summary>
		/// Clears stored session content for a scheme through ADIF_SchemeManager, using the age in
		/// days and a level from the user arguments.
		/// </summary>
		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void ClearADIFSessionContent(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.ClearADIFSessionContent");

			string lSchemeName = anImport.Arguments.UserArgs["@SchemeName"];
			// Int32.Parse throws on a null or non-numeric @NumberOfDays, so a bad value stops the
			// handler before anything is logged or cleared; "30" becomes 30.
			int lNumberOfDays = Int32.Parse(anImport.Arguments.UserArgs["@NumberOfDays"]);
			string lLevel = anImport.Arguments.UserArgs["@Level"];
			anImport.DebugProcess(anEntry, string.Format(Tr.Translate("Clear ADIF Session Content for SchemeName='{0}' NumberOfDays={1} Level='{2}'"), lSchemeName, lNumberOfDays, lLevel), null, LogLevelDepth.Debug);

			ADIF_SchemeManager.ClearADIFSessionContent(Cntx.ModelSource, lSchemeName, lNumberOfDays, lLevel);

		}

        /// <summary>
        /// Deletes instances of a class selected by a report. The order is: validate the class,
        /// validate the report, build the query, run it, then delete; every failed check throws
        /// AlfaSystemException before any row is touched.
        /// </summary>
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void DeleteClassTableContent(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.DeleteClassTableContent");

            AlfaModelSource lSource = anImport.Cntx.ModelSource;
            string lClassName = anImport.Arguments.UserArgs["@ClassName"];
            if (string.IsNullOrWhiteSpace(lClassName)) throw new AlfaSystemException("Class is not specified");
            AlfaClass lClass = lSource.FindClassByName(lClassName);
            if (lClass == null) throw new AlfaSystemException(string.Format(SolTr.Translate("Class {0} not found"), lClassName));
            // Deletion has to be enabled per class through AllowDeleteClassTableContent; a class
            // that exists but lacks the flag is rejected.
            if (!lClass.AllowDeleteClassTableContent) throw new AlfaSystemException(string.Format(SolTr.Translate("Delete Class Table Content is not allowed for Class {0}"), lClassName));

            string lReportName = anImport.Arguments.UserArgs["@ReportName"];
            if (string.IsNullOrWhiteSpace(lReportName)) throw new AlfaSystemException("Report is not specified");
            AlfaReport lReport = lSource.ReportManager.GetReport(lReportName);
            if (lReport == null) throw new AlfaSystemException(string.Format(SolTr.Translate("Report {0} not found"), lReportName));

            string lQueryString;
            // For Query reports each " :" becomes " @", so " :Name" reaches the executor as "
            // @Name", the same @ form as the user argument keys passed in as parameter values.
            // Only a colon preceded by a space is rewritten; ":Name" at the very start or after
            // "(" stays as written.
            if (lReport.Type == AlfaReport.Types.Query)
                lQueryString = lReport.Query.Replace(" :", " @");
            else if (lReport.Type == AlfaReport.Types.NativeSql)
                lQueryString = lReport.Query;
            else
                throw new AlfaSystemException(SolTr.Translate("Report type not supported"));

            // The report itself is handed to the executor here, whereas DeleteAuditTableContent
            // passes null.
            CustomReportExecutor lReportExecutor = new CustomReportExecutor(lSource, AlfaDbRestrictedUserType.Report, lReport);
            // The query runs with the user arguments as parameter source, and GetRowsReferences
            // turns the result rows into references that DeleteInstances then removes in one call.
            AlfaRefArray lRows = lReportExecutor.ExecuteQuery(lQueryString, "", QuanoLix.AlfaReference.Empty, QuanoLix.AlfaReference.Empty, anImport.Arguments.UserArgs, null).GetRowsReferences();

            lSource.DeleteInstances(lRows);
        }

	    /// <summary>
	    /// Audit variant of DeleteClassTableContent: the same class, report and query steps, gated
	    /// by AllowDeleteAuditTableContent, but it removes rows from the class's audit table whose
	    /// REFSTR matches each selected reference instead of deleting the instances themselves.
	    /// </summary>
	    [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void DeleteAuditTableContent(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.DeleteAuditTableContent");

			AlfaModelSource lSource = anImport.Cntx.ModelSource;
			string lClassName = anImport.Arguments.UserArgs["@ClassName"];
			if (string.IsNullOrWhiteSpace(lClassName)) throw new AlfaSystemException("Class is not specified");
			AlfaClass lClass = lSource.FindClassByName(lClassName);
			if (lClass == null) throw new AlfaSystemException(string.Format(SolTr.Translate("Class {0} not found"), lClassName));
			if (!lClass.AllowDeleteAuditTableContent) throw new AlfaSystemException(string.Format(SolTr.Translate("Delete Audit Table Content is not allowed for Class {0}"), lClassName));

			string lReportName = anImport.Arguments.UserArgs["@ReportName"];
			if (string.IsNullOrWhiteSpace(lReportName)) throw new AlfaSystemException("Report is not specified");
			AlfaReport lReport = lSource.ReportManager.GetReport(lReportName);
			if (lReport == null) throw new AlfaSystemException(string.Format(SolTr.Translate("Report {0} not found"), lReportName));

			string lQueryString;
			if (lReport.Type == AlfaReport.Types.Query)
				lQueryString = lReport.Query.Replace(" :", " @");
			else if (lReport.Type == AlfaReport.Types.NativeSql)
				lQueryString = lReport.Query;
			else
				throw new AlfaSystemException(SolTr.Translate("Report type not supported"));

			// No report object is passed to the executor here, only the query string built above.
			CustomReportExecutor lReportExecutor = new CustomReportExecutor(lSource, AlfaDbRestrictedUserType.Report, null);
			AlfaRefArray lRows = lReportExecutor.ExecuteQuery(lQueryString, "", QuanoLix.AlfaReference.Empty, QuanoLix.AlfaReference.Empty, anImport.Arguments.UserArgs, null).GetRowsReferences();

			foreach(QuanoLix.AlfaReference lRef in lRows)
			{
				// One DELETE statement per selected reference, built from the audit table name and
				// the reference's ToSqlString form and run one at a time; an empty result runs
				// none.
				string lDeleteSql = "DELETE FROM " + lClass.AuditTableName + " WHERE REFSTR = " + lRef.ToSqlString();
				lSource.DB.ExecuteSql(lDeleteSql);
			}
		}

		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void RebuildTableIndices(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.RebuildTableIndices");
			AlfaStrArray lClassNames = anImport.Arguments.UserArgs.GetStrArray("@ClassNames");
			AlfaStrArray lTableNames = anImport.Arguments.UserArgs.GetStrArray("@TableNames");
			bool lAll = anImport.Arguments.UserArgs.GetBool("@All");
			if (lClassNames.Count == 0 && lTableNames.Count == 0 && lAll == false)
				throw new AlfaSystemException("On of the parameters ClassNames, TableNames or All must be specified.");
			AlfaStrArray lBigList = new AlfaStrArray();
			lBigList.AddRange(lClassNames);
			// Table names are added with Adjoin after the class names were added with AddRange,
			// both into the same list passed to RebuildTableIndices.
			lBigList.Adjoin(lTableNames);
			Cntx.ModelSource.RebuildTableIndices(lBigList);
		}



		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void UpdateMaintenanceWindowDef(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.UpdateMaintenanceWindowDef");

			IJobScheduleManager lManager = JobScheduleManager.CreateJobScheduleManager(Cntx.ModelSource);

			string lWorkCalendar = anImport.Arguments.UserArgs["@ReplaceMaintenanceWindows"];
			// The literal text "NULL" counts as absent, as does blank text; Equals is
			// case-sensitive, so "null" is passed on as a value.
			if (!string.IsNullOrWhiteSpace(lWorkCalendar) && !lWorkCalendar.Equals("NULL"))
			{
				lManager.ReplaceMaintenanceWindows(lWorkCalendar);
				return;
			}

			lWorkCalendar = anImport.Arguments.UserArgs["@AddMaintenanceWindow"];
			if (!string.IsNullOrWhiteSpace(lWorkCalendar) && !lWorkCalendar.Equals("NULL"))
			{
				lManager.AddMaintenanceWindow(lWorkCalendar);
				return;
			}
		}

		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void BatchJobExecutor(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.BatchJobExecutor");
			try
			{				
				anImport.DebugProcess(anEntry, Tr.Translate("The BatchJobExecutor job is running."), null, LogLevelDepth.Debug);

				string lJobClassName = anImport.Arguments.UserArgs["@JobClass"];
				AlfaClass lJobClass = Cntx.ModelSource.FindClassByName(lJobClassName);
				if (lJobClass == null)
				{
					throw new AlfaSystemException(string.Format(Tr.Translate("Batch jobs for Briritor class '{0}' have not been found in the meta-model. Batch job has not been executed."), lJobClassName));
				}

				// audit/debug logs must be written to the correct destination					
				Cntx.LogWriter = anImport.LogWriter;

				EvleVia lExecutor = new EvleVia(Cntx.ModelSource, lJobClass);

				// @OptionalArgs is split on commas without trimming: "a, b" gives "a" and " b",
				// null gives an empty array, and an empty string gives one empty element.
				string lOptionalArgsStr = anImport.Arguments.UserArgs["@OptionalArgs"];
				string[] lOptionalArgs = new string[]{};
				if (lOptionalArgsStr != null)
				{
					lOptionalArgs = lOptionalArgsStr.Split(new Char[] {','});
				}

				lExecutor.Run(lOptionalArgs);
			}
			catch(Exception e)
			{
				anImport.DebugProcess(anEntry, e.Message, null, LogLevelDepth.Debug);
			}	
		}

		/// <summary>
		/// Reloads workflow definitions from the database first, then runs each action whose
		/// argument is present, in a fixed order: automatic start, performance check, step closure,
		/// deletion of finished workflows, responsibility rescan. Several can run in one call; an
		/// exception in one skips the rest and is only logged.
		/// </summary>
		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void WorkflowCommandPrompt(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.WorkflowCommandPrompt");
			try
			{				
				anImport.DebugProcess(anEntry, Tr.Translate("The WorkflowCommandPrompt job is running."), null, LogLevelDepth.Debug);

				Cntx.ModelSource.WorkflowManager.ReadFromDatabase();

				// audit/debug logs must be written to the correct destination					
				Cntx.LogWriter = anImport.LogWriter;
				string lArgument;

				lArgument = anImport.Arguments.UserArgs["@Auto"];
				// Only null, empty and the literal "NULL" are skipped here, so an argument of
				// spaces alone counts as present and reaches the workflow manager.
				if (!string.IsNullOrEmpty(lArgument) && !lArgument.Equals("NULL"))
				{
					Cntx.ModelSource.WorkflowManager.StartAutomaticalWorkflows(lArgument);
				}

				lArgument = anImport.Arguments.UserArgs["@Check"];
				if (!string.IsNullOrEmpty(lArgument) && !lArgument.Equals("NULL"))
				{
					Cntx.ModelSource.WorkflowManager.CheckPerformance(lArgument);
				}

                lArgument = anImport.Arguments.UserArgs["@StepClosure"];
                if (!string.IsNullOrEmpty(lArgument) && !lArgument.Equals("NULL"))
                {
                    Cntx.ModelSource.WorkflowManager.AutoCloseStep(lArgument);
                }

                lArgument = anImport.Arguments.UserArgs["@DeleteFinished"];
                if (!string.IsNullOrEmpty(lArgument) && !lArgument.Equals("NULL"))
                {
                    Cntx.ModelSource.WorkflowManager.DeleteFinished(lArgument);
                }

                lArgument = anImport.Arguments.UserArgs["@RescanResponsibility"];
                if (!string.IsNullOrEmpty(lArgument) && !lArgument.Equals("NULL"))
                {
                    // SkipDelegatedSteps applies when @RescanResponsibilityMode is null. Any
                    // non-null value must parse with Enum.TryParse, which is case-sensitive and
                    // also accepts numeric strings; an empty string or an unknown name throws,
                    // which skips the rescan and is logged by the catch below.
                    WorkflowRescanModes lMode = WorkflowRescanModes.SkipDelegatedSteps;

                    string lModeArgument = anImport.Arguments.UserArgs["@RescanResponsibilityMode"];
                    if (lModeArgument != null)
                        if (!Enum.TryParse<WorkflowRescanModes>(lModeArgument, out lMode))
							throw new AlfaSystemException(Tr.Translate("Invalid parameter value: ") + lModeArgument); 

					Cntx.ModelSource.WorkflowManager.RescanResponsibility(lArgument, lMode);
                }
            }
			catch(Exception e)
			{
				anImport.DebugProcess(anEntry, e.Message, null, LogLevelDepth.Debug);
			}	
		}

		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void RegisterJobScheduleWakeUpEvent(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.RegisterJobScheduleWakeUpEvent");
			try
			{
				// Create manager
				IJobScheduleManager lManager = JobScheduleManager.CreateJobScheduleManager(Cntx.ModelSource);

				// Register WakeUp for given Job Schedule
				string lArgument = anImport.Arguments.UserArgs["@JobScheduleName"];
				lManager.RegisterWakeUpEvent(lArgument);
			}
			catch(Exception e)
			{
				anImport.DebugProcess(anEntry, e.Message, null, LogLevelDepth.Debug);
			}	
		}

		/// <summary>
		/// Runs PublicationEventJob with the publication arguments, the event's base object and an
		/// optional callback reference built from the event callback ID.
		/// </summary>
		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void PublicationEvent(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.PublicationEvent");
			anImport.DebugProcess(anEntry, Tr.Translate("The PublicationEvent job is running."), null, LogLevelDepth.Debug);

			AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
			lArguments.ResultArguments["publicationName"] = anImport.Arguments.UserArgs["@PublicationName"];
			lArguments.ResultArguments["concatenateDate"] = anImport.Arguments.UserArgs["@ConcatenateDate"];
			lArguments.ResultArguments["idocFolder"] = anImport.Arguments.UserArgs["@IdocFolder"];
			lArguments.ResultArguments["publicationFileName"] = anImport.Arguments.UserArgs["@PublicationFileName"];
			lArguments.ResultArguments["baseObject"] = anImport.Arguments.UserArgs["@BaseObject"];
			lArguments.ResultArguments["report"] = anImport.Arguments.UserArgs["@Report"];
			lArguments.ResultArguments["attachToObjectsReport"] = anImport.Arguments.UserArgs["@AttachToObjectsReport"];
			lArguments.ResultArguments["docCategoryForAttachment"] = anImport.Arguments.UserArgs["@DocCategoryForAttachment"];
			
			// The event base object comes from the import arguments themselves rather than from
			// UserArgs and travels under the __EventBaseObjectReference key.
			lArguments.ResultArguments["__EventBaseObjectReference"] = anImport.Arguments.EventBaseObject;
			
			RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);

			// A null or empty callback ID leaves Empty; an ID that AlfaReference cannot accept is
			// logged and also falls back to Empty, so a bad ID does not stop the publication.
			AlfaReference lCallbackRef = AlfaReference.Empty;
			try
			{
				if (!string.IsNullOrEmpty(anImport.Arguments.EventCallbackID))
					lCallbackRef = new AlfaReference(anImport.Arguments.EventCallbackID);
			}
			catch (Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.General, exc.Message);
				lCallbackRef = AlfaReference.Empty;
			}

			// Verbose mode is copied from the import's log writer; the writer is installed before
			// SetContext so the job gets it, and it is not restored afterwards.
			PublicationEventJob lJob = new PublicationEventJob(lCallbackRef) { IsVerboseMode = anImport.LogWriter.IsVerboseMode };
			Cntx.LogWriter = anImport.LogWriter;
			lJob.SetContext(this.Cntx);
			lJob.Execute(lRemoteCall);
		}
		
		/// <summary>
		/// Reads the meta-model update information, records a configuration history entry, then
		/// runs the update with system administrator login info and a tracer that writes to the
		/// import's log; the update's temp directory is deleted once the update ends, whether it
		/// succeeds or throws.
		/// </summary>
		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void UpdateMM(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.UpdateMM");
			anImport.DebugProcess(anEntry, Tr.Translate("The Update Meta-Model job is running."), null, LogLevelDepth.Debug);
			
			//Get update config file
			string lUpdateConfigName = "";
			LogHelper.WriteDebug(LogSubjects.Import, "MMUtils.ReadUpdateFile");
			AlfaMMUpdateInfo lUpdateInfo = AlfaMMUpdateManager.ReadUpdateFile(lUpdateConfigName);
			
			LogHelper.WriteDebug(LogSubjects.Import, "MMUtils.CreateUpdateConfigHistoryEntry");
			AlfaMMUpdateManager.CreateUpdateConfigHistoryEntry(Cntx.ModelSource, lUpdateInfo);
			
			// Import logging reaches the update through the tracer's LogWriter; the context log
			// writer is not changed by this handler.
			AlfaMMUpdateTracer lTracer = new AlfaMMUpdateTracer(Cntx.ModelSource) { LogWriter = anImport.LogWriter };
			AlfaLoginInfo lLoginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(Cntx.ModelSource.Alias);
			try
			{
				// Reading the update file and creating the history entry happen before this try,
				// so if either throws, no temp-directory cleanup runs; only failures of
				// ExecuteUpdate reach the finally block.
				AlfaMMUpdateManager.ExecuteUpdate(Cntx.ModelSource, lUpdateInfo, lTracer, lLoginInfo);
			}
			finally
			{
				AlfaMMUpdateManager.DeleteTempFiles(lUpdateInfo.TempDir);
			}
		}

		/// <summary>
		/// Passes the pool, source, dispose-after-query and idle-time arguments to
		/// ExternalSourceSyncronizationJob, with the import's log writer installed only while the
		/// job runs.
		/// </summary>
		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void ExternalSourceSynchronization(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.ExternalSourceSynchronization");
			IAlfaLogWriter lOldLogWriter = Cntx.LogWriter;
			try
			{
				Cntx.LogWriter = anImport.LogWriter;
				anImport.DebugProcess(anEntry, Tr.Translate("The RescanIndicators job is running."), null, LogLevelDepth.Debug);
				
				AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
				lArguments.ResultArguments["pool"] = anImport.Arguments.UserArgs["@Pool"];
                lArguments.ResultArguments["source"] = anImport.Arguments.UserArgs["@Source"];
                lArguments.ResultArguments["disposeafterquery"] = anImport.Arguments.UserArgs["@DisposeAfterQuery"];
                lArguments.ResultArguments["idletime"] = anImport.Arguments.UserArgs["@IdleTime"];
				RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);
				ExternalSourceSyncronizationJob lJob = new ExternalSourceSyncronizationJob();
				lJob.SetContext(this.Cntx);
				lJob.Execute(lRemoteCall);

			}
			finally
			{
				Cntx.LogWriter = lOldLogWriter;
			}
		}

		/// <summary>
		/// Passes the class name always and the stereotype only when it is non-empty, so the job
		/// sees no stereotype key at all instead of an empty value.
		/// </summary>
		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void SetStereotypeID(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.SetStereotypeID");
			IAlfaLogWriter lOldLogWriter = Cntx.LogWriter;
			try
			{
				Cntx.LogWriter = anImport.LogWriter;
				anImport.DebugProcess(anEntry, Tr.Translate("The job 'SetStereotypeId' is running."), null, LogLevelDepth.Debug);

				AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
				lArguments.ResultArguments["className"] = anImport.Arguments.UserArgs["@ClassName"];
                string lStereotypeArgument = anImport.Arguments.UserArgs["@Stereotype"];
                if (!string.IsNullOrEmpty(lStereotypeArgument))
                    lArguments.ResultArguments["stereotype"] = lStereotypeArgument;

				RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);
				SetStereotypeIdJob lJob = new SetStereotypeIdJob();
				lJob.SetContext(this.Cntx);
				lJob.Execute(lRemoteCall);
			}
			finally
			{
				Cntx.LogWriter = lOldLogWriter;
			}
		}
		
        /// <summary>
        /// Forwards the operation and user references to AdminUserPasswordsJob and hands the job's
        /// temporary tables back to the import once it returns.
        /// </summary>
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void AdminUserPasswords(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.AdminUserPasswords");
			IAlfaLogWriter lOldLogWriter = Cntx.LogWriter;
			try
			{
				Cntx.LogWriter = anImport.LogWriter;
				anImport.DebugProcess(anEntry, Tr.Translate("The job 'AdminUserPasswords' is running."), null, LogLevelDepth.Debug);
				
				AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
				lArguments.ResultArguments["operation"] = anImport.Arguments.UserArgs["@Operation"];
				lArguments.ResultArguments["userrefs"] = anImport.Arguments.UserArgs["@UserRefs"];
				
				RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);
				AdminUserPasswordsJob lJob = new AdminUserPasswordsJob();
				lJob.SetContext(this.Cntx); 
				lJob.Execute(lRemoteCall);
				anImport.TmpTablesToRemove = lJob.TmpTablesToRemove;
			}
			finally
			{
				Cntx.LogWriter = lOldLogWriter;
			}
		}		
		
        /// <summary>
        /// Forwards an artifact reference and a month count to SynchronizeCalendarEventsJob, with
        /// the import's log writer in place only while the job runs.
        /// </summary>
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void SyncronizeCalendarEvents(ADIF_Import anImport, ADIF_ImportEntry anEntry)
		{
			LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.SyncronizeCalendarEvents");
			IAlfaLogWriter lOldLogWriter = Cntx.LogWriter;
			try
			{
				Cntx.LogWriter = anImport.LogWriter;
				anImport.DebugProcess(anEntry, Tr.Translate("The job 'SyncronizeCalendarEvents' is running."), null, LogLevelDepth.Debug);
				
				AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
				lArguments.ResultArguments["artifactReference"] = anImport.Arguments.UserArgs["@ArtifactReference"];
				lArguments.ResultArguments["numMonths"] = anImport.Arguments.UserArgs["@NumMonths"];

				RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);
				SynchronizeCalendarEventsJob lJob = new SynchronizeCalendarEventsJob();
				lJob.SetContext(this.Cntx); 
				lJob.Execute(lRemoteCall);
			}
			finally
			{
				Cntx.LogWriter = lOldLogWriter;
			}
		}			

	    /// <summary>
	    /// Rescans data quality rules for a class, object or object list, with delta-update,
	    /// integrity and rule-list options, then hands temporary tables back to the import.
	    /// </summary>
	    [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
	    public void RescanDataQualityRules(ADIF_Import anImport, ADIF_ImportEntry anEntry)
	    {
            LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.RescanDataQualityRules");
            IAlfaLogWriter lOldLogWriter = Cntx.LogWriter;
            try
            {
                Cntx.LogWriter = anImport.LogWriter;
                anImport.DebugProcess(anEntry, Tr.Translate("The RescanDataQualityRules job is running."), null, LogLevelDepth.Debug);

                AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
                // These user argument keys are spelled in lower case (@class, @object), unlike
                // @Class and @Object read by RescanIndicatorsFlex.
                lArguments.ResultArguments["class"] = anImport.Arguments.UserArgs["@class"];
                lArguments.ResultArguments["object"] = anImport.Arguments.UserArgs["@object"];
                lArguments.ResultArguments["objectList"] = anImport.Arguments.UserArgs["@objectList"];
                lArguments.ResultArguments["delta_update"] = anImport.Arguments.UserArgs["@delta_update"];
                lArguments.ResultArguments["disable_integrity"] = anImport.Arguments.UserArgs["@disable_integrity"]; 
                lArguments.ResultArguments["ruleList"] = anImport.Arguments.UserArgs["@ruleList"];

                RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);

                RescanDataQualityRulesJob lJob = new RescanDataQualityRulesJob();
                // Verbose mode is set before SetContext and Execute so the job has it from the
                // start of its run.
                lJob.IsVerboseMode = anImport.LogWriter.IsVerboseMode;
                lJob.SetContext(this.Cntx);
                lJob.Execute(lRemoteCall);
                anImport.TmpTablesToRemove = lJob.TmpTablesToRemove; 
            }
            finally
            {
                Cntx.LogWriter = lOldLogWriter;
            }
	    }

        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void RescanContentAreasAfterContentRepositoryDeletion(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.RescanContentAreas");
            IAlfaLogWriter lOldLogWriter = Cntx.LogWriter;
            try
            {
                Cntx.LogWriter = anImport.LogWriter;
                anImport.DebugProcess(anEntry, Tr.Translate("The RescanContentAreasAfterContentRepositoryDeletion job is running."), null, LogLevelDepth.Debug);

                AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
                lArguments.ResultArguments["objectList"] = anImport.Arguments.UserArgs["@objectList"];

                RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);

                RescanContentAreasJob lJob = new RescanContentAreasJob();
                lJob.IsVerboseMode = anImport.LogWriter.IsVerboseMode;
                lJob.SetContext(this.Cntx);
                lJob.Execute(lRemoteCall);
                anImport.TmpTablesToRemove = lJob.TmpTablesToRemove;
            }
            finally
            {
                Cntx.LogWriter = lOldLogWriter;
            }
        }

        /// <summary>
        /// Forwards the minimum severity to NotifyDataQualityRuleViolationsJob under the key
        /// MinSeverity, which keeps a capital first letter unlike the other handlers' keys.
        /// </summary>
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void NotifyDataQualityRuleViolations(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {
            LogHelper.WriteDebug(LogSubjects.ADIF, "ADIFHandler.NotifyDataQualityRuleViolations");
            IAlfaLogWriter lOldLogWriter = Cntx.LogWriter;
            try
            {
                Cntx.LogWriter = anImport.LogWriter;
                // The start message comes from the AlfaLog entry's description instead of a
                // literal string, and is translated before logging.
                anImport.DebugProcess(anEntry, Tr.Translate(AlfaLog.ADIF_NOTIFYDATAQUALITYRULES_STARTED.GetDescription()), null, LogLevelDepth.Debug);

                AlfaInterfaceArguments lArguments = new AlfaInterfaceArguments();
                lArguments.ResultArguments["MinSeverity"] = anImport.Arguments.UserArgs["@MinSeverity"];

                RemoteProcedureCall lRemoteCall = new RemoteProcedureCall(lArguments.GetUserCommandLineArguments(), false, "", null);

                NotifyDataQualityRuleViolationsJob lJob = new NotifyDataQualityRuleViolationsJob();
                lJob.IsVerboseMode = anImport.LogWriter.IsVerboseMode;
                lJob.SetContext(this.Cntx);
                lJob.Execute(lRemoteCall);
                anImport.TmpTablesToRemove = lJob.TmpTablesToRemove;
            }
            finally
            {
                Cntx.LogWriter = lOldLogWriter;
            }
        }
    }
}
