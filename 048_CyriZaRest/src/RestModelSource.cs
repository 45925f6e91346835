/*
 * Serves REST API calls for this model source. Each entry point first checks the caller's rights,
 * through CheckRestMethodAccess or the report usage tables, and then passes the work to the
 * workflow, ADIF, event or document managers. Their ErrorState or lookup results are copied into a
 * response object. ADIF import and export create a fresh session token and return it, and the
 * status and log calls later look up a session token in ALFA_ADIF_SESSION or the event bus.
 * Document upload, download and listing move files between a local directory given by the caller
 * and the document store, and they check folder rights and allowed file extensions along the way.
 * The parse helpers turn malformed date or time strings into a RestException with code 941 that
 * names the expected format.
 */
#nullable disable
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Data;
using System.Globalization;
using AlfaCore;
using AlfaCore.Events;
using QuanoLix;
using AlfaCore.Rest;
using AlfaCore.Rest.v2;
using System.Data.Common;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Linq;
using System.Security.Authentication;
using System.Data.SqlTypes;
using System.Transactions;
using AlfaCore.ADIF;
using static AlfaCore.AlfaWorkflowTemplate;
using MibeNor;
using _jCore = AlfaCore;

namespace CyriZa.Rest
{
public sealed partial class RestModelSource : AlfaSecondaryModelSource
{
	#region misc
	/// <summary>
	/// Stores one culture's translation of a property value. A null value clears that culture's
	/// entry and returns before the type is looked at. Text values are cut to aProp.Size, Memo
	/// values are stored whole, and any other property type stores nothing.
	/// </summary>
	public void PutInstanceValueTranslation(AlfaInstance anInst, AlfaProperty aProp, object aNewVal, int iCulture)
	{
		AlfaValue value = anInst.GetValue(aProp.Name);

		if (aNewVal == null)
		{
			value.ClearTranslation(iCulture);
			return;
		}
		AlfaValueType type = aProp.Type;
		switch (type)
		{
			default:
				// should not happen
				break;
			case AlfaValueType.Text:
				{
					string str = aNewVal.ToString();
					// Truncation keeps the first Size characters. For example, with Size 5, "Hallo
					// Welt" becomes "Hallo".
					if (str.Length > aProp.Size)
					{
						str = str.Substring(0, aProp.Size);
					}
					// The translation array is created on the first translation. The cast on the
					// next line needs TranslatedDatum to be an AlfaTrValueArray.
					if (value.TranslatedDatum == null)
					{
						value.TranslatedDatum = new AlfaTrValueArray();
					}
					((AlfaTrValueArray)value.TranslatedDatum).Add(str, iCulture);
					break;
				}
			case AlfaValueType.Memo:
				{
					// No length limit is applied here, unlike the Text case.
					string str = aNewVal.ToString();
					if (value.TranslatedDatum == null)
					{
						value.TranslatedDatum = new AlfaTrValueArray();
					}
					((AlfaTrValueArray)value.TranslatedDatum).Add(str, iCulture);
					break;
				}
		}
	}
	#endregion

	#region helper methods
	/// <summary>
	/// Parses month/day/year with the invariant culture. ParseExact needs two-digit month and day
	/// and a four-digit year, so a month written without its leading zero fails.
	/// </summary>
	private DateTime ParseDateWindows(string aVal)
	{
		try
		{
			return DateTime.ParseExact(aVal, "MM/dd/yyyy", CultureInfo.InvariantCulture);
		}
		catch (Exception ex) 
		{
			LogHelper.WriteDebug(LogSubjects.REST, ex.Message, ex);
			// The parse exception itself is only written to the debug log. The caller gets a
			// RestException whose details give the expected format.
			throw new RestException(new RestError(941, "update") { details = " valid format: MM/dd/yyyy" }); // RestError.InvalidValue
		}

	}


	/// <summary>
	/// Accepts only the year-month-day form with dashes. Any time part or other separator makes
	/// ParseExact throw, which is turned into error 941.
	/// </summary>
	private DateTime ParseDate(string aVal)
	{
		try
		{
			return DateTime.ParseExact(aVal, "yyyy-MM-dd", CultureInfo.InvariantCulture); // Date are always transmitted in SQL format
		}
		catch (Exception ex)
		{
			LogHelper.WriteDebug(LogSubjects.REST, ex.Message, ex);
			throw new RestException(new RestError(941, "update") { details = " valid format: yyyy-MM-dd" }); // RestError.InvalidValue
		}
	}


