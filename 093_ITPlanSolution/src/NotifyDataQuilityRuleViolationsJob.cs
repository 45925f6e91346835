/*
 * Runs several server jobs and one bulk content-area helper. Each job's Execute calls
 * BeginExecute, StartLog and StartHartbeat, does its work, then always calls EndHartbeat, EndLog
 * and EndExecute in a finally. The data-quality job hands the rescan to
 * NotifyDataQualityRuleViolationsBulk and copies back its temp table names. The publication-event
 * job reads its arguments, treating empty or the literal "NULL" as unset and filling defaults, and
 * turns report names into queries. ExecuteStandard then resolves the objects and file name and
 * calls the publication generator. RescanContentAreasBulk snapshots the deleted view configs into
 * a temp table, strips matching sub-entries from stored views and writes them back before deleting
 * the configs.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static QuanoLix.AlfaViewEntry;

namespace ITPlanSolution
{
	public class NotifyDataQualityRuleViolationsJob : AlfaCore.AlfaServerExecutable
	{
		/// <summary>
		/// Holds the temp table names reported by the bulk rescanner. It is replaced only after
		/// RescanViolatedRules returns, so after a failure it keeps its previous list.
		/// </summary>
		public QuanoLix.AlfaStrArray TmpTablesToRemove { get; set; } = new QuanoLix.AlfaStrArray();

		public void Execute(RemoteProcedureCall aRPC)
		{
			// BeginExecute sits outside the try, so if it throws, none of the end calls in the
			// finally run.
			BeginExecute(aRPC);

			try
			{
				this.StartLog();

				this.StartHartbeat(AlfaCore.Tr.Translate(QuanoLix.AlfaLog.ADIF_NOTIFYDATAQUALITYRULES_STARTED.GetDescription()));

				// minSeverity only carries the translated log line. The raw argument itself goes
				// to RescanViolatedRules.
				string minSeverity = "";
				string sArgument = arguments["MinSeverity"];
				// When the argument is empty, nothing is logged, but the rescan still runs with
				// that empty value.
				if (!String.IsNullOrEmpty(sArgument))
				{
					minSeverity = String.Format(AlfaCore.Tr.Translate(QuanoLix.AlfaLog.DETECTED_NOTIFYATION_DQ_REGEXP.GetDescription()), sArgument);
					WriteInfo(minSeverity);
				}

				if (rpc.IsRemote)
				{
					// run this for each RPC, it is possible that the last RPC instance didn't correcly
					// close the log writer.
					((AlfaCore.AlfaContext)Cntx).LogWriter = this;
				}

				// The bulk helper receives this job instance, and its temp table list is read back
				// once the rescan finishes.
				var instances = new NotifyDataQualityRuleViolationsBulk(this);

				instances.RescanViolatedRules(sArgument);

				TmpTablesToRemove = instances.TmpTablesToRemove;
			}
			catch (Exception ex)
			{
				// The exception goes to the shared Jobs log and to the job's own log. It is then
				// replaced by a generic translated JOB_ERROR exception, so callers see only that
				// text while the details stay in the two logs.
				QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Jobs, ex.Message, ex);
				this.WriteError(ex);
				throw new Exception(AlfaCore.Tr.Translate(AlfaError.JOB_ERROR.GetDescription()));
			}
			finally
			{
				// Sits in the finally, so the finished line is logged on failure too. It is
				// written before EndLog closes the job log.
				WriteInfo(AlfaCore.Tr.Translate(QuanoLix.AlfaLog.ADIF_FINISHED.GetDescription()));
				this.EndHartbeat();
				this.EndLog();
				this.EndExecute();
			}
		}
	}

	public class PublicationEventJob : AlfaCore.AlfaServerExecutable
	{
		/// <summary>
		/// The event reference from the constructor, passed unchanged to
		/// GeneratePublicationForEvent. It is separate from the __EventBaseObjectReference
		/// argument, which is used as the query context.
		/// </summary>
		private QuanoLix.AlfaReference eventReference = QuanoLix.AlfaReference.Empty;

		public PublicationEventJob(QuanoLix.AlfaReference aRef)
		{
			eventReference = aRef;
		}

		public void Execute(RemoteProcedureCall aRPC)
		{
			BeginExecute(aRPC);

			try
			{
				this.StartLog();

				this.StartHartbeat(AlfaCore.Tr.Translate("Process is working..."));

				// publicationName is reused below as scratch text for log messages. The real
				// publication name is pub_name, which is passed on even when empty or "NULL" and
				// gets no default.
				string publicationName = "";
				string pub_name = arguments["publicationName"];
				if (!String.IsNullOrEmpty(pub_name) && pub_name != "NULL")
				{
					publicationName = String.Format(AlfaCore.Tr.Translate("Specified Publication Name: {0}."), pub_name);
					WriteInfo(publicationName);
				}

				// An unparsable reference string is swallowed and left null. ExecuteStandard turns
				// null into AlfaReference.Empty.
				string evtBaseStr = arguments["__EventBaseObjectReference"];
				QuanoLix.AlfaReference evtBase = null;
				if (!String.IsNullOrEmpty(evtBaseStr) && evtBaseStr != "NULL")
				{
					try
					{
						evtBase = new QuanoLix.AlfaReference(evtBaseStr);
					}
					catch (Exception)
					{
						evtBase = null;
					}
				}

				string baseObject = arguments["baseObject"];
				if (!String.IsNullOrEmpty(baseObject) && baseObject != "NULL")
				{
					publicationName = String.Format(AlfaCore.Tr.Translate("Specified Base Object: {0}."), baseObject);
					WriteInfo(publicationName);
				}
				else
				{
					// An unset base object becomes "", which makes ExecuteStandard take its base
					// objects from the "report" query instead.
					baseObject = "";
				}

				string concatenateDate = arguments["concatenateDate"];
				if (!string.IsNullOrEmpty(concatenateDate) && concatenateDate != "NULL")
				{
					publicationName = string.Format(AlfaCore.Tr.Translate("Specified Date Concatenation: {0}."), concatenateDate);
					WriteInfo(publicationName);
				}
				else
				{
					// Defaults to "True", so the file name gets a timestamp unless another value
					// is given. Any value other than "true" (any case) or "1", for example "yes",
					// turns the stamp off.
					concatenateDate = "True";
					publicationName = string.Format(AlfaCore.Tr.Translate("Default Date Concatenation: {0}."), concatenateDate);
					WriteInfo(publicationName);
				}

				string attachToObjectsReportQuery = "";
				string attachToObjectsReport = arguments["attachToObjectsReport"];
				if (!string.IsNullOrEmpty(attachToObjectsReport) && attachToObjectsReport != "NULL")
				{
					// A named but missing attach report stops the job before anything is
					// generated. An unset argument only skips attaching.
					var customReport = ms.ReportManager.GetReport(attachToObjectsReport);
					if (customReport != null)
					{
						attachToObjectsReportQuery = customReport.Query;
						publicationName = string.Format(AlfaCore.Tr.Translate("The following report is available to find the objects to attach the publication to: {0}."), attachToObjectsReport);
						WriteInfo(publicationName);
					}
					else
					{
						publicationName = string.Format(AlfaCore.Tr.Translate("The following report to find the objects to attach the publication to was not found: {0}."), attachToObjectsReport);
						throw new Exception(publicationName);
					}
				}

				string docCategoryForAttachment = arguments["docCategoryForAttachment"];
				if (!string.IsNullOrEmpty(docCategoryForAttachment) && docCategoryForAttachment != "NULL")
				{
					publicationName = string.Format(AlfaCore.Tr.Translate("Specified Document Category for Attachment: {0}."), docCategoryForAttachment);
					WriteInfo(publicationName);
				}
				else
				{
					// An unset category becomes "". ExecuteStandard then fails if the attach query
					// found any objects.
					docCategoryForAttachment = "";
				}

				string publicationFileName = arguments["publicationFileName"];
				if (!String.IsNullOrEmpty(publicationFileName) && publicationFileName != "NULL")
				{
					publicationName = String.Format(AlfaCore.Tr.Translate("Specified Publication File Name: {0}."), publicationFileName);
					WriteInfo(publicationName);
				}
				else
				{
					// ExecuteStandard strips a trailing ".zip" and adds it back after the optional
					// timestamp.
					publicationFileName = "Publication_File.zip";
					publicationName = String.Format(AlfaCore.Tr.Translate("Default Publication File Name: {0}."), publicationFileName);
					WriteInfo(publicationName);
				}

				string idocFolder = arguments["idocFolder"];
				if (!String.IsNullOrEmpty(idocFolder) && idocFolder != "NULL")
				{
					publicationName = String.Format(AlfaCore.Tr.Translate("Specified IDOC Folder: {0}."), idocFolder);
					WriteInfo(publicationName);
				}
				else
				{
					idocFolder = "IDOC:\\PUBLICATION_EVT\\";
					publicationName = String.Format(AlfaCore.Tr.Translate("Default Document Folder: {0}."), idocFolder);
					WriteInfo(publicationName);
				}

				string query = "";
				string customReportName = arguments["report"];
				// This check uses IsNullOrWhiteSpace, unlike the other arguments, so a
				// whitespace-only report name counts as unset. Its query is used only when no base
				// object is given.
				if (!string.IsNullOrWhiteSpace(customReportName) && customReportName != "NULL")
				{
					var customReport = ms.ReportManager.GetReport(customReportName);
					if (customReport != null)
					{
						query = customReport.Query;
					}
					else
					{
						throw new Exception(string.Format(AlfaCore.Tr.Translate("Report not found: {0}"), customReportName));
					}
				}

				ExecuteStandard(evtBase, pub_name, publicationFileName, idocFolder, concatenateDate, baseObject, query, attachToObjectsReportQuery, docCategoryForAttachment);

				var msg = string.Format(AlfaCore.Tr.Translate("Executed for {0}"), pub_name);
				WriteInfo(msg);
			}
			catch (Exception ex)
			{
				// The exception is logged to the job log and rethrown; the finally still closes
				// the heartbeat, the log and the execution.
				this.WriteError(ex);
				throw ex;
			}
			finally
			{
				this.EndHartbeat();
				this.EndLog();
				this.EndExecute();
			}
		}

		/// <summary>
		/// Loads the publication by name and collects the base objects, either from one parsed
		/// reference or from a report query. It optionally collects objects to attach to and checks
		/// the document category. It then builds a length-limited zip name and calls
		/// GeneratePublicationForEvent, turning that call's result into an exception, a warning or
		/// an info line.
		/// </summary>
		private void ExecuteStandard(QuanoLix.AlfaReference aEvtBaseRef,
									 string publicationName,
									 string publicationFileName,
									 string idocFolder,
									 string concatenateDate,
									 string baseObject,
									 string query,
									 string attachToObjectsReportQuery,
									 string docCategoryForAttachment)
		{
			if (aEvtBaseRef == null)
			{
				aEvtBaseRef = QuanoLix.AlfaReference.Empty;
			}
			// Publications are read from the database only while the in-memory list is empty.
			if (this.ms.PublicationManager.Publications.Count == 0) this.ms.PublicationManager.ReadFromDatabase();
			var pub = this.ms.PublicationManager.Publications.FindByName(publicationName);

			if (pub == null) throw new Exception(string.Format(AlfaCore.Tr.Translate("The specified publication {0} is invalid."), publicationName));

			var baseObjectRefs = new AlfaCore.AlfaRefArray();
			var attachToObjsRefs = new AlfaCore.AlfaRefArray();
			QuanoLix.AlfaReference reference = null;
			// An explicit base object takes precedence over the query. If the reference string
			// cannot be parsed, a translated error naming the value is thrown.
			if (!string.IsNullOrEmpty(baseObject))
			{
				try
				{
					reference = new QuanoLix.AlfaReference(baseObject);
					baseObjectRefs.Add(reference);
				}
				catch (Exception)
				{
					throw new Exception(string.Format(AlfaCore.Tr.Translate("The specified base Object {0} is invalid."), baseObject));
				}
			}
			else if (!string.IsNullOrEmpty(query))
			{
				var cre = new PrideRen.CustomReportExecutor(this.ms);
				// The query runs with the event base reference as context. Unlike the attach
				// objects below, the base rows are not de-duplicated.
				var rs = cre.ExecuteQuery(query, "", aEvtBaseRef, QuanoLix.AlfaReference.Empty, null, default(TimeSpan?));
				var msg = AlfaCore.Tr.Translate("Get base objects for publication from the report query.");
				WriteInfo(msg);
				baseObjectRefs = rs.GetRowsReferences();
			}
			else
			{
				throw new Exception(AlfaCore.Tr.Translate("Specify the Base Object attribute or Report with Query attribute to get base objects."));
			}

			//we have to fetch the objects to attach publication to       
			if (!String.IsNullOrEmpty(attachToObjectsReportQuery))
			{
				var cre = new PrideRen.CustomReportExecutor(this.ms);
				var rs = cre.ExecuteQuery(attachToObjectsReportQuery, "", aEvtBaseRef, QuanoLix.AlfaReference.Empty, null, default(TimeSpan?));


				attachToObjsRefs = rs.GetRowsReferences();
				// Duplicates and empty references are removed so the logged count, and the
				// category check below, reflect distinct real objects.
				attachToObjsRefs.RemoveDuplications();
				attachToObjsRefs.RemoveEmpty();

				string strMsg = string.Format(AlfaCore.Tr.Translate("Found {0} objects to attach the publication to."), attachToObjsRefs.Count);
				WriteInfo(strMsg);
			}

			if (!String.IsNullOrEmpty(docCategoryForAttachment))
			{
				//check valid document category
				if (this.ms.EnumManager.Enums.Count == 0) this.ms.EnumManager.ReadFromDatabase();
				var docCategories = ms.DocManager.GetDocumentCategories();

				if (!docCategories.Contains(docCategoryForAttachment))
				{
					throw new Exception(AlfaCore.Tr.Translate("Document Category not found: " + docCategoryForAttachment + ". Please use one of these values '" + docCategories.ToString(",") + "'"));
				}
			}
			else
			{
				// Without a category, attaching is allowed only when the attach query returned no
				// objects or was not given.
				if (attachToObjsRefs.Count > 0)
				{
					throw new Exception(AlfaCore.Tr.Translate("The document category for the attachment is not specified."));
				}
			}

			bool concDate = !String.IsNullOrEmpty(concatenateDate) && (concatenateDate.ToLower() == "true" || concatenateDate == "1");
			publicationFileName = publicationFileName.Trim();
			if (publicationFileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
			{
				// Example: "Report.ZIP" becomes "Report". Removing the extension here stops a name
				// like "Report.zip_yyyyMMdd_HHmmss.zip" from being built.
				publicationFileName = publicationFileName.Substring(0, publicationFileName.Length - ".zip".Length);
			}
			string datePrefix = concDate ? DateTime.Now.ToString("_yyyyMMdd_HHmmss") : string.Empty;

			int maxDocNameLength = ms.DocManager.MaximumDocumentNameLength;
			// The space left for the base name is the document name limit minus 4 for ".zip" and
			// minus 16 for the "_yyyyMMdd_HHmmss" stamp when it is used.
			int maxFileNameLength = maxDocNameLength - ".zip".Length - datePrefix.Length;

			// Example: with a limit of 50 and the stamp on, 30 characters are allowed.
			// "Quarterly_Report_For_All_Departments" (36 characters) is cut to 30, and stamp plus
			// ".zip" bring it to exactly 50.
			string trimStoredFileName = maxFileNameLength < publicationFileName.Length
												? publicationFileName.Substring(0, maxFileNameLength)
												: publicationFileName;
			string storedFileName = trimStoredFileName + datePrefix + ".zip";

			try
			{
				var folderReference = new PrideRen.AlfaPublicationGenerator(this.ms).GetEventPublicationFolder(idocFolder);
				var error = PrideRen.AlfaPublicationGenerator.GeneratePublicationForEvent(this.ms,
																									   publicationName,
																									   storedFileName,
																									   baseObjectRefs,
																									   idocFolder,
																									   docCategoryForAttachment,
																									   attachToObjsRefs,
																									   eventReference);

				// An error result aborts with its message. A warning is logged as a warning, and
				// any other non-empty message is logged as info.
				if (error.IsError)
				{
					throw new Exception(error.Message);
				}
				else if (error.IsWarning)
				{
					WriteWarning(error.Message);
				}
				else if (!string.IsNullOrEmpty(error.Message))
				{
					WriteInfo(error.Message);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}

	public class PublicationJob_OLD : AlfaCore.AlfaServerExecutable
	{
		public PublicationJob_OLD()
		{
		}

		public void Execute(RemoteProcedureCall aRPC)
		{
			BeginExecute(aRPC);

			try
			{
				this.StartLog();

				this.StartHartbeat(AlfaCore.Tr.Translate("Process is working..."));

				string publicationName = this.arguments["publication"];
				string singleDocument = this.arguments["singledocument"];
				string culture = this.arguments["culture"];
				// Starts from the invariant culture. An unknown culture name is only debug-logged
				// and leaves the invariant culture in place before SetMMCulture applies it.
				int _culture = AlfaCore.AlfaMultiCultureManager.Invariant;

				if (!string.IsNullOrEmpty(culture))
				{
					try
					{
						_culture = new System.Globalization.CultureInfo(this.arguments["culture"]).LCID;
					}
					catch (System.Exception exc)
					{
						QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, exc.Message, exc);
					}
				}
				this.ms.SetMMCulture(_culture);

				//remove default arguments
				this.arguments.Remove("base");
				this.arguments.Remove("context");
				this.arguments.Remove("current_user");
				this.arguments.Remove("current_profile");
				this.arguments.Remove("current_mandate");
				this.arguments.Remove("today");
				this.arguments.Remove("now");

				if (String.IsNullOrEmpty(publicationName))
				{
					throw new Exception(AlfaCore.Tr.Translate("Publication name must be defined."));
				}
				bool _singleDocument = false;
				try
				{
					// XmlConvert.ToBoolean accepts "true", "false", "1" or "0". A missing or other
					// value throws, which is caught, so single-document mode stays false.
					_singleDocument = System.Xml.XmlConvert.ToBoolean(singleDocument);
				}
				catch (System.Exception exc)
				{
					QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, exc.Message, exc);
				}

				// Builds one log line, such as "Command arguments: publication =X single document
				// =1 Locale ID (LCID)=127 ". Culture parts appear only when given.
				string strArgs = AlfaCore.Tr.Translate("Command arguments: ");
				strArgs = string.Format("{0}{1}{2} ", strArgs, AlfaCore.Tr.Translate("publication ="), publicationName);

				if (!String.IsNullOrEmpty(singleDocument))
				{
					strArgs = string.Format("{0}{1}{2} ", strArgs, AlfaCore.Tr.Translate("single document ="), singleDocument);
				}
				if (!String.IsNullOrEmpty(culture))
				{
					strArgs = string.Format("{0}{1}{2} ", strArgs, AlfaCore.Tr.Translate("culture ="), culture);
				}
				strArgs = string.Format("{0}{1}{2} ", strArgs, AlfaCore.Tr.Translate("Locale ID (LCID)="), _culture.ToString());
				WriteInfo(strArgs);


				var pub = this.ms.PublicationManager.GetPublicationDef(this.ms, publicationName);

				if (pub == null)
				{
					throw new Exception(String.Format(AlfaCore.Tr.Translate("Publication '{0}' has not been found."), publicationName));
				}


				var helper = new PrideRen.AlfaPublicationGenerator(this.ms);

				helper.SetInitialParameters(this.arguments);

				try
				{
					var error = helper.GeneratePublication(pub, null, _singleDocument);


					// A null result gives a null path, which flows into the upload and delete
					// below.
					var zipStoreReference = error?.PhysicalFilePath;

					// Any existing ALFA_IDOCUMENT row keyed by this call's Uid, with quotes
					// doubled, is removed before the zip is uploaded as Uid + ".zip". Re-running
					// under the same Uid therefore replaces the earlier upload.
					this.ms.ExecuteNativeSqlDirect(String.Format("DELETE FROM ALFA_IDOCUMENT WHERE REFSTR = '{0}'", (this.rpc.Uid + "").Replace("'", "''")), true);
					helper.UploadPublication(zipStoreReference, this.rpc.Uid + ".zip", pub.Name + DateTime.Now.ToString("yyyyMMdd_HHmmssffff") + ".zip", "Publication");

					try
					{
						// The local zip is removed after upload. A failure here is only
						// debug-logged and does not fail the job.
						System.IO.File.Delete(zipStoreReference);
					}
					catch (Exception exc)
					{
						QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, exc.Message, exc);
					}
				}
				finally
				{
					// Dispose runs even when generation or upload throws.
					helper.Dispose();
				}
			}
			catch (Exception ex)
			{
				// Errors are written to the job log but not rethrown, so the call returns normally
				// after a failure.
				this.WriteError(ex);
			}
			finally
			{
				this.EndHartbeat();
				this.EndLog();
				this.EndExecute();
			}
		}
	}

	public class RescanColorRulesJob : AlfaCore.AlfaServerExecutable
	{

		/// <summary>
		/// The lock is static, so at most one rescan runs at a time across all instances in the
		/// process. BeginExecute runs before the lock is taken.
		/// </summary>
		static readonly object lockObj = new object();

		public RescanColorRulesJob()
		{
		}

		public void Execute(RemoteProcedureCall aRPC)
		{
			BeginExecute(aRPC);

			lock (lockObj)
			{
				try
				{
					this.StartLog();

					this.StartHartbeat(AlfaCore.Tr.Translate("Process is working..."));

					var compatInvoker = new AlfaCore.AlfaSql("ColorRule", "", "");
					// Loads every ColorRule instance, and each one is executed below with empty
					// references.
					var insts = ms.GetDataSet(compatInvoker);
					WriteInfo(String.Format(AlfaCore.Tr.Translate("Rescan {0} color rules..."), insts.Count));

					int count = 0;
					for (int i = 0; i < insts.Count; i++)
					{
						// A failing rule is logged and skipped so the remaining rules still run.
						// count adds up what each ExecuteRule returns.
						try
						{
							var consRef = insts[i].Reference;
							var coloringRuleManager = new ColorRuleManager(ms.Context, consRef);

							count += coloringRuleManager.ExecuteRule(QuanoLix.AlfaReference.Empty, QuanoLix.AlfaReference.Empty);
						}
						catch (Exception ex)
						{
							WriteError(ex);
						}
					}

					string msg = string.Format(AlfaCore.Tr.Translate("{0} objects have been rescanned."), count);
					WriteInfo(msg);
				}
				catch (Exception ex)
				{
					this.WriteError(ex);
				}
				finally
				{
					this.EndHartbeat();
					this.EndLog();
					this.EndExecute();
				}
			}
		}
	}



	/// <summary>
	/// Removes the content-area sub-entries that point at deleted view configs, first from user
	/// content-area usages (JSON) and then from ObjectView GUI definitions (XML). It rewrites both
	/// through generated SQL and then deletes the config rows.
	/// </summary>
	public class RescanContentAreasBulk : AlfaCore.ContentAreaRepository.IRescanContentAreas
	{
		/// <summary>
		/// Null when the instance was built from a context only; the Write helpers then log only to
		/// the shared Jobs log.
		/// </summary>
		private AlfaCore.AlfaServerExecutable serverExecutable = null;
		private AlfaCore.IAlfaContext Cntx = null;

		public QuanoLix.AlfaStrArray TmpTablesToRemove { get; set; } = new QuanoLix.AlfaStrArray();

		private AlfaCore.AlfaModelSource ms;
		/// <summary>
		/// Separate connection opened per call and closed in the finally of
		/// RescanContentAreasAfterContentRepositoryItemDeletion.
		/// </summary>
		protected AlfaCore.AlfaDatabase instCountDB;
		/// <summary>
		/// Batch size for the chunked statement loop below.
		/// </summary>
		private int chunkSize = 500;
		private QuanoLix.AlfaStrArray errors = new QuanoLix.AlfaStrArray();

		public RescanContentAreasBulk(AlfaCore.AlfaServerExecutable se)
		{
			this.serverExecutable = se;
			Cntx = se.Cntx;
			ms = Cntx.ModelSource;
		}

		public RescanContentAreasBulk(AlfaCore.IAlfaContext cntx)
		{
			this.Cntx = cntx;
			ms = Cntx.ModelSource;
		}

		private void WriteError(string msg, Exception ex)
		{
			QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Jobs, msg, ex);
			if (this.serverExecutable != null) this.serverExecutable.WriteError(msg);
		}

		private void WriteError(string msg)
		{
			QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Jobs, msg, null);
			if (this.serverExecutable != null) this.serverExecutable.WriteError(msg);
		}

		private void WriteInfo(string msg)
		{
			QuanoLix.LogHelper.WriteInfo(QuanoLix.LogSubjects.Jobs, msg);
			if (this.serverExecutable != null) this.serverExecutable.WriteInfo(msg);
		}

		private void WriteWarning(string msg)
		{
			QuanoLix.LogHelper.WriteWarning(QuanoLix.LogSubjects.Jobs, msg);
			if (this.serverExecutable != null) this.serverExecutable.WriteWarning(msg);
		}

		/// <summary>
		/// Unlike the other helpers, debug lines never reach the job log.
		/// </summary>
		private void WriteDebug(string msg)
		{
			QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Jobs, msg, null);
		}

		public void RescanContentAreasAfterContentRepositoryItemDeletion(AlfaCore.AlfaRefArray refs)
		{
			// The name joins "TMP_", the GUID text from index 4 on, and a millisecond timestamp,
			// so each call gets its own table name.
			string RESC_TABLE = "TMP_" + QuanoLix.AlfaGuid.New().Substring(4) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");

			try
			{
				this.instCountDB = Cntx.ModelSource.CreateSpecificDbConnectionForADIFExecution();
				instCountDB.ModelSource = new AlfaCore.AlfaSecondaryModelSource(ms);

				// Drops any leftover table with that name before SELECT INTO creates it.
				this.instCountDB.DeleteTableIfExists(RESC_TABLE);

				var sqlCopyRows = "";
				// Snapshots the config rows before they are deleted at the end. SELECT INTO makes
				// a regular table, so later queries run through ms can join it.
				sqlCopyRows += " SELECT V.* INTO " + RESC_TABLE + " \r\n";
				sqlCopyRows += " FROM ALFA_VIEW_CONFIG V \r\n";
				sqlCopyRows += " WHERE REFSTR IN (" + AlfaCore.ExtendedDataSetHelper.GetInExpressionAsSplitString(refs) + ") ";

				this.instCountDB.ExecuteSql(sqlCopyRows);

				var sql = " SELECT T.CONFIG_NAME, T.VIEW_TYPE, T.VIEW_NAME, \r\n " +
						  " CA.REFSTR, CA.CONTENT, CA.LAYOUT \r\n";

				sql += " FROM ALFA_CONTENTAREA_USAGE CA, " + RESC_TABLE + " T \r\n";
				// CHARINDEX matches the config name anywhere in the content, so a name contained
				// in a longer one also matches. The exact ConfigName test below decides which
				// sub-entries go.
				sql += " WHERE CHARINDEX(T.CONFIG_NAME, CA.CONTENT,0) > 0";
				sql += " AND ISNULL(IS_EXPAND_CONFIG,0) = 0 ";
				var rs = ms.GetDataSetSql(sql);

				// One usage row can match several deleted configs. The cache keeps the edited view
				// so later rows build on earlier removals. Each row still adds a statement, and
				// the last one carries every removal.
				var cache = new Dictionary<QuanoLix.AlfaReference, QuanoLix.AlfaObjectViewDef>();
				var sqlToExecute = new QuanoLix.AlfaStrArray();

				for (int jj = 0; jj < rs.Count; jj++)
				{
					var objectRef = rs.GetReference(jj, "REFSTR");
					var configName = rs.GetString(jj, "CONFIG_NAME");
					var viewType = rs.GetString(jj, "VIEW_TYPE");
					var viewName = rs.GetString(jj, "VIEW_NAME");
					var content = rs.GetString(jj, "CONTENT");
					var layout = rs.GetString(jj, "LAYOUT");

					QuanoLix.AlfaObjectViewDef viewDef = null;
					if (cache.ContainsKey(objectRef)) viewDef = cache[objectRef];
					else QuanoLix.JsonUtils.DeserializeObject<QuanoLix.AlfaObjectViewDef>(content, out viewDef, true);

					// Both loops run backwards so RemoveAt does not shift the indexes still to be
					// visited. A sub-entry is removed only when its name, config name and type
					// text all match the snapshot row.
					for (int ii = viewDef.Entries.Count - 1; ii >= 0; ii--)
					{
						for (int j = viewDef.Entries[ii].SubEntries.Count - 1; j >= 0; j--)
						{
							var sub = viewDef.Entries[ii].SubEntries[j];
							if (sub.Name != viewName) continue;
							if (sub.ConfigName != configName) continue;
							if (sub.Type.ToString() != viewType) continue;

							viewDef.Entries[ii].SubEntries.RemoveAt(j);
							if (viewDef.Entries[ii].Type == AlfaViewEntry.Types.Page)
							{
								AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.AdaptCaLayout(viewDef, viewDef.Entries[ii], sub, false);
							}
						}
					}

					// The row's LAYOUT column is preferred; otherwise the view's own user-defined
					// layout is used to regenerate the layout.
					if (!String.IsNullOrEmpty(layout))
					{
						PrideRen.CALayout layoutDef = Newtonsoft.Json.JsonConvert.DeserializeObject<PrideRen.CALayout>(layout);
						AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.RegenerateLayout(viewDef, layoutDef);
					}
					else
					{
						if (!String.IsNullOrEmpty(viewDef.UserDefinedLayout))
						{
							PrideRen.CALayout layoutDef = Newtonsoft.Json.JsonConvert.DeserializeObject<PrideRen.CALayout>(viewDef.UserDefinedLayout);
							AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.RegenerateLayout(viewDef, layoutDef);
						}
					}

					cache[objectRef] = viewDef;


					//serialize and add to sql
					var sqlLine = AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.PushContentAreaToUserContentAreaConfig(Cntx.ModelSource, viewDef, objectRef, layout);
					sqlToExecute.Add(sqlLine);
				}
				// Cleared because the second pass keys its cache on ALFA_GUIDEF references.
				cache.Clear();

				sql = " SELECT T.CONFIG_NAME, T.VIEW_TYPE, T.VIEW_NAME, \r\n " +
						  " CA.REFSTR, CA.CONTENT \r\n";
				sql += " FROM ALFA_GUIDEF CA, " + RESC_TABLE + " T \r\n";
				sql += " WHERE CHARINDEX(T.CONFIG_NAME, CA.CONTENT, 0) > 0 \r\n";
				sql += " AND CA.A_TYPE = 'ObjectView'";

				rs = ms.GetDataSetSql(sql);

				for (int jj = 0; jj < rs.Count; jj++)
				{
					var objectRef = rs.GetReference(jj, "REFSTR");
					var configName = rs.GetString(jj, "CONFIG_NAME");
					var viewType = rs.GetString(jj, "VIEW_TYPE");
					var viewName = rs.GetString(jj, "VIEW_NAME");
					var content = rs.GetString(jj, "CONTENT");

					// Cached views are reused. Otherwise a new view is filled from the XML
					// content, and its Reference is set from the row.
					QuanoLix.AlfaObjectViewDef viewDef = new QuanoLix.AlfaObjectViewDef();
					if (cache.ContainsKey(objectRef)) viewDef = cache[objectRef];
					else QuanoLix.XmlSerializableUtils.ReadXml(viewDef, content);

					viewDef.Reference = objectRef;
					for (int ii = viewDef.Entries.Count - 1; ii >= 0; ii--)
					{
						for (int j = viewDef.Entries[ii].SubEntries.Count - 1; j >= 0; j--)
						{
							var sub = viewDef.Entries[ii].SubEntries[j];
							if (sub.Name != viewName) continue;
							if (sub.ConfigName != configName) continue;
							if (sub.Type.ToString() != viewType) continue;

							viewDef.Entries[ii].SubEntries.RemoveAt(j);
							if (viewDef.Entries[ii].Type == AlfaViewEntry.Types.Page)
							{
								AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.AdaptCaLayout(viewDef, viewDef.Entries[ii], sub, false);
							}
						}
					}

					if (!String.IsNullOrEmpty(viewDef.UserDefinedLayout))
					{
						PrideRen.CALayout layoutDef = Newtonsoft.Json.JsonConvert.DeserializeObject<PrideRen.CALayout>(viewDef.UserDefinedLayout);
						AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.RegenerateLayout(viewDef, layoutDef);
					}

					//serialize and add to sql
					var sqlLine = AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.PushContentAreaToExpandCommand(Cntx.ModelSource, viewDef);
					sqlToExecute.Add(sqlLine);

					cache[objectRef] = viewDef;
				}

				if (sqlToExecute.Count > 0)
				{
					try
					{
						// All collected statements are sent in one call, and the list is emptied
						// in the finally even if that call throws.
						this.Cntx.ModelSource.ExecuteNativeSqlDirect(sqlToExecute, true);
					}
					finally
					{
						sqlToExecute.Clear();
					}
				}

				if (sqlToExecute.Count > 0)
				{
					var sqlToExecute2 = new QuanoLix.AlfaStrArray();
					for (int ii = 0; ii < sqlToExecute.Count; ii++)
					{
						sqlToExecute2.Add(sqlToExecute[ii]);
						// Sends statements in batches of chunkSize. For example, 1200 statements
						// go as 500 and 500, and the last 200 are sent after the loop.
						if (sqlToExecute2.Count >= this.chunkSize)
						{
							try
							{
								this.Cntx.ModelSource.ExecuteNativeSqlDirect(sqlToExecute2, true);
							}
							finally
							{
								sqlToExecute2.Clear();
							}
						}
					}
					if (sqlToExecute2.Count > 0)
					{
						try
						{
							this.Cntx.ModelSource.ExecuteNativeSqlDirect(sqlToExecute2, true);
						}
						finally
						{
							sqlToExecute2.Clear();
						}
					}
				}

				// Runs only after the views are rewritten, so if any step above throws, the config
				// rows are kept. Rows are found through the snapshot because their REFSTR values
				// are gone from nothing else.
				var deleteSql = "DELETE FROM ALFA_VIEW_CONFIG WHERE REFSTR IN (SELECT REFSTR FROM " + RESC_TABLE + ") ";
				this.Cntx.ModelSource.DB.ExecuteSql(deleteSql);
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// The temp table name is recorded even on failure, and this method does not drop
				// the table. The dedicated connection is closed and cleared so a later call opens
				// a new one.
				this.TmpTablesToRemove.Add(RESC_TABLE);
				if (this.instCountDB != null)
				{
					this.instCountDB.Close();
					this.instCountDB = null;
				}
			}
		}


	}
}
