/*
 * Queues a report for later execution and serves its stored results back to views. Submission
 * packs the user, cultures, base reference, context arguments, context and instance XML, view name
 * and an XML snapshot of the report into one byte blob. An offline event and a repository record
 * are then registered in one in-memory transaction, keyed by a random access token. When the event
 * fires, the report runs in a secondary session whose report lookup and context storage read from
 * that blob. Later, views offer, open or re-bind stored results, and the stage held in a view's
 * OfflineExecutionInformation tracks which of these steps it is in.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.ContentAreaRepository;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Events;
using PrideRen.OfflineExecution;
using System.Collections.Generic;
using System.Linq;

/***==========================================================================================***
FUNCTIONALITY:
  Requested report is executed in a sub-session of the main session. The report properties
will be read in the offline sub-session, as will be the context instance and possible
non-volatile variables. The sub-session will be identified as offline so that the values of the
non-volatile variables will be saved in the database as offline. Upon completion of the report
execution, an event of a special type will be saved.

  The event handler will execute the report in a sub-sub-session using the serialized report state.
Non-volatile variables and context instance will be affected in the sub-sub-session and later discarded.
***===========================================================================================***/

namespace PrideRen
{
  public class OfflineExecutionStateManager
  {
    private static readonly HashSet<string> _baseRefParamVariants = new(System.StringComparer.OrdinalIgnoreCase) { "base", "@base", ":base" };
    //----- offline execution event - creation, handling, and environment restoration -----

    /**
     * Container for the serialized state required for offline execution.
     */
    private class OfflineExecutionState
    {
      /// <summary>
      /// Owner of the queued task. The offline context manager answers reads and writes only for
      /// this user, and PrepareOfflineResultView refuses to show the result to any other user.
      /// </summary>
      public AlfaReference UserRef { get; set; } = AlfaReference.Empty;
      public string ViewName { get; set; }
      /// <summary>
      /// Presentation context XML, served by OfflineContextInstanceManager when the requested class
      /// name equals ContextInstanceClassName.
      /// </summary>
      public string ContextXmlVars { get; set; }
      public string ContextInstanceClassName { get; set; }
      /// <summary>
      /// Context instance XML, served when the requested class name equals ViewInstanceClassName;
      /// ReadBookmarkContext also parses it for user-global base references.
      /// </summary>
      public string InstanceXmlVars { get; set; }
      public string ViewInstanceClassName { get; set; }
      /// <summary>
      /// Unlike the string fields around it, this one is written without a presence flag;
      /// ExecuteReportOffline passes it as the login profile of the sub-session.
      /// </summary>
      public string UserProfileName { get; set; } = string.Empty;
      /// <summary>
      /// Both cultures default to Invariant, which is also what a state deserialized from null
      /// content carries; they are applied to the sub-session and to views showing the result.
      /// </summary>
      public int MMCulture { get; set; } = AlfaMultiCultureManager.Invariant;
      public int DataCulture { get; set; } = AlfaMultiCultureManager.Invariant;
      public AlfaReference BaseReference { get; set; } = AlfaReference.Empty;
      public string ContextArgs { get; set; }
      /// <summary>
      /// XML of the report definition at submit time; OfflineLoadedReportResolver rebuilds the
      /// report from it so the run uses that snapshot.
      /// </summary>
      public string SerializedExecutableDef { get; set; }

      /// <summary>
      /// Field order here is the stored format and must match GetFromBuffer step by step; a new
      /// field has to be appended at the same position in both, or stored blobs are read into the
      /// wrong fields.
      /// </summary>
      private void PutIntoBuffer(AlfaBuffer aBuffer)
      {
        // Writes a boolean presence flag before each nullable string, so null becomes just false
        // while an empty string becomes true followed by the empty value, and the two stay
        // distinct after reading back.
        void putNullableString(string s)
        {
          if (s == null) { aBuffer.Put(false); return; }
          aBuffer.Put(true); aBuffer.Put(s);
        }

        putNullableString(ViewName);
        putNullableString(ContextXmlVars);
        putNullableString(ContextInstanceClassName);
        putNullableString(InstanceXmlVars);
        putNullableString(ViewInstanceClassName);
        UserRef.PutIntoBuffer(aBuffer);
        aBuffer.Put(UserProfileName);
        aBuffer.Put(MMCulture);
        aBuffer.Put(DataCulture);
        BaseReference.PutIntoBuffer(aBuffer);
        putNullableString(ContextArgs);
        putNullableString(SerializedExecutableDef);
      }

      /// <summary>
      /// Mirror of PutIntoBuffer: reads the fields in exactly the same order and restores null
      /// wherever the presence flag was false.
      /// </summary>
      private void GetFromBuffer(AlfaBuffer aBuffer)
      {
        string getNullableString() => aBuffer.GetBoolean() ? aBuffer.GetString() : null;
        ViewName = getNullableString();
        ContextXmlVars = getNullableString();
        ContextInstanceClassName = getNullableString();
        InstanceXmlVars = getNullableString();
        ViewInstanceClassName = getNullableString();
        UserRef.GetFromBuffer(aBuffer);
        UserProfileName = aBuffer.GetString();
        MMCulture = aBuffer.GetInt();
        DataCulture = aBuffer.GetInt();
        BaseReference.GetFromBuffer(aBuffer);
        ContextArgs = getNullableString();
        SerializedExecutableDef = getNullableString();
      }