	/// <summary>
	/// Parses a 24-hour time with seconds, such as "14:05:00". Because the pattern has no date
	/// part, the returned DateTime carries the current date.
	/// </summary>
	private DateTime ParseTime(string aVal)
	{
		try
		{
			return DateTime.ParseExact(aVal, "HH:mm:ss", CultureInfo.InvariantCulture); // Date are always transmitted in SQL format
		}
		catch (Exception ex)
		{
			LogHelper.WriteDebug(LogSubjects.REST, ex.Message, ex);
			throw new RestException(new RestError(941, "update") { details = " valid format: HH:mm:ss" }); // RestError.InvalidValue
		}
	}


	/// <summary>
	/// Like ParseDateWindows, but hours and minutes must follow after a single space. Seconds are
	/// not accepted.
	/// </summary>
	private DateTime ParseDateTimeWindows(string aVal)
	{
		try
		{
			return DateTime.ParseExact(aVal, "MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);
		}
		catch (Exception ex) 
		{
			LogHelper.WriteDebug(LogSubjects.REST, ex.Message, ex);
			throw new RestException(new RestError(941, "update") { details = " valid format: MM/dd/yyyy HH:mm" });
		}
	}


	/// <summary>
	/// Needs exactly three fraction digits. A value like "…12:00:00" without ".fff" fails and is
	/// reported as error 941.
	/// </summary>
	private DateTime ParseDateTime(string aVal)
	{
		try
		{
			return DateTime.ParseExact(aVal, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture); // Date are always transmitted in SQL format
		}
		catch (Exception ex)
		{
			LogHelper.WriteDebug(LogSubjects.REST, ex.Message, ex);
			throw new RestException(new RestError(941, "update") { details = " valid format: yyyy-MM-dd HH:mm:ss.fff" });
		}
	}


	/// <summary>
	/// Doubles every single quote so the token can be placed inside a quoted SQL literal in the
	/// session queries below. A null token returns null.
	/// </summary>
	private static string EscapeSessionToken(string aToken)
	{
		return aToken == null ? null : aToken.Replace("'", "''");
	}
	#endregion

	#region REST methods

    /// <summary>
	/// Checks whether a particular report can be called by the current user.
	/// </summary>
	/// <param name="aReport">a report to check</param>
	private bool IsReportAccessible(AlfaReport aReport)
	{
		// A missing report is treated as not accessible rather than throwing.
		if (aReport == null)
			return false;

		// Passes state and visibility as strings so the overload can parse them. This lets callers
		// that only hold a reference use the same checks.
		return IsReportAccessible(aReport.Reference, aReport.State.ToString(), aReport.CheckRights, aReport.Visibility.ToString());
	}


	/// <summary>
	/// Checks whether a particular report can be called by the current user.
	/// </summary>
	/// <param name="aReport">a report reference</param>
	private bool IsReportAccessible(AlfaReference aReport, string aState, bool bCheckRights, string aVisibility)
	{
		// Checks run in this order: report state and instance rights (only for ALFA_REPORT
		// objects), then visibility, then usage exclusions for the profile, then for the user,
		// then for the groups. The first failing check returns false.
		AlfaReference userRef = this.user.Reference;
		AlfaReference profileRef = this.user.CurrentProfile.Reference;
		AlfaRefArray userGroupsArray = this.Context.GetRefArrayValue(userRef, "UserGroups");
		// Usage entries for the user, the current profile and the user's groups are read in one
		// call. They are narrowed to this report further down.
		AlfaReportUsageArray usageArray = AlfaReportManager.ReadUsageForUser(Context, userRef, profileRef, userGroupsArray);
		if (Context.IsA(aReport, "ALFA_REPORT"))
		{
			AlfaReport.States state = AlfaReport.States.Plan;
			// Only a state string that parses to Active lets the check continue.
			Enum.TryParse(aState, out state);
			if (state != AlfaReport.States.Active)
				return false;
			// With bCheckRights set, anything below Master rights on the report instance denies
			// access.
			if (bCheckRights == true &&
				Context.RightsManager.GetInstanceRights(aReport) != AccessRights.Master) //no general permission on the report itself
			{
				return false;
			}
		}

		Visibility visibility = Visibility.Visible;
		// Only a visibility string that parses to Hidden denies access at this step.
		Enum.TryParse(aVisibility, out visibility);
		if (visibility == Visibility.Hidden)
			return false;

		// Holds the usage entries that belong to this report only.
		AlfaReportUsageArray aArray = new AlfaReportUsageArray();

		//find usages for subject
		usageArray.FindByReport(aReport, aArray);

		//search for profile rights
		AlfaReportUsage map = aArray.FindByOwner(profileRef);
		// An Excluded entry for the current profile denies access even if the user or a group has
		// no exclusion.
		if (map != null && map.Type == AlfaReportUsage.Types.Excluded)
			return false;

		//search for personal rights
		map = aArray.FindByOwner(userRef);
		if (map != null && map.Type == AlfaReportUsage.Types.Excluded)
			return false;

		//verify no deny ack from groups
		if (userGroupsArray.Count == 0) //I'm not a member of any group
			return true;

		// One group without an Excluded entry is enough. For example, with groups A and B, where A
		// is excluded and B has no entry, the loop breaks at B and grants access. If both are
		// excluded, it returns false.
		bool accessAllowed = false;
		for (int i = 0; i < userGroupsArray.Count; i++)
		{
			map = aArray.FindByOwner(userGroupsArray[i]);
			if (map != null && map.Type == AlfaReportUsage.Types.Excluded)
				continue;
			else
			{
				accessAllowed = true;
				break;
			}
		}
		return accessAllowed;
	}


	/// <summary>
	/// Throws REST_ERROR_REPORT_NOT_ALLOWED when the report is not enabled for the API, not Active,
	/// or not accessible to the current user. The last two cases add a translated reason.
	/// </summary>
	public void Rest_CheckReport(AlfaReport aReport)
	{
		if (aReport.ApplicableForApi == false)
		{
			throw new RestException(AlfaError.REST_ERROR_REPORT_NOT_ALLOWED);
		}
		if (aReport.State != AlfaReport.States.Active)
			throw new RestException(AlfaError.REST_ERROR_REPORT_NOT_ALLOWED, aReport.Name, Tr.Translate("Report is not active."));
		if (!IsReportAccessible(aReport) == true)
		{
			throw new RestException(AlfaError.REST_ERROR_REPORT_NOT_ALLOWED, aReport.Name, Tr.Translate("You do not have permission to access the configured report."));
		}
	}
	#endregion

	#region manager methods for rest api calls and event tasks

	/// <summary>
	/// reads an ADIF scheme and checks that it may be run through the REST API
	/// </summary>
	/// <param name="aScheme">name of the scheme</param>
	/// <exception cref="TorlafenSystemException"></exception>
	public ADIF_Scheme CheckAdifSchemeForREST(string aScheme)
	{
		// Validates in a fixed order: the name is present, the scheme exists, the caller has
		// ADIFAPI rights, and the scheme is applicable for the API. Whichever way the category
		// check goes, the same ADIFAPI access check runs.
		if (string.IsNullOrEmpty(aScheme))
			throw new AlfaSystemException(Tr.Translate("The Scheme field is mandatory and is missing for the service call."));
		ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(Context, aScheme);
		if (scheme == null)
			throw new AlfaSystemException(string.Format(Tr.Translate("The ADIF scheme {0} has not been found."), aScheme));
		if (AlfaCore.MMUseCaseManager.CheckADIFCategory(this, AlfaCore.MMUseCaseManager.UseCases.ADIFSchemes, scheme.Category))
		{
			CheckRestMethodAccess(RestEndPointMethods.ADIFAPI, AlfaError.REST_ERROR_ADIF_API_ACCESS_DENIED);
		}
		else
		{
			CheckRestMethodAccess(RestEndPointMethods.ADIFAPI, AlfaError.REST_ERROR_ADIF_API_ACCESS_DENIED);
		}
		if (scheme.ApplicableForApi == false)
			throw new AlfaSystemException(string.Format(Tr.Translate("The ADIF scheme {0} is not applicable for REST API."), aScheme));
		return scheme;
	}

	/// <summary>
	/// Starts workflows from the named template once the caller has WorkflowAPI rights and the
	/// template exists, is enabled for the API and is active.
	/// </summary>
	[AlfaMethod("RestApi", "OnExecuteRestMethod")]
	public RestWorkflowResponse Rest_Workflow(RestWorkflowRequest aRequest)
	{
		CheckRestMethodAccess(RestEndPointMethods.WorkflowAPI, AlfaError.REST_ERROR_WORKFLOWAPI_ACCESS_DENIED);
		AlfaWorkflowTemplate wft = AlfaWorkflowManager.ReadFromDatabase(this, aRequest.WorkflowTemplate);
		if (wft == null)
			throw new AlfaSystemException(string.Format(Tr.Translate("Workflow template {0} has not been found."), aRequest.WorkflowTemplate));
		if (wft.ApplicableForApi == false)
			throw new AlfaSystemException(string.Format(Tr.Translate("Workflow template {0} is not applicable for REST API."), wft.Name));
		if (wft.IsActive == false)
			throw new AlfaSystemException(string.Format(Tr.Translate("Workflow template {0} is not in an active state."), wft.Name));

		// Only the internal endpoint with a RestInternalWorkflowRequest may replace the template's
		// base or source SQL. The replacement changes only the in-memory template read above.
		// Either non-blank value also switches AutomaticalStart on.
		if (EndPoint == RestEndPoints.Internal)
		{
			RestInternalWorkflowRequest intReq = aRequest as RestInternalWorkflowRequest;
			if (intReq != null)
			{
				if (!String.IsNullOrWhiteSpace(intReq.BaseObjectsSql))
				{
					wft.BaseObjectsSql = intReq.BaseObjectsSql;
					wft.AutomaticalStart = true;
				}
				if (!String.IsNullOrWhiteSpace(intReq.SourceObjectsSql))
				{
					wft.SourceObjectsSql = intReq.SourceObjectsSql;
					wft.AutomaticalStart = true;
				}
			}

		}

		RestWorkflowResponse res = new RestWorkflowResponse();

		// Collects the started workflows. Its Count becomes the number in the result message, so 3
		// started workflows give "3 new workflows have been created."
		AlfaRefArray staArray = new AlfaRefArray(1000);

		// the restApi method OnEventXXX of the whft must contains the configuration to allow or disallow the start,
		// so we can allow automatically here.
		AlfaWorkflowManager.StartAutomaticalWorkflows(this, wft, Context.LogWriter, staArray, true, null);

		res.ResultMessage = string.Format(Tr.Translate("{0} new workflows have been created."), staArray.Count);

		return res;

	}


	/// <summary>
	/// ADIF Import S2, call from ADIF_SchemeManager.PerformREST_ADIFImport_S1
	/// </summary>
	/// <exception cref="TorlafenSystemException"></exception>
	[AlfaMethod("RestApi", "OnExecuteRestMethod")]
	public RestAdifResponse Rest_AdifImport(RestAdifImportRequest request, string impDir = "")
	{
		// The cast with 'as' turns an existing scheme of another kind, such as an export scheme,
		// into null. That case is then reported with the same "not found" message.
		ADIF_ImportScheme impScheme = CheckAdifSchemeForREST(request.Scheme) as ADIF_ImportScheme;
		if (impScheme == null)
			throw new AlfaSystemException(string.Format(Tr.Translate("The ADIF scheme {0} has not been found."), request.Scheme));

		//for metadata imports or schemes with "No importfolder" option the source file must exists at rest time
		ADIF_Import.CheckRequestSourceContent(request, this.Context, impDir);

		// Each call gets a new session token. The token is returned to the caller, who can use it
		// for status and log requests.
		ADIF_Arguments args = new ADIF_Arguments()
		{
			SessionToken = AlfaGuid.New(),
			Guid = AlfaGuid.New(), // injected from call to manager
			Scheme = request.Scheme,
			Synchron = request.Synchron,
			SynchronTimeout = request.SynchronTimeout,
			Verbose = request.Verbose,
			WithoutCommit = request.WithoutCommit,
			InternalArgs = request.InternlArgs,
			DeleteImportZip = request.DeleteImportFile,
			EventCallbackID = request.EventCallbackID,
			EventBaseObject = request.EventBaseObject,
			EventRestUserName = request.EventRestUserName,
			EventRestPassword = request.EventRestPassword,
			EventRestService = request.EventRestService,
			IDocFile = request.ImportFileName,
			ReadTables = request.ReadTables,
			WriteTables = request.WriteTables,
			IndexTables = request.IndexTables,
			ParseUserArgs = request.ParseUserArgs,
		};
		// User arguments are added after the initializer so that ParseUserArgs is already set on
		// args.
		args.SetUserArgs(request.UserArgs);

		RestAdifResponse res = new RestAdifResponse();
		res.EstimatedExecutionTime = impScheme.EstimatedExecutionTime;
		res.SessionToken = args.SessionToken;

		// Runs the import for this scheme. The outcome is returned only as a message and a success
		// flag.
		ErrorState err = new ADIF_SchemeManager(this).RunImport_REST(impScheme, args);

		res.ResultMessage = err.Message;
		res.Successful = err.IsOk;

		return res;
	}

	[AlfaMethod("RestApi", "OnExecuteRestMethod")]
	public RestAdifExportResponse Rest_AdifExport(RestAdifExportRequest request, string expDir = "")
	{
		// Unlike the import, the arguments are built before the scheme is checked. A failed check
		// discards them.
		ADIF_Arguments args = new ADIF_Arguments()
		{
			SessionToken = AlfaGuid.New(),
			Guid = AlfaGuid.New(), // injected from call to manager
			Scheme = request.Scheme,
			Synchron = request.Synchron,
			SynchronTimeout = request.SynchronTimeout,
			Verbose = request.Verbose,
			WithoutCommit = request.WithoutCommit,
			InternalArgs = request.InternlArgs,
			EventCallbackID = request.EventCallbackID,
			EventBaseObject = request.EventBaseObject,
			EventRestUserName = request.EventRestUserName,
			EventRestPassword = request.EventRestPassword,
			EventRestService = request.EventRestService,
			IDocFile = request.ExportFileName,
			IDocFolder = request.FolderPath,
			ReadTables = request.ReadTables,
			WriteTables = request.WriteTables,
			IndexTables = request.IndexTables,
			ParseUserArgs = request.ParseUserArgs,
		};

		// An import scheme or any other non-export scheme casts to null and ends the call here.
		ADIF_ExportScheme expScheme = CheckAdifSchemeForREST(args.Scheme) as ADIF_ExportScheme;
		if (expScheme == null)
			throw new AlfaSystemException(string.Format(Tr.Translate("The ADIF scheme {0} has not been found."), args.Scheme));

		RestAdifExportResponse res = new RestAdifExportResponse();
		res.SessionToken = args.SessionToken;
		res.EstimatedExecutionTime = expScheme.EstimatedExecutionTime;
		
		args.SetUserArgs(request.UserArgs);
		args.SetWaitTime("");

		// the target folder given in the request must exist and be writable for the current user
		if (!String.IsNullOrWhiteSpace(request.FolderPath))
		{
			DocNodeInfo folder = DocManager.FindFolderByPath(request.FolderPath);
			if (folder == null)
			{
				throw new AlfaSystemException(Tr.Translate("The document folder specified for the API call has not been found. The call has been terminated."));
			}
			if (folder.IsVirtualRoot || !HasRightsOnIDoc(folder, IDocRights.EditItems))
			{
				throw new AlfaSystemException(Tr.Translate("You do not have permissions for the requested folder."));
			}
		}

		string targetFile = "";
		ErrorState err = new ADIF_SchemeManager(this).RunExport_REST(expScheme, args, expDir, ref targetFile);

		// The export file is returned only for a synchronous call that succeeded. Otherwise
		// ExportFile stays unset, and the caller has to rely on the message and the session token.
		if (request.Synchron == true && err.IsOk == true)
		{
			res.ExportFile = targetFile;
		}

		res.ResultMessage = err.Message;
		res.Successful = err.IsOk;

		return res;
	}

	public RestAdifSessionStatusResponse Rest_AdifSessionStatus(RestAdifSessionStatusRequest request)
	{

		// Looks up a session by token. It checks ALFA_ADIF_SESSION first. If nothing is found
		// there and jobs run as events, it checks the event bus. Otherwise it throws
		// REST_ERROR_ADIF_SESSION_NOTFOUND.
		CheckRestMethodAccess(RestEndPointMethods.ADIFAPI, AlfaError.REST_ERROR_ADIF_API_ACCESS_DENIED); // same right as export for status check

		RestAdifSessionStatusResponse res = new RestAdifSessionStatusResponse();

		string sql = @"SELECT REFSTR,SESSION_ID,SCHEME_NAME,START_TIME,END_TIME,STATUS,ESTIMATEDEXECUTIONTIME,IDOC_FOLDER,IDOC_FILE,LOG
									FROM ALFA_ADIF_SESSION
									WHERE SESSION_TOKEN = '" + EscapeSessionToken(request.SessionToken) + @"'";
		AlfaDataSet ds = GetDataSetSql(sql);
		if (ds.Count > 0)
		{
			// Session was found on active repository

			res.SessionID = ds.GetString(0, "SESSION_ID");
			res.SchemeName = ds.GetString(0, "SCHEME_NAME");
			res.Start = ds.GetDate(0, "START_TIME");
			res.End = res.End = ds.GetDate(0, "END_TIME");
			res.Status = ds.GetString(0, "STATUS");
			int estTime = ds.GetInt(0, "ESTIMATEDEXECUTIONTIME");
			// A stored estimate of zero or less leaves the response's default value unchanged.
			if (estTime > 0)
				res.EstimatedExecutionTime = estTime;
			res.IDOCPath = ds.GetString(0, "IDOC_FOLDER");
			res.IDOCFileName = ds.GetString(0, "IDOC_FILE");
			// Log only reports whether non-blank log text exists. The text itself is delivered by
			// Rest_AdifLog.
			res.Log = !String.IsNullOrWhiteSpace(ds.GetString(0, "LOG"));
		}
		else
		{
			// No session found , check if this is an event status call
			// An event session always exists at least waiting in TORLAFEN_EVENT_BUS with event parameter containing the session token (see ADIF_SchemeManager:RunIDOC_REST)

			if (Alias.ExecuteJobAsEvent == false)
				// Session not found and jobs are not executed as events
				throw new RestException(AlfaError.REST_ERROR_ADIF_SESSION_NOTFOUND);

			// The LIKE pattern with wildcards on both sides matches the token anywhere inside
			// EVENT_ARGS. Only the first matching row is used, and it fills only the scheme name,
			// start and status.
			sql = @"SELECT REFSTR,NAME,STATE,START_TIME FROM ALFA_EVENT_BUS WHERE EVENT_ARGS LIKE '%" + EscapeSessionToken(request.SessionToken) + "%'";
			ds = GetDataSetSql(sql);

			if (ds.Count == 0)
				// Session not found on active repository and not on job server
				throw new RestException(AlfaError.REST_ERROR_ADIF_SESSION_NOTFOUND);

			// event found
			res.SchemeName = ds.GetString(0, "NAME");
			res.Start = ds.GetDate(0, "START_TIME");
			res.Status = ds.GetString(0, "STATE");

		}

		return res;
	}


	/// <summary>
	/// Method is called in REST_Endpoint after file created to finish file transfer
	/// </summary>
	[AlfaMethod("RestApi", "OnExecuteRestMethod")]
	public RestAdifLogResponse Rest_AdifLog(RestAdifLogRequest request, string targetDir)
	{
		// Writes the stored LOG of the session into targetDir as "<token>.log". For example, token
		// "abc" gives "abc.log". The path is returned as ExportFile.
		CheckRestMethodAccess(RestEndPointMethods.ADIFAPI, AlfaError.REST_ERROR_ADIF_API_ACCESS_DENIED); // same right as export for status check

		string sql = @"SELECT REFSTR,LOG 
									FROM ALFA_ADIF_SESSION
									WHERE SESSION_TOKEN = '" + EscapeSessionToken(request.SessionToken) + @"'";

		AlfaDataSet ds = GetDataSetSql(sql);
		if (ds.Count == 0)
			throw new RestException(AlfaError.REST_ERROR_ADIF_SESSION_NOTFOUND);

		RestAdifLogResponse res = new RestAdifLogResponse();

		string log = ds.GetString(0, "LOG");
		// create the target resultlog file as result file for the external caller
		// see RestEndpoint.HandleApiCallForHttpContext
		res.ExportFile = Path.Combine(targetDir, request.SessionToken + ".log");
		// AppendText adds to an existing file instead of replacing it. A second call with the same
		// directory and token therefore appends the log again.
		using (StreamWriter sw = System.IO.File.AppendText(res.ExportFile))
		{
			sw.Write(log);
		}
		return res;

	}


	/// <summary>
	/// Finishes the event named in the request. The request's Error flag sets both State and
	/// CallbackState to ERROR, otherwise both are set to FINISHED, and the caller's message is
	/// kept.
	/// </summary>
	public void Rest_EventCallback(RestEventCallbackRequest request)
	{
		// Callback from EventExecution.CallRestService or EventBusManager (use case TASK complete)
		AlfaReference eventID = new AlfaReference(request.EventID);
		Event evt = eventManager.ReadEvent(eventID);
		if (evt == null)
			throw new AlfaSystemException(Tr.Translate("Event not found."));
		// determine state
		EventExecStatus status = new EventExecStatus()
		{
			State = request.Error ? EventStates.ERROR : EventStates.FINISHED,
			CallbackState = request.Error ? EventStates.ERROR : EventStates.FINISHED,
			CallbackMessage = request.Message
		};
		eventManager.FinishEvent(evt, status);
	}

	[AlfaMethod("RestApi", "OnExecuteRestMethod")]
	public RestIDocUploadResponse Rest_IDocUpload(RestIDocUploadRequest request, string localFile)
	{
		// Renames the uploaded local file to request.Name in the same directory and then imports
		// it into the target document folder. Rights and extension checks run along the way.
		CheckRestMethodAccess(RestEndPointMethods.IDocUpload, AlfaError.REST_ERROR_IDOCUPLOAD_API_ACCESS_DENIED);

		RestIDocUploadResponse res = new RestIDocUploadResponse();

		FileInfo fi = new FileInfo(localFile);
		string targetFile = Path.Combine(fi.DirectoryName, request.Name);
		string srcFileName = request.Name;
		String[] split = srcFileName.Split('.');
		// A name with more than one dot, such as "a.b.pdf", is rejected.
		if (split.Length > 2)
		{
			// Invalid File name - no resulting excerp supported
			throw new Exception(String.Format(Tr.Translate("Invalid file name: {0}."), srcFileName));
		}
		// A name without a dot takes the local file's extension. For example, local file "x.tmp"
		// with name "report" becomes "report.tmp".
		if (split.Length == 1)
		{
			// complete the file extension
			targetFile += fi.Extension;
		}
		string uploadDir = Path.GetFullPath(fi.DirectoryName);
		targetFile = Path.GetFullPath(targetFile);
		// After full-path resolution, the parent of the target must be exactly the upload
		// directory, compared ordinally. Names containing directory parts are therefore rejected.
		if (!String.Equals(Path.GetDirectoryName(targetFile), Path.TrimEndingDirectorySeparator(uploadDir), StringComparison.Ordinal))
		{
			// the file must stay in the upload folder
			throw new Exception(String.Format(Tr.Translate("Invalid file name: {0}."), srcFileName));
		}


		try
		{
			// An older file with the same name in the upload directory is removed first. If
			// removal fails, the error names the full target path.
			if (File.Exists(targetFile))
			{
				File.Delete(targetFile);
			}
		}
		catch (Exception)
		{
			// Could not delete target file
			throw new Exception(String.Format(Tr.Translate("Existing file cannot be removed : {0}."), targetFile));
		}

		if (!File.Exists(targetFile))
		{
			// The move happens only if the delete above left no file with the target name.
			File.Move(fi.FullName, targetFile);
		}
		// A blank folder path is rejected here, before the extension and folder checks.
		if (String.IsNullOrWhiteSpace(request.FolderPath))
		{
			// uploaded to virtual root folder not allowed
			throw new Exception(Tr.Translate("Target path not specified."));
		}

		// target path is a md folder path given in Path.
		if (!DownloadManager.GetFileExtensionList(this).IsExtensionAllowed(Path.GetFileName(targetFile)))
		{
			throw new Exception(String.Format(Tr.Translate("File type not allowed: {0}."), srcFileName));
		}

		DocNodeInfo targetFolder = null;
		// The root path "IDOC:\\" leaves targetFolder null. The next check rejects a null folder,
		// so uploads into the root always fail.
		if (!String.IsNullOrWhiteSpace(request.FolderPath) && request.FolderPath != @"IDOC:\\")
		{
			targetFolder = DocManager.FindFolderByPath(request.FolderPath);
			if (targetFolder == null)
			{
				throw new Exception(String.Format(Tr.Translate("Target path not found."), request.FolderPath));
			}
		}
		if (targetFolder == null || targetFolder.IsVirtualRoot || !HasRightsOnIDoc(targetFolder, IDocRights.EditItems))
		{
			throw new Exception(Tr.Translate("You do not have permissions for the requested folder."));
		}

		DocNodeInfo doc = null;
		doc = doc = DocManager.FindDocumentByName(targetFolder, request.Name);

		// When overwriting, an existing document with the same name is deleted before the upload.
		// Without overwrite, an existing document aborts the call.
		if (request.OverwriteExistingFile)
		{
			if (doc != null)
			{
				DocManager.DeleteDocument(doc);
			}
		}
		else
		{
			if (doc != null)
			{
				throw new Exception(Tr.Translate("The requested action cannot be performed. A document with the same name already exists and may not be overwritten"));
			}
		}
		doc = DocManager.UploadDocument(targetFolder, targetFile,
			null, null,
			null, null);

		// The document reference is returned only if UploadDocument gave back a document.
		// Otherwise IDocID stays unset.
		if (doc != null)
		{
			res.IDocID = doc.Reference.ToRefString();
		}
		return res;
	}

	[AlfaMethod("RestApi", "OnExecuteRestMethod")]
	public RestIDocDownloadResponse Rest_IDocDownload(RestIDocDownloadRequest request, string targetDir)
	{
		// Copies one document into targetDir. This requires OpenItems rights on both the document
		// and its parent folder, plus an allowed file extension.
		CheckRestMethodAccess(RestEndPointMethods.IDocDownload, AlfaError.REST_ERROR_IDOCDOWNLOAD_API_ACCESS_DENIED);
		if (String.IsNullOrWhiteSpace(request.Path))
		{
			throw new Exception(Tr.Translate("Document path not specified."));
		}

		DocNodeInfo doc = DocManager.FindDocumentByPath(request.Path);
		if (doc == null)
		{
			throw new Exception(String.Format(Tr.Translate("Document file '{0}' not found"), request.Path));
		}
		DocNodeInfo folder = DocManager.FindFolderByPath(doc.ParentPath);
		if (folder == null)
		{
			throw new Exception(String.Format(Tr.Translate("Target path not found."), doc.ParentPath));
		}
		if (!HasRightsOnIDoc(doc, IDocRights.OpenItems) || 
			!HasRightsOnIDoc(folder, IDocRights.OpenItems))
		{
			throw new Exception(Tr.Translate("You do not have permissions to the requested document"));
		}
		if (!DownloadManager.GetFileExtensionList(this).IsExtensionAllowed(doc.Name))
		{
			throw new Exception(String.Format(Tr.Translate("File type not allowed: {0}."), doc.Name));
		}

		RestIDocDownloadResponse res = new RestIDocDownloadResponse();

		// ExportFile is set only when the download reports success. Otherwise the response carries
		// no file.
		if (DocManager.DownloadDocumentToFolder(doc, targetDir))
		{
			// created in targetdir
			res.ExportFile = Path.Combine(targetDir, doc.Name);
		}
		return res;
	}


	[AlfaMethod("RestApi", "OnExecuteRestMethod")]
	public RestIDocFileListResponse Rest_IDocFileList(RestIDocFileListRequest request)
	{
		// Lists the documents of one folder, which requires ListItems rights. Documents are read
		// from the store again into folder.Documents before each entry is mapped to path, name,
		// dates and size.
		CheckRestMethodAccess(RestEndPointMethods.IDocFileList, AlfaError.REST_ERROR_IDOCFILELIST_API_ACCESS_DENIED);
		DocNodeInfo folder = DocManager.FindFolderByPath(request.Path);
		if (folder == null)
		{
			throw new AlfaSystemException(String.Format(Tr.Translate("Parent Folder '{0}' not found"), request.Path));
		}
		if (!HasRightsOnIDoc(folder, IDocRights.ListItems))
		{
			throw new AlfaSystemException(Tr.Translate("You do not have permissions to the requested folder"));
		}

		folder.Documents.Set(DocManager.ReadDocuments(folder));

		RestIDocFileListResponse res = new RestIDocFileListResponse();

		foreach (DocNodeInfo doc in folder.Documents)
		{
			RestIDocFileInfo d = new RestIDocFileInfo()
			{
				Path = doc.Path,
				Name = doc.Name,
				CreationDate = doc.CreationDate,
				DateModified = doc.ChangeDate,
				Size = doc.Size,

			};
			res.Files.Add(d);
		}
		return res;
	}

	[AlfaMethod("RestApi", "OnExecuteRestMethod")]
	public RestTaskEventResponse Rest_TaskEvent(RestTaskEventRequest request)
	{
		// Runs the requested method from the given assembly and class through EventCodeExecutor,
		// tagged "OnExecute", under the WorkflowAPI right. The outcome's message and error flag
		// are copied into the response.
		CheckRestMethodAccess(RestEndPointMethods.WorkflowAPI, AlfaError.AccessDeniedToTaskEventExecution);

		RestTaskEventResponse res = new RestTaskEventResponse();
		ErrorState st = AlfaCore.Events.EventCodeExecutor.RunMethod(this.EventManager, request.AssemblyName, request.AssemblyClass, request.Parameters, new AlfaMethod(request.MethodName, "OnExecute"), null); 

		res.Message = st.Message;
		res.Error = st.IsError;

		return res;

	}

	#endregion


}

}
