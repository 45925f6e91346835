/*
 * Holds the state of one model-source session: the attached database, the current user, the UI and
 * data cultures, the aliases, and the set of managers it creates with itself as owner. The
 * constructors build the context and solution, plus the remaining managers when given a boolean.
 * CreateExpandManager then makes a source manager if none exists, reads expand definitions from
 * the database, and initialises the solution, search, rights, document and external-source
 * managers in that order. Server URLs and paths come from the alias and go through
 * ApplyServerVarsTo. Writes are serialised through a shared write-state flag guarded by a mutex,
 * and broadcast messages are filtered per user, profile and group.
 */
using System;
using System.Linq;
using AlfaCore.ModelSource.ModelSourceServices;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Design;
using AlfaCore.Events;
using AlfaCore.Licensing;
using AlfaCore.UAT;
using AlfaCore.DataWorkbench;
using AlfaCore.UIThemes;
using AlfaCore.DataQualityRules;
using AlfaCore.DataActionRules;
using AlfaCore.Providers.Bridge;
using AlfaCore.Voice;

namespace AlfaCore {
    public partial class AlfaModelSource : IAlfaClassesService, IAlfaClassInstancesService, IAlfaTransactionsService, IAlfaDataSetService, IAlfaCultureService, IAlfaConditionExecutionService {
        public const string USER_GLOBAL_DATA_CLASS_NAME = "UserGlobalData";

        public string Name;

        protected bool bInitStaticEnv;

        protected AlfaLoginInfo loginInfo;

        /// <summary>
        /// Exposed as ReadAssembliesFromDatabase; the copy constructor resets it to false.
        /// </summary>
        protected bool bReadAssebliesFromDB;

        /// <summary>
        /// Set by the boolean constructor when asked, or lazily by CreateExpandManager, and set to
        /// null again by ClearExpandManager; ThemeManager and EnvOptions read through it.
        /// </summary>
        protected AlfaModelSourceManager _sourceManager;

        /// <summary>
        /// The copy constructor shares this reference with the main source, while Alias is cloned.
        /// </summary>
        public AlfaMSAlias ServerAlias;

        public AlfaMSAlias MasterAlias;

        protected AlfaContext context;

        protected AlfaMemTransaction memTransaction;

        protected int iSession;

        protected int iUserProfile;

        protected AlfaDocMan docManager;

        protected AlfaRightsManager rightsManager;

        protected AlfaSolution solution;

        protected AlfaContextInstancesManager cntxInstanceManager;

        protected AlfaPOConfigurationManager poConfigManager;

        protected AlfaExternalSourceManager extSourceManager;

        protected AlfaSearchManager searchManager;

        protected Manager userActivityTracking;

        protected AlfaHelpContentManager helpContentManager;

        protected bool bCacheInstances;

        protected bool isServer;

        protected int instanceCount;

        /// <summary>
        /// Nesting count for CacheInstancesTmp; the temporary hash lives only while this count is
        /// above zero.
        /// </summary>
        protected int iTmpHash;

        /// <summary>
        /// Guards iWriteState in EnterWrite and ExitWrite; it must be assigned before either runs,
        /// since both call WaitOne on it.
        /// </summary>
        protected System.Threading.Mutex instanceMutex;

        protected System.Threading.Mutex lockMutex;

        /// <summary>
        /// Zero means no write is in progress and -1 means a writer holds it; only EnterWrite and
        /// ExitWrite change it.
        /// </summary>
        protected int iWriteState;

        /// <summary>
        /// Settable directly, and also overwritten with the driver type whenever a non-null
        /// database is assigned through DB.
        /// </summary>
        protected AlfaDbDriverType dbDriver;

        protected ExpandManager expandManager;

        protected AlfaImageManager imageManager;

        protected AlfaReportManager reportManager;

        protected AlfaPublicationManager publicationManager;

        protected AlfaWorkflowManager workflowManager;

        protected EventManager eventManager;

        protected PresentationUsageManager presUsageManager;

        protected AlfaResourceBundleManager resBundleManger;

        protected AlfaGlobalFilterParamDefManager globalFilterManager_design;

        protected AlfaUserManager userManager;

        protected UserGlobalFilterParamManager globalFilterManager;

        protected RuntimeDataWorkbenchManager runtimeDataWorkbenchManager;

        private bool _bUseResourceService;

        public bool CheckProductVersion;

        public bool CheckLicense;

        public AlfaProducts AlfaProduct;

        public int ThreadSleepTime;

        protected object presentationApp;

        bool bUsageTermsAknowledged;

        VoiceSupportManager? voiceSupportManager;

        AlfaMMStorageManagerBridge _mmStorageManager;

        private bool _bMemoryDatabase;

        private System.IServiceProvider _serviceProvider;

        private EvaluationManager _evManager;

        /// <summary>
        /// Non-null only while CacheInstancesTmp is on, and read through the virtual
        /// TmpInstanceHash.
        /// </summary>
        private System.Collections.Hashtable _tmpInstanceHash;