      /// <summary>
      /// Produces the blob that is stored as the record's SerializedContext and later handed back
      /// as the restore data's SerializedState.
      /// </summary>
      internal byte[] Serialize()
      {
        using (var buffer = new AlfaBuffer())
        {
          PutIntoBuffer(buffer);
          return buffer.ToArray();
        }
      }

      /// <summary>
      /// Null content yields a default state: empty references, Invariant cultures, an empty
      /// profile name and null strings.
      /// </summary>
      internal static OfflineExecutionState Deserialize(byte[] aContent)
      {
        var result = new OfflineExecutionState();
        if (aContent != null)
        {
          using (var buffer = new AlfaBuffer(aContent))
            result.GetFromBuffer(buffer);
        }
        return result;
      }
    }

    /**
     * Custom context instance manager for an offline execution in a sub-sub-session
     */
    private class OfflineContextInstanceManager : AlfaContextInstancesManager
    {
      /// <summary>
      /// The same state object the caller holds, so writes accepted by WriteToDB change that
      /// instance and later reads see them.
      /// </summary>
      private readonly OfflineExecutionState _viewState;
      private readonly AlfaView _view;
      /// <summary>
      /// When set, WriteToDB ignores every write and the stored state stays as it was loaded.
      /// </summary>
      internal bool IsStateReadOnly { get; set; }

      internal OfflineContextInstanceManager(AlfaView aView, OfflineExecutionState aViewState, AlfaModelSource aMs) : base(aMs)
      {
        _viewState = aViewState;
        _view = aView;
      }

      /// <summary>
      /// Ignores the class name: returns an empty table unless the view's base reference is
      /// user-global and instance XML exists, and otherwise parses InstanceXmlVars into the table.
      /// </summary>
      public override AlfaHashTable ReadBookmarkContext(string aClassName)
      {
        var result = new AlfaHashTable();
        if (!_view.IsBaseReferenceUserGlobal() || _viewState.InstanceXmlVars.IsEmptyOrNull())
          return result;
        ReadContextXml(_viewState.InstanceXmlVars, result);
        return result;
      }

      /// <summary>
      /// Answers from the saved state instead of the database; entry type and configuration name
      /// are not used. The instance class is checked first, so when both class names are equal the
      /// instance XML wins. In the API path ContextInstanceClassName is empty and
      /// ViewInstanceClassName is the report view's definition name, so asking for that name
      /// returns the instance XML.
      /// </summary>
      public override string ReadFromDb(AlfaReference anUser, string aCntxClassName, ViewConfigurationTable.EntryType eType, string configName = "")
      {
        if (!anUser.Equals(_viewState.UserRef) || aCntxClassName.IsEmptyOrNull())
          return string.Empty;
        if (aCntxClassName.Equals(_viewState.ViewInstanceClassName, System.StringComparison.InvariantCulture))
          return _viewState.InstanceXmlVars;
        if (aCntxClassName.Equals(_viewState.ContextInstanceClassName, System.StringComparison.InvariantCulture))
          return _viewState.ContextXmlVars;
        return string.Empty;
      }

      /// <summary>
      /// The user arrives as a string and is turned into a reference before comparing. Both
      /// class-name checks run independently, so if the two names are equal one write sets both XML
      /// fields.
      /// </summary>
      public override void WriteToDB(string anUser, string aCntxClassName, ViewConfigurationTable.EntryType eType, string aPropVals, string configName = "")
      {
        if (!new AlfaReference(anUser).Equals(_viewState.UserRef) || aCntxClassName.IsEmptyOrNull() || IsStateReadOnly)
          return;
        if (aCntxClassName.Equals(_viewState.ViewInstanceClassName, System.StringComparison.InvariantCulture))
          _viewState.InstanceXmlVars = aPropVals;
        if (aCntxClassName.Equals(_viewState.ContextInstanceClassName, System.StringComparison.InvariantCulture))
          _viewState.ContextXmlVars = aPropVals;
      }
    }

    /**
     * Since the executable definition may have changed between times the offline task is
     * submitted and executed, we store its serialized snapshot with the task. The snapshot
     * is loaded at restoration time with access along the following lines.
     */
    private class OfflineLoadedReportResolver : AlfaReportManager.ILoadedReportsResolver, System.IDisposable
    {
      /// <summary>
      /// Resolver that was active before this one; lookups that do not concern the snapshot fall
      /// through to it, and Dispose puts it back.
      /// </summary>
      private AlfaReportManager.ILoadedReportsResolver _parentResolver;
      private readonly AlfaReport _offlineReport;
      private readonly AlfaReportManager _manager;

      /// <summary>
      /// Installs itself on the report manager as soon as it is constructed, so it must be disposed
      /// to put the previous resolver back. With no snapshot in the state, _offlineReport stays
      /// null and every lookup goes to the parent.
      /// </summary>
      internal OfflineLoadedReportResolver(OfflineExecutionState aState, AlfaReference anExecutableReference, AlfaReportManager aManager)
      {
        var serialization = aState.SerializedExecutableDef;
        if (serialization.HasContent())
        {
          var report = new AlfaReport(anExecutableReference);
          XmlSerializableUtils.ReadXml(report, serialization);
          _offlineReport = report;
        }
        _manager = aManager;
        _parentResolver = _manager.ReplaceLoadedReportResolver(this);
      }