        /// <summary>
        /// Assigned through the DB property, which keeps the database's back-reference to this
        /// source in step.
        /// </summary>
        private AlfaDatabase _db;

        /// <summary>
        /// Falls back to the per-instance guid when Name is null, empty or whitespace, so every
        /// instance still prints an identifier.
        /// </summary>
        public override string ToString() {
            if (!string.IsNullOrWhiteSpace(Name)) {
                return Name;
            }
            return guid;
        }

        /// <summary>
        /// Read from the static runtime environment on each access, so all model sources share the
        /// same license manager.
        /// </summary>
        public AlfaLicenseManager LicenseManager {
            get {
                return AlfaRunTimeEnv.LicenseManager;
            }
        }

        public RunningTaskHelper AsyncTask { get; set; }

        public event EventHandler<IRunningTaskProxy> RunAsync;

        public WebDeviceContext WebDC { get; set; }

        public IServiceProvider ServiceProvider {
            get {
                return _serviceProvider;
            }
            set {
                _serviceProvider = value;
            }
        }

        /// <summary>
        /// Assigned only by the boolean constructor, which the copy constructor also chains to; the
        /// parameterless constructor leaves this and DataActionManager null.
        /// </summary>
        public DataQualityRulesManager DataQualityManager { get; init; }
        public DataActionRulesManager DataActionManager { get; init; }

        /// <summary>
        /// Yields null when no source manager exists, for example after ClearExpandManager.
        /// </summary>
        public UIThemeManager ThemeManager {
            get {
                return SourceManager?.themeManager;
            }
        }

        /// <summary>
        /// The null-conditional invoke makes this a no-op when nothing is subscribed to RunAsync.
        /// </summary>
        public void RaiseRunAsync(IRunningTaskProxy aProxy) {
            RunAsync?.Invoke(this, aProxy);
        }

        /// <summary>
        /// Created fresh for each instance; the Guid property and the ToString fallback both return
        /// it.
        /// </summary>
        protected string guid = QuanoLix.AlfaGuid.New();

        protected AlfaMSAlias alias = new AlfaMSAlias();

        protected AlfaInstTree instanceTree = new AlfaInstTree();

        internal bool AllowMemTransactionToRemoveInstancesFromMemory = true;

        protected System.Collections.ArrayList dbConnections = new System.Collections.ArrayList();

        /// <summary>
        /// Starts at the invariant culture; the value -1 marks multi-translated data (see
        /// IsDataMultiTranslated), and SetDataCulture changes it only after CheckDataCulture
        /// validates it.
        /// </summary>
        protected int dataCulture = AlfaMultiCultureManager.Invariant;

        protected int mmCulture = AlfaMultiCultureManager.Invariant;

        /// <summary>
        /// Starts as a user built from a fixed name, so GuiScheme and UseAria find a user unless
        /// User is later set to null.
        /// </summary>
        protected AlfaUser user = new AlfaUser("BRIRITOR");

        protected System.Collections.Hashtable guidRefMap = new System.Collections.Hashtable();

        protected AlfaGuiMode guiMode = AlfaGuiMode.Gui_30;

        protected bool bCheckDbCompatibility = true;

        protected bool bCheckDbAccess = true;

        protected bool bAuditActive = true;

        private System.Collections.Generic.List<string> tmpFiles = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Defaults to CancellationToken.None, which is never cancelled, so code reading it works
        /// without a caller-supplied token.
        /// </summary>
        public System.Threading.CancellationToken CancelToken { get; set; } = System.Threading.CancellationToken.None;

        private string webSessionId = "";

        private string webSubsessionId = "";

        private int webSessionTimeout = -1;

        public System.Collections.Generic.List<string> UploadDownloadStorageTokens { get; } = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Creates only the context and solution; every other manager stays null, which is why
        /// CreateExpandManager and the error methods null-check them.
        /// </summary>
        public AlfaModelSource() {
            context = new AlfaContext(this);
            solution = new AlfaSolution(this);
        }

        /// <summary>
        /// The managers are created in a fixed order, each receiving this instance as owner. A
        /// source manager made here is not Init'ed, because CreateExpandManager creates and
        /// initialises one only when the field is still null.
        /// </summary>
        public AlfaModelSource(bool bHasSourceManager) {
            if (bHasSourceManager) {
                _sourceManager = new AlfaModelSourceManager(this);
            }
            context = new AlfaContext(this);
            solution = new AlfaSolution(this);
            docManager = new AlfaDocMan(this);
            rightsManager = new AlfaRightsManager(this);
            cntxInstanceManager = new AlfaContextInstancesManager(this);
            poConfigManager = new AlfaPOConfigurationManager(this);
            extSourceManager = new AlfaExternalSourceManager(this);
            searchManager = new AlfaSearchManager();
            userActivityTracking = new Manager(this);
            imageManager = new AlfaImageManager(this);
            reportManager = new AlfaReportManager(this);
            publicationManager = new AlfaPublicationManager(this);
            workflowManager = new AlfaWorkflowManager(this);
            eventManager = new EventManager(this);
            presUsageManager = new PresentationUsageManager(this);
            userManager = new AlfaUserManager(this);
            resBundleManger = new AlfaResourceBundleManager(this);
            globalFilterManager_design = new AlfaGlobalFilterParamDefManager(this);
            globalFilterManager = new UserGlobalFilterParamManager(this);
            runtimeDataWorkbenchManager = new RuntimeDataWorkbenchManager(this);
            DataQualityManager = new DataQualityRulesManager(this);
            DataActionManager = new DataActionRulesManager(this);
        }

        /// <summary>
        /// Builds a secondary source from a main one. The alias is cloned, so changes here do not
        /// reach the main source, while ServerAlias and ServiceProvider are shared references. The
        /// database, user and cultures are not taken over and keep their defaults. All managers
        /// come from this(false), so no source manager is created.
        /// </summary>
        public AlfaModelSource(AlfaModelSource aMainSource) : this(false) {
            alias = aMainSource.Alias.Clone();
            ServerAlias = aMainSource.ServerAlias;
            bCheckDbCompatibility = true;
            bReadAssebliesFromDB = false;
            bCheckDbAccess = true;
            ServiceProvider = aMainSource.ServiceProvider;
        }

        public ExpandManager ExpandManager {
            get {
                return expandManager;
            }
            set {
                expandManager = value;
            }
        }

        public bool UseResourceService {
            get {
                return _bUseResourceService;
            }
            set {
                _bUseResourceService = value;
            }
        }

        public bool UseMemoryDatabase {
            get {
                return _bMemoryDatabase;
            }
            set {
                _bMemoryDatabase = value;
            }
        }

        public IAlfaMMStorageManagerBridge MMStorageManagerBridge {
            get {
                return _mmStorageManager;
            }
        }

        /// <summary>
        /// The order matters. The source manager must exist and be initialised before the expand
        /// manager reads from the database, and the expand manager's Mode is set before
        /// ReadFromDatabase. The solution, search, rights, document and external-source managers
        /// are then initialised, and the null checks let the parameterless constructor's partial
        /// setup pass through.
        /// </summary>
        public virtual void CreateExpandManager(DeveloperMode aMode) {
            if (_sourceManager == null) {
                _sourceManager = new AlfaModelSourceManager(this);
                _sourceManager.Init();
            }
            expandManager = new ExpandManager(this);
            expandManager.Mode = aMode;
            expandManager.ReadFromDatabase();
            if (solution != null) {
                solution.Init();
            }
            if (searchManager != null) {
                searchManager.Init(this, false);
            }
            if (rightsManager is not null) {
                rightsManager.Init();
            }
            if (docManager != null) {
                docManager.Init();
            }
            if (extSourceManager != null) {
                extSourceManager.Init();
            }
        }

        /// <summary>
        /// Clears both managers before dropping them. The next CreateExpandManager call will then
        /// build and Init a fresh source manager.
        /// </summary>
        public virtual void ClearExpandManager() {
            if (expandManager != null) {
                expandManager.Clear();
            }
            expandManager = null;
            if (_sourceManager != null) {
                _sourceManager.Clear();
            }
            _sourceManager = null;
        }

        public string Guid {
            get {
                return guid;
            }
        }

        public AlfaDbDriverType DatabaseDriver {
            get {
                return dbDriver;
            }
            set {
                dbDriver = value;
            }
        }

        public bool IsAuditActive {
            get {
                return bAuditActive;
            }
        }

        /// <summary>
        /// Returns the previous flag so a caller can restore it later. With no database attached
        /// only the flag changes; otherwise every audit trigger is switched to match.
        /// </summary>
        public bool EnableAudit(bool bFlag) {
            bool bOldState = bAuditActive;
            bAuditActive = bFlag;
            if (DB != null) {
                DB.AuditManager.EnableAllAuditTriggers(bFlag);
            }
            return bOldState;
        }

        public AlfaGuiMode GuiMode {
            get {
                return guiMode;
            }
            set {
                guiMode = value;
            }
        }

        /// <summary>
        /// Undoes any GuiMode override by taking the mode stored in the current alias.
        /// </summary>
        public void RestoreGuiMode() {
            guiMode = alias.GuiMode;
        }

        public bool IsServer {
            get {
                return isServer;
            }
            set {
                isServer = value;
            }
        }

        public AlfaPOConfigurationManager POConfigurationManager {
            get {
                return poConfigManager;
            }
        }

        public AlfaContextInstancesManager ContextInstanceManager {
            get {
                return cntxInstanceManager;
            }
        }

        /// <summary>
        /// Swaps in the new manager and hands back the old one, so a caller can put it back
        /// afterwards.
        /// </summary>
        public AlfaContextInstancesManager ReplaceContextInstanceManager(AlfaContextInstancesManager aNewManager) {
            AlfaContextInstancesManager oldManager = cntxInstanceManager;
            cntxInstanceManager = aNewManager;
            return oldManager;
        }

        public object PresentationApp {
            get {
                return presentationApp;
            }
            set {
                presentationApp = value;
            }
        }