      /// <summary>
      /// If the string parses into a non-empty reference, the reference overload decides; otherwise
      /// it is compared with the snapshot's name, case-sensitively, and any other name goes to the
      /// parent.
      /// </summary>
      public AlfaReport GetReport(string aNameOrReference)
      {
        var refernceFromString = new AlfaReference(aNameOrReference);
        if (!AlfaReference.IsNullOrEmpty(refernceFromString))
          return GetReport(refernceFromString);
        if (!string.Equals(_offlineReport?.Name, aNameOrReference))
          return _parentResolver.GetReport(aNameOrReference);
        return _offlineReport;
      }

      /// <summary>
      /// Only the snapshot's own reference is answered from the snapshot; with no snapshot the
      /// comparison is against null and the parent answers.
      /// </summary>
      public AlfaReport GetReport(AlfaReference aReference)
      {
        if (!aReference.Equals(_offlineReport?.Reference))
          return _parentResolver.GetReport(aReference);
        return _offlineReport;
      }

      /// <summary>
      /// Restores the parent resolver so the report manager does not keep serving the snapshot
      /// after the run.
      /// </summary>
      public void Dispose()
      {
        if (_manager != null && _parentResolver != null)
          _manager.ReplaceLoadedReportResolver(_parentResolver);
      }
    }

    /**
     * Create the offline execution state of the view object and package it with the report
     * definition as one serialized blob.
     */
    private static byte[] GetSerializedViewState(AlfaView aView)
    {
      // Updates the view's context instance before it is read below for the instance XML.
      aView.UpdateContextInstance();

      var viewDef = aView.ViewDef;
      var instanceManager = aView.ModelSource.ContextInstanceManager;
      var modelSource = aView.ModelSource as AlfaModelSource;
      var userRef = modelSource.User.Reference;
      var contextInstance = aView.ContextInstance;
      // The entry type chosen here selects which stored presentation configuration is read, report
      // or view.
      var viewResultKey = aView.IsReportView ? ViewConfigurationTable.EntryType.Report : ViewConfigurationTable.EntryType.View;
      // The presentation context is only captured when the definition saves context; otherwise
      // null is stored and written as absent.
      var presentationContextXml = viewDef.SaveContext ? instanceManager.ReadFromDb(userRef, viewDef.Name, viewResultKey) : null;
      var instClassName = contextInstance?.Class.Name;
      // A user-global context instance is written from its global properties in memory; otherwise
      // the instance XML is read from storage under the instance class name, and it stays null
      // when the view has no context instance.
      var instanceXml = aView.IsContextInstanceUserGlobal() ? AlfaContextInstancesManager.GetInstanceXml(contextInstance, contextInstance.Class.GetGlobalPropertiesNames())
        : instClassName == null ? null : instanceManager.ReadFromDb(userRef, instClassName, ViewConfigurationTable.EntryType.Instance);
      // The report snapshot is null when the definition's owner is not a report, and the resolver
      // then falls back to the current definition.
      var report = ((AlfaPresentationDef)viewDef).OwnerTag as AlfaReport;
      var serializedReport = report == null ? null : XmlSerializableUtils.WriteXml(report);
      // now adjust the view name
      var viewName = aView.CreationInfo.ViewName;
      // A view opened on a stored result carries a ReportResult link whose reference is
      // "resultRef,originalView"; only the original view name is kept, so a run submitted from a
      // result view builds the report view again.
      var (viewType, viewRef) = AlfaObjectDef.ParseViewLink(viewName);
      if (viewType == AlfaViewType.ReportResult)
        viewName = ParseResultPath(viewRef).ViewName;

      // ContextInstanceClassName is the definition name, the same key the presentation context was
      // read with, so OfflineContextInstanceManager returns that XML when the restored view asks
      // for it.
      return new OfflineExecutionState
      {
        UserRef = userRef,
        ContextXmlVars = presentationContextXml,
        InstanceXmlVars = instanceXml,
        MMCulture = modelSource.MMCulture,
        DataCulture = modelSource.DataCulture,
        BaseReference = aView.BaseReference,
        ContextArgs = aView.ContextArgs,
        ViewName = viewName,
        ViewInstanceClassName = instClassName,
        ContextInstanceClassName = viewDef.Name,
        SerializedExecutableDef = serializedReport
      }.Serialize();
    }

    /// <summary>
    /// Event name used to find or register the results cleaner when the task execution service
    /// starts.
    /// </summary>
    private const string OfflineExecutionResultsCleanerName = "OfflineExecutionResultsCleaner";

    /**
     * Queue a report for offline execution.
     */
    public static void QueueForOfflineExecution(AlfaView aView, string aName)
    {
      // The state is captured before queuing, and the view moves to SubmittedForOfflineExecution
      // only after queuing returns, so a failed queue leaves the view's offline info unchanged.
      // The access token returned by the queuing step is not used here.
      byte[] serializedState = GetSerializedViewState(aView);
      var ms = aView.ModelSource;
      var report = (AlfaReport)(aView.ViewDef as AlfaPresentationDef).OwnerTag;
      QueueForOfflineExecutionImpl(aName, report, serializedState, ms);
      aView.OfflineExecutionInfo = new OfflineExecutionInformation
      {
        Stage = OfflineExecutionStage.SubmittedForOfflineExecution,
        ExecutionName = aName
      };
      aView.RescanControls();
    }