        /// <summary>
        /// Resets both cultures; SetMMCulture also changes the thread's current culture when the
        /// invariant culture is known to MultiCultureManager.
        /// </summary>
        public void ClearCulture() {
            SetMMCulture(AlfaMultiCultureManager.Invariant);
            SetDataCulture(AlfaMultiCultureManager.Invariant);
        }

        public int MMCulture {
            get {
                return mmCulture;
            }
        }

        /// <summary>
        /// Builds a new CultureInfo on each read through GetMMCultureInfo.
        /// </summary>
        public bool IsRightToLeftCulture {
            get {
                return GetMMCultureInfo().TextInfo.IsRightToLeft;
            }
        }

        public System.Globalization.CultureInfo? CurrentCulture {
            get {
                return System.Globalization.CultureInfo.CurrentCulture;
            }
        }

        /// <summary>
        /// Prefers the culture definition held by MultiCultureManager. When none exists, the number
        /// is passed straight to the CultureInfo(int) constructor, which throws
        /// CultureNotFoundException if it is not a supported LCID.
        /// </summary>
        public System.Globalization.CultureInfo GetMMCultureInfo() {
            AlfaMMCulture culture = MultiCultureManager.GetCulture(mmCulture);
            System.Globalization.CultureInfo cultureInfo = null;
            if (culture != null) {
                cultureInfo = culture.CreateCultureInfo();
            } else {
                cultureInfo = new System.Globalization.CultureInfo(mmCulture);
            }
            return cultureInfo;
        }

        public string CurrentWorkspace { get; internal set; }

        /// <summary>
        /// Returns the LCID of the thread culture that was current before the call, not the
        /// previous mmCulture. An unknown culture leaves both the thread culture and mmCulture
        /// unchanged, yet the current LCID is still returned. mmCulture receives the culture's
        /// BaseCulture rather than the argument itself.
        /// </summary>
        public int SetMMCulture(int iCulture) {
            int iOldCulture = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
            AlfaMMCulture culture = MultiCultureManager.GetCulture(iCulture);
            if (culture != null) {
                System.Globalization.CultureInfo.CurrentCulture = culture.CreateCultureInfo();
                mmCulture = culture.BaseCulture;
            }
            return iOldCulture;
        }

        public int DataCulture {
            get {
                return dataCulture;
            }
        }

        /// <summary>
        /// Stores the result of CheckDataCulture rather than the raw argument, and returns the
        /// prior value so a caller can restore it.
        /// </summary>
        public int SetDataCulture(int iCulture) {
            int iOldCulture = dataCulture;
            dataCulture = MultiCultureManager.CheckDataCulture(iCulture);
            return iOldCulture;
        }

        /// <summary>
        /// False both for the invariant culture and for the multi-translated marker -1; true only
        /// for a single concrete data culture.
        /// </summary>
        public bool IsDataTranslated {
            get {
                return dataCulture != AlfaMultiCultureManager.Invariant && dataCulture != -1;
            }
        }

        /// <summary>
        /// Keeps only the entries that are flagged to rebuild indices and were used in Write mode.
        /// Variables in their table names are resolved with argValues, and blank results are
        /// dropped. When nothing remains, no call is made at all; this matters because the other
        /// overload treats an empty list as a request to rebuild every table.
        /// </summary>
        public void RebuildTableIndices(DatabaseTablesUsage tableUsage, System.Collections.Generic.Dictionary<string, string> argValues = null) {
            QuanoLix.AlfaStrArray tables = new QuanoLix.AlfaStrArray();
            tableUsage.WriteOrReadEntries.ToList().ForEach(entry => {
                if (entry.RebuildIndicesAfterUsage && entry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Write) {
                    string tableName = DatabaseTablesUsage.ApplyVariablesToTableName(this, entry, argValues);
                    if (!string.IsNullOrWhiteSpace(tableName)) {
                        tables.Add(tableName);
                    }
                }
            });
            if (tables.Count > 0) {
                RebuildTableIndices(tables);
            }
        }