    /// <summary>
    /// Registers the offline event and builds the repository record inside one in-memory
    /// transaction, which is committed only when both succeed; failures are logged and rethrown.
    /// Returns the random base-36 access token stored with the record, which later result lookups
    /// use.
    /// </summary>
    private static string QueueForOfflineExecutionImpl(string aName, AlfaReport report, byte[] aSerializedState, AlfaModelSource ms)
    {
      var serializedState = new AlfaBufferValue(aSerializedState);
      var eventTemplate = new AEMF_OfflineExecutionEventTemplate();
      // Table usage is derived from the report's class property usage and attached to the event
      // template.
      DatabaseTablesUsage.FillDatabaseTablesUsage(report.ClassPropertiesUsageInfo, ms, eventTemplate.TablesUsage);
      if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Event))
        LogHelper.WriteDebug(LogSubjects.Event, "offline report table usage: " + string.Join(", ", eventTemplate.TablesUsage.Select(usg => usg.TableName)));
      // Started before the try block so that the finally block always has a transaction to end.
      ms.StartInMemoryTransaction(true);
      var isTransactionSucceeded = false;
      var token = Base36Utility.CreateBase36Guid();
      try
      {
        var eventManager = ms.EventManager as EventManager;
        // The report's estimated execution time and the OFFLINE_EXECUTION trigger type travel with
        // the event.
        var eventObj = eventManager.RegisterEvent(eventTemplate, AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty, null, "", default, report.EstimatedExecutionTime, EventTriggerTypes.OFFLINE_EXECUTION);
        new OfflineDataRepository.OfflineRecordBuilder
        {
          EventReference = eventObj.Reference,
          ExecutableReference = report.Reference,
          SerializedContext = serializedState,
          ResultCaption = aName,
          CompletionMessage = Tr.Translate(report.OfflineExecutionCompletionMessage),
          AccessToken = token,
          ExecutionType = OfflineExecution.OfflineExecutionType.Report
        }.Build(ms);

        // Set only after Build returns, so an exception from registration or Build ends the
        // transaction without committing.
        isTransactionSucceeded = true;
        if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Report))
          LogHelper.WriteDebug(LogSubjects.Report, "Queued for offline execution report '" + report.Name + "', Event ID='" + eventObj.Reference.ToString() + "'");
      }
      catch (System.Exception ex)
      {
        if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Error))
          LogHelper.WriteDebug(LogSubjects.Error, "Attempt to queue for offline execution report '" + report.Name + "' was not successful: " + ex.Message, ex);
        throw;
      }
      finally
      {
        ms.EndInMemoryTransaction(isTransactionSucceeded, false);
      }
      return token;
    }

    /// <summary>
    /// Queues a report without an interactive view: parameters are mapped onto the report's context
    /// variables, and the token plus an optional estimate are returned.
    /// </summary>
    public static (string CoordinationToken, System.TimeSpan? EstimatedCompletionTime) API_QueueForOfflineExecution(AlfaReport aReport, IDictionary<string, object> aParameters, AlfaModelSource aMs)
    {
      var contextBaseRef = AlfaReference.Empty;
      // For example {"@BASE": "x", "p": 1} gives a base reference built from "x" and leaves {"p":
      // 1}; a new dictionary is built, so the caller's dictionary is not changed.
      var baseRefParamKey = aParameters.Keys.FirstOrDefault(k => _baseRefParamVariants.Contains(k));
      if (baseRefParamKey != null)
      {
        contextBaseRef = new AlfaReference(aParameters[baseRefParamKey].ToString());
        aParameters = aParameters.Where(de => de.Key != baseRefParamKey).ToDictionary(de => de.Key, de => de.Value);
      }

      // A temporary view only used to create the context instance and its variable list; it is
      // disposed when the method ends.
      using var view = new AlfaView(aMs, string.Empty);
      var reportView = AlfaObjectDef.CreateViewLink(AlfaViewType.Report, aReport.Reference.ToString());
      view.CreateFromString(reportView);
      var vars = new AlfaStrArray();
      // Fills vars with the variable names; index j in vars matches Properties[j] of the instance.
      var contextInstance = view.CreateContextInstanceFromView(vars);
      for (int j = 0, cnt = vars.Count; j < cnt; j++)
      {
        // if there is a prefixed param, check-out the compatible ones
        var varnm = vars[j];
        // Exact name first, then the other prefix: "@from" also accepts ":from", and ":to" also
        // accepts "@to". Variables without a value keep their defaults, and parameters matching no
        // variable are ignored.
        if (aParameters.TryGetValue(varnm, out object pv)
            || (varnm.StartsWith("@") && aParameters.TryGetValue(":" + varnm.Substring(1), out pv))
            || varnm.StartsWith(":") && aParameters.TryGetValue("@" + varnm.Substring(1), out pv))
          contextInstance.Properties[j].Set(pv);
      }
      var contxtInstanceXml = AlfaContextInstancesManager.GetInstanceXml(contextInstance, vars);

      var userRef = aMs.User.Reference;
      // Empty strings rather than null mark the context XML and context arguments as present but
      // empty; the instance XML is keyed by the view definition name, which ReadFromDb maps to
      // InstanceXmlVars.
      var serialization = new OfflineExecutionState()
      {
        UserRef = userRef,
        ContextXmlVars = string.Empty,
        InstanceXmlVars = contxtInstanceXml,
        MMCulture = aMs.MMCulture,
        DataCulture = aMs.DataCulture,
        BaseReference = contextBaseRef,
        ContextArgs = string.Empty,
        ViewName = reportView,
        ViewInstanceClassName = view.ViewDef.Name,
        ContextInstanceClassName = string.Empty,
        SerializedExecutableDef = XmlSerializableUtils.WriteXml(aReport)
      }.Serialize();
      // The result caption falls back to the report name and gets the current date and time in
      // short format, both from one reading of the clock.
      var caption = Tr.Translate(aReport.Caption.HasContent() ? aReport.Caption : aReport.Name);
      var now = System.DateTime.Now;
      var dateString = now.ToString("d");
      var timeString = now.ToString("t");
      var offlineExecName = string.Join(" ", caption, Tr.Translate("submitted via API on " + dateString + " at " + timeString));
      var token = QueueForOfflineExecutionImpl(offlineExecName, aReport, serialization, aMs);
      // Minutes to TimeSpan, for example 15 gives 00:15:00; zero or negative estimates return
      // null.
      var apiEstimatedExecTime = aReport.EstimatedExecutionTime <= 0 ? default(System.TimeSpan?) : System.TimeSpan.FromMinutes(aReport.EstimatedExecutionTime);
      return (token, apiEstimatedExecTime);
    }

    /// <summary>
    /// Applies the cultures saved at submit time, so a stored result is shown with the cultures it
    /// was produced in; a null blob gives Invariant.
    /// </summary>
    public static void SetCultureInfoFromOfflineResult(AlfaModelSource aMs, OfflineExecutionResult aResult)
    {
      var offlineState = OfflineExecutionState.Deserialize(aResult.SerializedExcutionState);
      aMs.SetMMCulture(offlineState.MMCulture);
      aMs.SetDataCulture(offlineState.DataCulture);
    }

    public static int GetOfflineResultCultureLCID(OfflineExecutionResult aResult)
    {
      var offlineState = OfflineExecutionState.Deserialize(aResult.SerializedExcutionState);
      return offlineState.MMCulture;
    }

    public static OfflineExecutionResult API_TryGettingOfflineResult(string anAccessToken, AlfaModelSource aMs, bool bWithContent)
    {
      return TryGettingOfflineResultImpl(anAccessToken, aMs, bWithContent);
    }

    /// <summary>
    /// An empty token is rejected before any lookup, and the repository's
    /// AlfaOfflineResultException is turned into a message about an expired or incorrect
    /// identifier; other exceptions propagate unchanged.
    /// </summary>
    internal static OfflineExecutionResult TryGettingOfflineResultImpl(string anAccessToken, AlfaModelSource aMs, bool bWithContent)
    {
      if (anAccessToken.IsEmptyOrNull())
        throw new AlfaSolutionException(Tr.Translate("Offline Result Identifier was not provided"));
      try
      {
        return OfflineDataRepository.TryGettingOfflineResult(aMs, anAccessToken, bWithContent);
      }
      catch (AlfaOfflineResultException)
      {
        throw new AlfaSolutionException(Tr.Translate("Offline Result is expired or Identifier is incorrect."));
      }
    }

    /// <summary>
    /// Builds a repository for the token without checking it first.
    /// </summary>
    public static IOfflineDataStore API_GetDataStore(string anAccessToken, AlfaModelSource aMs)
    {
      return new OfflineDataRepository(aMs.DB, anAccessToken);
    }

    /**
     * Execute the offline report in the current session using the offline execution state.
     */
    public static void ExecuteFromEvent(AlfaModelSource aModelSource, AlfaReference anEventRef, EventExecStatus aResult)
    {
      var environmentData = OfflineDataRepository.GetExecutionEnvironmentDataForEvent(aModelSource.DB, anEventRef);
      var executionInstanceRef = environmentData.ExecutionEnvirontmentInstanceRef;
      var dataRepository = environmentData.DataRepository;
      switch (environmentData.ExecutionType)
      {
        case OfflineExecution.OfflineExecutionType.Report:
          ExecuteReportOffline(aModelSource, executionInstanceRef, environmentData, dataRepository);
          aResult.State = EventStates.Executed;
          break;
        case OfflineExecution.OfflineExecutionType.Publication:
          var publicationManager = new OfflinePublicationManager(aModelSource, dataRepository);
          publicationManager.ExecutePublicationOffline(executionInstanceRef, environmentData.SerializedState);
          aResult.State = EventStates.Executed;
          break;
        case OfflineExecution.OfflineExecutionType.ObjectPublication:
          var objPublicationManager = new OfflinePublicationManager(aModelSource, dataRepository);
          objPublicationManager.PublishObjectOffline(executionInstanceRef, environmentData.AccessToken, aResult);
          break;
        default:
          throw new AlfaSolutionException(Tr.Translate("Unsupported Offline Execution Type: " + environmentData.ExecutionType.ToString()));
      }
    }

    /// <summary>
    /// Rebuilds the submitter's environment in a secondary session and runs the report there.
    /// </summary>
    private static void ExecuteReportOffline(AlfaModelSource aMasterModelSource, AlfaReference anOfflineInstRef, ExecutionEnvironmentRestoreData anEnvData, OfflineDataRepository anOfflineDataRepo)
    {
      var offlineState = OfflineExecutionState.Deserialize(anEnvData.SerializedState);
      var user = aMasterModelSource.UserManager.ReadUser(offlineState.UserRef);
      var ams = new AlfaSecondaryModelSource(aMasterModelSource);
      // The sub-session logs in as the stored user without a password check, updates neither login
      // details nor licence tables, and checks profiles.
      var loginInfo = new AlfaLoginInfo
      {
        Username = user.Name,
        IsCheckPassword = false,
        IsSubSession = true,
        UpdateUserLoginDetail = false,
        UpdateLicenceTables = false,
        CheckProfiles = true,
        Profile = offlineState.UserProfileName ?? string.Empty,
        Alias = ams.Alias
      };
      try
      {
        if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Report))
          LogHelper.WriteDebug(LogSubjects.Report, "Executing offline the instance Ref '" + anOfflineInstRef.ToString() + "', view: " + offlineState.ViewName);
        // Start, login and the stored cultures come before the view, so the report is built in the
        // submitter's session settings.
        ams.Start(loginInfo, false, false, false);
        ams.LoginNamedUser(loginInfo, null);
        ams.SetMMCulture(offlineState.MMCulture);
        ams.SetDataCulture(offlineState.DataCulture);
        // The resolver and the context instance manager are in place before CreateFromString, so
        // the report definition comes from the snapshot and context reads come from the saved
        // state. The view is disposed before the resolver restores the parent.
        using (new OfflineLoadedReportResolver(offlineState, anEnvData.ExecutableReference, ams.ReportManager))
        using (var view = new AlfaView(ams, "objView"))
        {
          view.SetBaseReference(offlineState.BaseReference);
          view.ContextArgs = offlineState.ContextArgs ?? string.Empty;
          ams.ReplaceContextInstanceManager(new OfflineContextInstanceManager(view, offlineState, ams));
          // Procurement stage with the data store attached; PrepareOfflineResultView returns early
          // for views in this stage.
          view.OfflineExecutionInfo = new OfflineExecutionInformation
          {
            Stage = OfflineExecutionStage.Procurement,
            DataStore = anOfflineDataRepo
          };
          view.CreateFromString(offlineState.ViewName);
        }
      }
      catch (System.Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Error, "Exception while executing offline the instance Ref '" + anOfflineInstRef.ToString() + "'", ex);
        throw;
      }
      finally
      {
        // Clears the secondary session on every path; errors while clearing are logged and not
        // thrown, so they never replace an exception from the run.
        try { ams.Clear(); }
        catch (System.Exception ex) { LogHelper.WriteDebug(LogSubjects.Error, "exception while clearing model source." + ex.Message, ex); }
      }
    }

    /// <summary>
    /// Returns null when the view already has offline info or its owner is not an offline report.
    /// Otherwise it records Preparation with any stored results and, when results exist, returns a
    /// Yes/No question whose close event leads to ProcessOfflineResultsConfirmationResponse.
    /// </summary>
    public static EventMessage CheckOfflineExecutionResults(AlfaView aView)
    {
      try
      {
        // only do this for the report results
        if (aView.OfflineExecutionInfo != null || !(((aView.ViewDef as AlfaPresentationDef).OwnerTag is AlfaReport report) && report.ExecuteOffline))
          return null;

        var offlineResults = OfflineDataRepository.GetExecutionResults(aView.ModelSource, report.Reference);
        aView.OfflineExecutionInfo = new OfflineExecutionInformation
        {
          Stage = OfflineExecutionStage.Preparation,
          OfflineExecutionResults = offlineResults
        };
        if (!AlfaDataSet.IsNullOrEmpty(offlineResults))
        {
          LogHelper.WriteDebug(LogSubjects.Report, "Offering offline results for the report '" + report.Name + "' (" + offlineResults.Count.ToString() + " results)");
          return new EventMessage(Tr.Translate("Results for the report already exist. Do you want to reuse those (Yes) or execute a new report (No)?"), MessageType.Question, MessageBoxButtons.YesNo, "")
          {
            MessageCloseEventType = PresentationEventType.OfflineExecution_Confirm
          };
        }
        else
        {
          LogHelper.WriteDebug(LogSubjects.Report, "No offline results for the report '" + report.Name + "'");
        }
        return null;
      }
      catch (System.Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Error, "Unexpected exception while checking for offline execution results: " + ex.Message, ex);
        throw;
      }
    }

    /// <summary>
    /// A No answer turns the event into None. A Yes answer becomes a navigation action in a new
    /// tab: one result links straight to it, while several are offered as a VIEW/NAME selector, for
    /// example three rows for three results.
    /// </summary>
    public static void ProcessOfflineResultsConfirmationResponse(PresentationEvent ev, AlfaView aView)
    {
      if (!ev.IsResultPositive)
      {
        ev.Type = PresentationEventType.None;
        return;
      }
      try
      {
        var ds = aView.OfflineExecutionInfo?.OfflineExecutionResults;
        // Without stored results on the view there is nothing to navigate to, so the event is
        // dropped.
        if (AlfaDataSet.IsNullOrEmpty(ds))
        {
          LogHelper.WriteError(LogSubjects.Error, "Application logic error: ProcessOfflineResultsConfirmationResponse is called without OfflineExecutionInfo.OfflineExecutionResults");
          ev.Type = PresentationEventType.None;
          return;
        }

        var report = (aView.ViewDef as AlfaPresentationDef).OwnerTag as AlfaReport;
        ev.Type = PresentationEventType.Action;
        ev.SetButton(new AlfaButton(ButtonOperation.Navigate));
        ev.NavigationTarget = NavigationTargetOptions.NewTab;
        var actinf = ev.ActionInfo;
        if (ds.Count != 1)
        {
          actinf.DataSet = ResultsDsToNavigationDs(ds, aView.ModelSource, report);
          LogHelper.WriteDebug(LogSubjects.Report, "Offering navigation selector for " + ds.Count.ToString() + " offline results for the report '" + report.Name + "'");
        }
        else
        {
          actinf.Reference = report.Reference;
          var reportView = AlfaObjectDef.CreateViewLink(AlfaViewType.Report, report.Reference.ToString());
          actinf.View = CreateViewLink(ds[0].Reference, reportView);
          LogHelper.WriteDebug(LogSubjects.Report, "Navigating directly to the results of the offline executed report: " + actinf.View);
        }
      }
      catch (System.Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Error, "Unexpected exception processing offline results confirmation response: " + ex.Message, ex);
        throw;
      }
    }

    /// <summary>
    /// Payload is "resultRef,originalView"; ParseResultPath splits it back apart.
    /// </summary>
    internal static string CreateViewLink(AlfaReference aResultRef, string anOriginalViewName)
    {
      return AlfaObjectDef.CreateViewLink(AlfaViewType.ReportResult, aResultRef.ToString() + "," + anOriginalViewName);
    }

    private static readonly char[] _resultPathSeparators = new char[] { ',' };

    /// <summary>
    /// Splits at the first comma only, so the view name may itself contain commas; a path without a
    /// comma throws.
    /// </summary>
    private static (AlfaReference ResultRef, string ViewName) ParseResultPath(string aResultPath)
    {
      var pathParts = aResultPath.Split(_resultPathSeparators, 2);
      if (pathParts.Length < 2)
        throw new AlfaSystemException(Tr.Translate("Invalid offline result path."));
      var resultRef = new AlfaReference(pathParts[0]);
      var viewName = pathParts[1];
      return (resultRef, viewName);
    }

    /// <summary>
    /// Every row gets the report's reference, a VIEW link to its own result and the result's NAME.
    /// </summary>
    private static AlfaDataSet ResultsDsToNavigationDs(AlfaDataSet aDs, AlfaModelSource aMs, AlfaReport aReport)
    {
      var reportRef = aReport.Reference;
      var reportView = AlfaObjectDef.CreateViewLink(AlfaViewType.Report, reportRef.ToString());
      var navDs = aMs.Context.CreateDataSet("VIEW,NAME", string.Empty) as AlfaDataSet;
      var srcNmColIx = aDs.GetColIndex("NAME");
      var destNmColIx = navDs.GetColIndex("NAME");
      var destViewColIx = navDs.GetColIndex("VIEW");
      foreach (var row in aDs.Rows.Enumerate())
      {
        var newRow = navDs.AddEmptyRow() as AlfaDataSetRow;
        newRow.Reference = reportRef;
        newRow[destViewColIx].Set(CreateViewLink(row.Reference, reportView));
        newRow[destNmColIx].Set(row.GetString(srcNmColIx, true));
      }
      return navDs;
    }

    /// <summary>
    /// Returns the type and reference the view should open and whether that reference names a
    /// document. During procurement the report identification is returned without any user check or
    /// re-binding. Otherwise the stored user must match the viewer, the view name must exist, and
    /// the view is bound to the saved base reference, context arguments and context state in
    /// Presentation stage.
    /// </summary>
    public static (AlfaViewType OriginalViewType, string ViewLinkRef, bool IsDocumentRef) PrepareOfflineResultView(AlfaView aView, string aResultPath)
    {
      // Outside the try block, so a malformed path throws instead of being treated as an expired
      // result.
      var (resultRef, originalViewName) = ParseResultPath(aResultPath);
      try
      {
        var secondaryMs = aView.ModelSource;
        var offlineData = OfflineDataRepository.GetExecutionEnvironmentDataForOfflineExecInst(secondaryMs.DB, resultRef);
        var dataRepository = offlineData.DataRepository;

        var offlineState = OfflineExecutionState.Deserialize(offlineData.SerializedState);
        if (aView.OfflineExecutionInfo?.Stage == OfflineExecutionStage.Procurement)
          return RestoreViewIdentification(offlineData);

        if (!secondaryMs.User.Reference.Equals(offlineState.UserRef))
          throw new AlfaSolutionException(Tr.TranslateMM("You are not authorized to view this content."));

        if (offlineState.ViewName.IsEmptyOrNull())
          throw new AlfaSolutionException(Tr.TranslateMM("View Name was not found in the offline state."));

        aView.SetBaseReference(offlineState.BaseReference);
        aView.ContextArgs = offlineState.ContextArgs ?? string.Empty;
        secondaryMs.ReplaceContextInstanceManager(new OfflineContextInstanceManager(aView, offlineState, secondaryMs));
        aView.OfflineExecutionInfo = new OfflineExecutionInformation
        {
          Stage = OfflineExecutionStage.Presentation,
          DataStore = dataRepository
        };
        LogHelper.WriteDebug(LogSubjects.Report, "Prepared offline result view for view: " + aResultPath);
        return RestoreViewIdentification(offlineData);
      }
      catch (AlfaOfflineResultException ex)
      {
        LogHelper.WriteDebug(LogSubjects.Error, "Offline result view preparation threw exception: " + ex.Message, ex);
        aView.OfflineExecutionInfo = new OfflineExecutionInformation() { Stage = OfflineExecutionStage.ExecutionResultExpired };
        var (originalType, refAndView) = AlfaObjectDef.ParseViewLink(originalViewName);
        return (originalType, refAndView, false);
      }
    }

    /// <summary>
    /// Only the executable reference is used: the result is always identified as a Report view of
    /// that executable, with IsDocumentRef true.
    /// </summary>
    private static (AlfaViewType OriginalViewType, string ViewLinkRef, bool IsDocumentRef) RestoreViewIdentification(ExecutionEnvironmentRestoreData aRestoreData)
    {
      var viewType = AlfaViewType.Report;
      var viewRef = aRestoreData.ExecutableReference.ToString();
      return (viewType, viewRef, true);
    }

    /// <summary>
    /// Stages in which a submit asks for an execution name; in None, Procurement and Unknown the
    /// submit passes through unchanged.
    /// </summary>
    readonly static OfflineExecutionStage[] _statesWithSubmitAllowed = new[]
    {
      OfflineExecutionStage.Preparation,
      OfflineExecutionStage.SubmittedForOfflineExecution,
      OfflineExecutionStage.Presentation,
      OfflineExecutionStage.ExecutionResultExpired
    };

    /// <summary>
    /// Returns false and leaves the event alone unless this is a submit on an offline report in an
    /// allowed stage. Otherwise it turns the event into a name prompt whose default has the form
    /// "caption submitted on date at time".
    /// </summary>
    public static bool IsOfflineSetupMessageEvent(PresentationEvent anEvent, AlfaView aView)
    {
      if (anEvent.Type != PresentationEventType.Control_Submit || aView.OfflineExecutionInfo == null || !_statesWithSubmitAllowed.Contains(aView.OfflineExecutionInfo.Stage))
        return false;
      var report = (aView.ViewDef as AlfaPresentationDef).OwnerTag as AlfaReport;
      if (report == null || !report.ExecuteOffline)
        return false;
      var caption = report.Caption.HasContent() ? report.Caption : report.Name;
      var dateString = System.DateTime.Today.ToString("d");
      var timeString = System.DateTime.Now.ToString("t");
      var offlineExecutionName = string.Format(Tr.Translate("{0} submitted on {1} at {2}"), caption, dateString, timeString);
      anEvent.Type = PresentationEventType.OfflineExecution_SetName;
      anEvent.EventMessage = new EventMessage(Tr.Translate("Enter Offline Execution Name"))
      {
        Caption = Tr.Translate("Set Name"),
        MessageType = MessageType.Question,
        MessageCloseEventType = PresentationEventType.OfflineExecution_SetName,
        Details = offlineExecutionName,
        Conclusion = Tr.Translate("Non-empty name must be defined.")
      };
      LogHelper.WriteDebug(LogSubjects.Report, "Offering a name for offline execution '" + offlineExecutionName + "'");
      return true;
    }

    /// <summary>
    /// On every service start the cleaner event is registered when it is not found by name, and the
    /// existing one is re-registered otherwise.
    /// </summary>
    public static void OnStartTaskExecutionService(EventManager anEventManager)
    {
      var cleanerEventRef = anEventManager.FindEventByName(OfflineExecutionResultsCleanerName);
      if (AlfaReference.IsNullOrEmpty(cleanerEventRef))
        anEventManager.RegisterEvent(OfflineExecutionResultsCleanerName, AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty);
      else
      {
        var cleanerEvent = anEventManager.ReadEvent(cleanerEventRef);
        anEventManager.ReregisterEvent(cleanerEvent, null, "On Start Service");
      }
    }

    /// <summary>
    /// Store for one offline result; OfflineDataRepository implements it, and it is attached to
    /// views in the Procurement and Presentation stages.
    /// </summary>
    public interface IOfflineDataStore
    {
      void SaveResult(OfflineExecutionResult aResult, AlfaBuffer anAuxiliaryResultContent);
      OfflineExecutionResult GetResult();
      byte[] GetAuxiliaryResult(long anOffset, int count);
    }

    /// <summary>
    /// Stage sequence: Preparation when stored results are offered, SubmittedForOfflineExecution
    /// after queuing, Procurement while the event runs the report, Presentation while a stored
    /// result is shown, and ExecutionResultExpired when the result lookup fails.
    /// </summary>
    public enum OfflineExecutionStage
    {
      None,
      Preparation,
      SubmittedForOfflineExecution,
      Procurement,
      Presentation,
      ExecutionResultExpired,
      /// A stage of its own (new value): an offline report with no execution info yet; the report
      /// handlers switch on it beside NotOffline.
      Unknown = 6,
    }

    /// <summary>
    /// Restore data read from the offline repository for an event or a result. SerializedState is
    /// the OfflineExecutionState blob for report runs and is passed unchanged to the publication
    /// manager for publications.
    /// </summary>
    internal class ExecutionEnvironmentRestoreData
    {
      internal byte[] SerializedState { get; set; }
      internal AlfaReference ExecutableReference { get; set; }
      internal OfflineExecutionType ExecutionType { get; set; }
      internal OfflineDataRepository DataRepository { get; set; }
      internal AlfaReference ExecutionEnvirontmentInstanceRef { get; set; }
      internal string AccessToken { get; set; }
      internal AlfaReference EventReference { get; set; }
    }

    /// <summary>
    /// Offline progress attached to a view; a view without it has not been checked yet, and a newly
    /// created instance starts in Preparation.
    /// </summary>
    public class OfflineExecutionInformation
    {
      public OfflineExecutionStage Stage { get; set; } = OfflineExecutionStage.Preparation;
      public string ExecutionName { get; set; }
      public AlfaDataSet OfflineExecutionResults { get; set; }
      public IOfflineDataStore DataStore { get; set; }
    }
  }
}