        /// <summary>
        /// Each name is first resolved as a class name. A class adds its own table when it has one
        /// and its audit table when audited; a name that matches no class is used as a table name
        /// directly. For example, an audited class "Customer" with a table yields two names. Names
        /// missing from the database are logged as warnings and skipped.
        /// </summary>
        public void RebuildTableIndices(QuanoLix.AlfaStrArray tables = null) {
            if (tables is not null && tables.Count > 0) {
                QuanoLix.AlfaStrArray tableNames = new QuanoLix.AlfaStrArray();
                foreach (string name in tables) {
                    AlfaClass alfaClass = FindClassByName(name);
                    if (alfaClass != null) {
                        if (alfaClass.HasTable) {
                            tableNames.Add(alfaClass.DBTableName);
                        }
                        if (alfaClass.Audit) {
                            tableNames.Add(alfaClass.AuditTableName);
                        }
                    } else {
                        tableNames.Add(name);
                    }
                }
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, "ModelSource.RebuildTableIndices - " + tableNames.ToCommaString(), null, false);
                QuanoLix.AlfaStrArray existingTables = DB.GetAllTableNames();
                foreach (string tableName in tableNames) {
                    if (!existingTables.Contains(tableName)) {
                        QuanoLix.LogHelper.WriteWarning(QuanoLix.LogSubjects.General, "RebuildTableIndices, table with name " + tableName + " not found");
                    } else {
                        DB.RebuildTableIndices(tableName);
                    }
                }
            } else {
                // A null or empty list means rebuild all, which is signalled to the database by an
                // empty table name.
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, "ModelSource.RebuildTableIndices - ALL", null, false);
                DB.RebuildTableIndices("");
            }
        }

        public bool IsDataMultiTranslated {
            get {
                return dataCulture == -1;
            }
        }

        public bool CheckDbCompatibility {
            get {
                return bCheckDbCompatibility;
            }
            set {
                bCheckDbCompatibility = value;
            }
        }

        public bool CheckDbAccess {
            get {
                return bCheckDbAccess;
            }
            set {
                bCheckDbAccess = value;
            }
        }

        public virtual AlfaMSAlias Alias {
            get {
                return alias;
            }
            set {
                alias = value;
            }
        }

        public AlfaLoginInfo LoginInfo {
            get {
                return loginInfo;
            }
        }

        /// <summary>
        /// The user's own scheme wins; the global current scheme is used only when no user is set.
        /// </summary>
        public QuanoLix.AlfaGuiScheme GuiScheme {
            get {
                QuanoLix.AlfaGuiScheme scheme = QuanoLix.AlfaGuiScheme.CurrentScheme;
                if (user != null) {
                    scheme = user.GuiScheme;
                }
                return scheme;
            }
        }

        public bool UseAria {
            get {
                bool bUseAria = false;
                if (user != null) {
                    bUseAria = user.UseAria;
                }
                return bUseAria;
            }
        }

        public bool UsageTermsAknowledged {
            get {
                return bUsageTermsAknowledged;
            }
            set {
                bUsageTermsAknowledged = value;
            }
        }

        /// <summary>
        /// True only while the scheme applies usage-terms acknowledgement and the flag has not yet
        /// been set through UsageTermsAknowledged.
        /// </summary>
        public bool NeedsUsageTermsAknowledgement {
            get {
                return GuiScheme.UsageTermsAknowledgementOptions.IsApplied && !bUsageTermsAknowledged;
            }
        }

        /// <summary>
        /// Loads every broadcast message ordered by creation date. Null is returned both when there
        /// are none and when any exception occurs, which is logged at debug level. With bShowAll
        /// the full set is returned unfiltered; otherwise each row is checked against its dates,
        /// its active flag, per-user dismissal and its targeting lists.
        /// </summary>
        public AlfaDataSet GetBroadcastMessages(bool bShowAll = true) {
            try {
                AlfaSql sql = new AlfaSql("ALFA_BROADCAST_MESSAGE", "MESSAGE,ACTIVE,CREATION_DATE,IS_HTML,START_DATE,END_DATE,IS_TIMED_MESSAGE", "CREATION_DATE");
                AlfaDataSet messages = GetDataSet(sql);
                if (messages.Count > 0) {
                    if (!bShowAll) {
                        System.DateTime today = System.DateTime.Now.Date;
                        // Walks backwards so that RemoveRow does not shift rows that are still to
                        // be visited.
                        for (int row = messages.Count - 1; row >= 0; row--) {
                            // Timed messages are judged only by their date window and ignore
                            // ACTIVE; untimed messages need ACTIVE set.
                            if (messages.GetBool(row, "IS_TIMED_MESSAGE")) {
                                System.DateTime endDate = messages.GetDate(row, "END_DATE");
                                // Comparing dates without times keeps a message visible through
                                // its whole end day; a default date means that side of the window
                                // is open.
                                if (endDate != default(System.DateTime) && today > endDate.Date) {
                                    messages.RemoveRow(messages[row].Reference);
                                    continue;
                                }
                                System.DateTime startDate = messages.GetDate(row, "START_DATE");
                                if (startDate != default(System.DateTime) && today < startDate.Date) {
                                    messages.RemoveRow(messages[row].Reference);
                                    continue;
                                }
                            } else if (!messages.GetBool(row, "ACTIVE")) {
                                messages.RemoveRow(messages[row].Reference);
                                continue;
                            }
                            // Hides a message for which a dismissal row exists for this user and
                            // this message. Single quotes in both values are doubled before they
                            // are embedded as SQL literals.
                            string disabledSql = "SELECT 1 FROM ALFA_BROADCAST_DISABLED WHERE A_USER = '" + user.Reference.ToString().Replace("'", "''") + "' AND A_REF = '" + messages[row].Reference?.ToString().Replace("'", "''") + "'";
                            AlfaDataSet disabled = GetDataSetSql(disabledSql);
                            if (disabled != null && disabled.Count > 0) {
                                messages.RemoveRow(messages[row].Reference);
                                continue;
                            }
                            // Each non-empty targeting list (users, profiles, user groups) counts
                            // as one restriction, and matching any one of them keeps the message
                            // through continue. The message is removed only if at least one list
                            // existed and none matched; with no lists it goes to everyone. For
                            // example, profiles [P1] with the user on P2, and groups [G1] with the
                            // user in G1, means the message is kept at the group check.
                            int iRestrictions = 0;
                            AlfaRefArray toUsers = Context.GetRefArrayValue(messages[row].Reference, "TO_USERS");
                            if (toUsers is not null && toUsers.Count > 0) {
                                iRestrictions++;
                                if (toUsers.Contains(user.Reference)) {
                                    continue;
                                }
                            }
                            AlfaRefArray toProfiles = Context.GetRefArrayValue(messages[row].Reference, "TO_PROFILES");
                            if (toProfiles is not null && toProfiles.Count > 0) {
                                iRestrictions++;
                                if (user.CurrentProfile != null && toProfiles.Contains(user.CurrentProfile.Reference)) {
                                    continue;
                                }
                            }
                            AlfaRefArray toUserGroups = Context.GetRefArrayValue(messages[row].Reference, "TO_USER_GROUPS");
                            if (toUserGroups is not null && toUserGroups.Count > 0) {
                                iRestrictions++;
                                // Direct group membership is tried first, and the virtual groups
                                // derived from it only when the direct intersection is empty. A
                                // user with no groups never matches this list.
                                AlfaRefArray userGroups = rightsManager.UserGroups;
                                bool bInGroup = false;
                                if (userGroups is not null && userGroups.Count != 0) {
                                    if (toUserGroups.Intersection(userGroups).Count != 0) {
                                        bInGroup = true;
                                    } else {
                                        userGroups = rightsManager.GetUserVirtualUserGroups(userGroups);
                                        bInGroup = toUserGroups.Intersection(userGroups).Count != 0;
                                    }
                                }
                                if (bInGroup) {
                                    continue;
                                }
                            }
                            if (iRestrictions > 0) {
                                messages.RemoveRow(messages[row].Reference);
                            }
                        }
                    }
                    return messages;
                }
                return null;
            } catch (System.Exception ex) {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex, false);
            }
            return null;
        }

        public AlfaSolution Solution {
            get {
                return solution;
            }
        }

        public System.Collections.Generic.List<string> TmpFiles { get { return tmpFiles; } }

        /// <summary>
        /// Merges messages from the external-source manager, the solution and the source manager
        /// into one new array, so clearing it does not touch the sources.
        /// </summary>
        public QuanoLix.AlfaStrArray GetErrors() {
            QuanoLix.AlfaStrArray errors = new QuanoLix.AlfaStrArray();
            if (ExternalSourceManager.ErrorMessages.Count > 0) {
                errors.Adjoin(extSourceManager.ErrorMessages);
            }
            if (solution != null) {
                errors.Adjoin(solution.GetErrors());
            }
            if (_sourceManager != null) {
                errors.Adjoin(_sourceManager.GetErrors());
            }
            return errors;
        }

        /// <summary>
        /// Clears the same three sources that GetErrors reads.
        /// </summary>
        public void ClearErrors() {
            ExternalSourceManager.ErrorMessages.Clear();
            if (solution != null) {
                solution.ClearErrors();
            }
            if (_sourceManager != null) {
                _sourceManager.ClearErrors();
            }
        }

        public virtual AlfaServerOptions GetServerOptions() {
            return Alias.ServerOptions;
        }

        /// <summary>
        /// Appends the query parameters as given, without encoding; a web server value of "srv/"
        /// gives "srv/ExternalAccess.aspx?AccessType=T&amp;Bookmark=G" for type T and guid G.
        /// </summary>
        public string CreateExpressViewLink(string aMsgType, string aGuid) {
            return GetWebServerExternalAccessPage() + "?AccessType=" + aMsgType + "&Bookmark=" + aGuid;
        }

        /// <summary>
        /// These overloads all reach the eight-argument form with empty CC and BCC, and plain text
        /// unless bBodyHtml says otherwise. Each call creates a new EMailManager.
        /// </summary>
        public void SendMail(string aSmtpServer, string aFrom, string aTo, string aSubject, string aBody) {
            SendMail(aSmtpServer, aFrom, aTo, aSubject, aBody, "", "", false);
        }

        public void SendMail(string aSmtpServer, string aFrom, string aTo, string aSubject, string aBody, bool bBodyHtml) {
            SendMail(aSmtpServer, aFrom, aTo, aSubject, aBody, "", "", bBodyHtml);
        }

        public void SendMail(string aSmtpServer, string aFrom, string aTo, string aSubject, string aBody, string aCC, string aBCC) {
            SendMail(aSmtpServer, aFrom, aTo, aSubject, aBody, aCC, aBCC, false);
        }

        public void SendMail(string aSmtpServer, string aFrom, string aTo, string aSubject, string aBody, string aCC, string aBCC, bool bBodyHtml) {
            EMailManager mailManager = new EMailManager(this);
            mailManager.SendMail(aSmtpServer, aFrom, aTo, aSubject, aBody, aCC, aBCC, bBodyHtml);
        }

        public void SendMail(string aSmtpServer, EMailInfoArray emails) {
            EMailManager mailManager = new EMailManager(this);
            mailManager.SendMail(aSmtpServer, emails);
        }

        public void SendMail(string aSmtpServer, EMailInfo email) {
            EMailManager mailManager = new EMailManager(this);
            mailManager.SendMail(aSmtpServer, email);
        }

        /// <summary>
        /// After server variables are applied, exactly one trailing slash or backslash is removed,
        /// so "srv/help//" becomes "srv/help/".
        /// </summary>
        public string GetHelpServer() {
            string helpServer = alias.ServerOptions.HelpServer;
            helpServer = ApplyServerVarsTo(helpServer, false);
            helpServer = !string.IsNullOrWhiteSpace(helpServer) && (helpServer.EndsWith('/') || helpServer.EndsWith('\\')) ? helpServer.Substring(0, helpServer.Length - 1) : helpServer;
            return helpServer;
        }

        /// <summary>
        /// Builds server/language/index.html using the two-letter language of the current UI
        /// culture. A blank help server gives "". Any failure, such as a culture unknown to
        /// MultiCultureManager, is logged and also gives "".
        /// </summary>
        public string GetExpandHelpFile() {
            try {
                string helpFile = "index.html";
                string helpServer = GetHelpServer().Trim();
                if (helpServer == "") {
                    return "";
                }
                string language = MultiCultureManager.GetCulture(MMCulture).CreateCultureInfo().TwoLetterISOLanguageName;
                if (helpServer[helpServer.Length - 1] == '/' || helpServer[helpServer.Length - 1] == '\\') {
                    helpServer = helpServer.Substring(0, helpServer.Length - 1);
                }
                helpServer = $"{helpServer}/{language}/{helpFile}";
                return helpServer;
            } catch (System.Exception ex) {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex, false);
                return "";
            }
        }

        public string GetWebServer() {
            string webServer = alias.ServerOptions.WebServer;
            webServer = ApplyServerVarsTo(webServer, false);
            return webServer;
        }

        public string GetSuggestionUrl() {
            string url = alias.ServerOptions.SuggestionUrl;
            url = ApplyServerVarsTo(url, false);
            return url;
        }

        public string GetSupportUrl() {
            string url = alias.ServerOptions.SupportUrl;
            url = ApplyServerVarsTo(url, false);
            return url;
        }

        /// <summary>
        /// Falls back to the web server when no REST server is configured, and checks this before
        /// variables are applied, so a setting that only becomes empty after substitution does not
        /// trigger the fallback.
        /// </summary>
        public string GetRestServer() {
            string restServer = alias.ServerOptions.RestServer;
            if (string.IsNullOrWhiteSpace(restServer)) {
                restServer = alias.ServerOptions.WebServer;
            }
            restServer = ApplyServerVarsTo(restServer, false);
            return restServer;
        }

        public string GetTestWebServer() {
            string webServer = alias.TestWebServer;
            webServer = ApplyServerVarsTo(webServer, false);
            return webServer;
        }

        public string GetSearchIndexDir() {
            string indexDir = alias.SearchIndexDir;
            indexDir = ApplyServerVarsTo(indexDir, false);
            return indexDir;
        }

        /// <summary>
        /// Needs the directory to exist and to hold at least one .cfs file anywhere below it; Any
        /// stops at the first match.
        /// </summary>
        public bool HelpSearchIndexIsAvailable() {
            string indexDir = GetSearchIndexDir();
            string pattern = "*.cfs";
            if (string.IsNullOrWhiteSpace(indexDir)) {
                return false;
            }
            if (!System.IO.Directory.Exists(indexDir) || !System.IO.Directory.EnumerateFiles(indexDir, pattern, System.IO.SearchOption.AllDirectories).Any()) {
                return false;
            }
            return true;
        }

        public string GetDocStoragePath() {
            string path = alias.DocStoragePath;
            path = ApplyServerVarsTo(path, false);
            return path;
        }

        public string GetSolutionCaption() {
            string caption = alias.SolutionCaption;
            caption = ApplyServerVarsTo(caption, false);
            return caption;
        }

        /// <summary>
        /// Normalises a single trailing separator to "/" before appending the page name. An empty
        /// web server yields just "ExternalAccess.aspx".
        /// </summary>
        public string GetWebServerExternalAccessPage() {
            string page = GetWebServer();
            if (page != "") {
                if (page[page.Length - 1] == '/' || page[page.Length - 1] == '\\') {
                    page = page.Substring(0, page.Length - 1);
                }
                page += "/";
            }
            page += "ExternalAccess.aspx";
            return page;
        }

        public bool IsPersistentUsrCntx() {
            return true;
        }

        public AlfaRightsManager RightsManager {
            get {
                return rightsManager;
            }
        }

        public AlfaAuditManager AuditManager {
            get {
                return null;
            }
        }

        public AlfaSearchManager SearchManager {
            get {
                return searchManager;
            }
        }

        public AlfaExternalSourceManager ExternalSourceManager {
            get {
                return extSourceManager;
            }
        }

        public Manager UserActivityTracking {
            get {
                return userActivityTracking;
            }
        }

        public bool CacheInstances {
            get {
                return bCacheInstances;
            }
            set {
                bCacheInstances = value;
            }
        }

        internal virtual System.Collections.Hashtable TmpInstanceHash {
            get {
                return _tmpInstanceHash;
            }
        }
        /// <summary>
        /// Reference-counted. Setting it true twice gives a count of 2; one false leaves the hash
        /// active at 1, and a second false drops it. A true while already active keeps the existing
        /// hash and its entries, and extra falses clamp the count back to 0.
        /// </summary>
        public virtual bool CacheInstancesTmp {
            get {
                if (TmpInstanceHash != null) {
                    return true;
                }
                return false;
            }
            set {
                if (value) {
                    if (TmpInstanceHash != null) {
                        iTmpHash++;
                        return;
                    }
                    _tmpInstanceHash = new System.Collections.Hashtable();
                    iTmpHash = 1;
                    return;
                }
                iTmpHash--;
                if (iTmpHash <= 0) {
                    _tmpInstanceHash = null;
                    iTmpHash = 0;
                }
            }
        }

        public int InstanceCount {
            get {
                return instanceCount;
            }
            set {
                instanceCount = value;
            }
        }

        public bool ReadAssembliesFromDatabase {
            get {
                return bReadAssebliesFromDB;
            }
            set {
                bReadAssebliesFromDB = value;
            }
        }

        /// <summary>
        /// Spins until the write state is free, sleeping 200 ms between tries. The mutex is held
        /// only while checking, so ExitWrite on another thread can get in. The connection is pinged
        /// on each try, and a lost connection throws instead of waiting forever. It must not be
        /// called again before ExitWrite, because the state stays -1 until then.
        /// </summary>
        private void EnterWrite() {
            while (true) {
                instanceMutex.WaitOne();
                try {
                    if (!DB.PingReopen("AlfaModelSource.EnterWrite", AlfaServer.IsServerReady)) {
                        throw new AlfaDBException(QuanoLix.AlfaError.DatabaseConnectionLost);
                    }
                    if (iWriteState == 0) {
                        iWriteState = -1;
                        break;
                    }
                } finally {
                    instanceMutex.ReleaseMutex();
                }
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The write state is reset before the ping and regardless of its outcome, so a failed ping
        /// still lets waiting writers proceed.
        /// </summary>
        private void ExitWrite() {
            instanceMutex.WaitOne();
            iWriteState = 0;
            try {
                DB.PingReopen("AlfaModelSource.ExitWrite", AlfaServer.IsServerReady);
            } finally {
                instanceMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Acts only when a database is attached: closes it and opens a connection again on the
        /// same object. Any exception is logged at debug level and not rethrown.
        /// </summary>
        public void ReopenDatabase() {
            try {
                if (IsDatabaseAttached) {
                    _ = DB.LockGuid;
                    _ = DB.UserName;
                    DB.Close();
                    DB.OpenBriritorConnection(false);
                }
            } catch (System.Exception ex) {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex, false);
            }
        }

        public virtual AlfaModelSourceManager SourceManager {
            get {
                return _sourceManager;
            }
        }

        public AlfaContext Context {
            get {
                return context;
            }
        }

        public AlfaUser User {
            get {
                return user;
            }
            set {
                user = value;
            }
        }

        /// <summary>
        /// Reads through SourceManager without a null check, so it needs a source manager to exist.
        /// </summary>
        public AlfaEnvOptions EnvOptions {
            get {
                return SourceManager.envOptions;
            }
        }

        /// <summary>
        /// Detaches the old database by clearing its back-reference, then links the new one.
        /// CheckDbCompatibility is copied at assignment time, so later changes to that flag do not
        /// reach an already attached database. Assigning null leaves dbDriver at its last value.
        /// </summary>
        public virtual AlfaDatabase DB {
            get {
                return _db;
            }
            set {
                if (_db != null) {
                    _db.ModelSource = null;
                }
                _db = value;
                if (value != null) {
                    value.ModelSource = this;
                    value.IsDatabaseCompatibilityCheckRequired = CheckDbCompatibility;
                    dbDriver = value.DriverType;
                }
            }
        }

        public int Session {
            get {
                return iSession;
            }
            set {
                iSession = value;
            }
        }

        public string WebSubsessionID {
            get {
                return webSubsessionId;
            }
            set {
                webSubsessionId = value;
            }
        }

        public string WebSessionID {
            get {
                return webSessionId;
            }
            set {
                webSessionId = value;
            }
        }

        public int UserProfile {
            get {
                return iUserProfile;
            }
            set {
                iUserProfile = value;
            }
        }

        public int WebSessionTimeout {
            get {
                return webSessionTimeout;
            }
            set {
                webSessionTimeout = value;
            }
        }

        public string GetUpperFunctionName() {
            return "";
        }

        public string GetLowerFunctionName() {
            return "";
        }

        /// <summary>
        /// Tests the backing field directly rather than the virtual DB property, so an override of
        /// DB does not change this result.
        /// </summary>
        public bool IsDatabaseAttached {
            get {
                return _db != null;
            }
        }
    }
}
