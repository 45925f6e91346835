/*
 * Runs condition definitions for the engine and reports the first one that fails, sending each to
 * a report query, a parsed expression or a code executor according to its type. Conditions are
 * looked up by name in ViewManager, and their state and result type decide whether a failure is
 * reported. Alongside this it keeps a static list of background tasks started through RunTask,
 * looks up gallery and instance icons, takes and releases per-request pooled connections, opens a
 * master model source, and builds a separate database connection for ADIF execution that writes
 * itself into an audit table.
 */
using QuanoLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix.Utilities;
using System.Linq.Expressions;
using AlfaCore.Voice;
using System.Threading.Tasks;
using AlfaCore.ModelSource.ModelSourceServices;
using System.Security.Cryptography;
using System.Data.Common;
using System.Data;
using Microsoft.Extensions.DependencyInjection;
using AlfaCore.Infrastructure;


namespace AlfaCore
{
    public partial class AlfaModelSource : IAlfaClassesService, IAlfaClassInstancesService, IAlfaTransactionsService, IAlfaDataSetService, IAlfaCultureService, IAlfaConditionExecutionService
    {
        /// <summary>
        /// Static, so one list is shared by every AlfaModelSource. AddTask and RemoveTask lock on
        /// the list object itself, so any other code that reads or changes it should take the same
        /// lock.
        /// </summary>
        public static List<Task> RunningTask = new List<Task>();

        /// <summary>
        /// Runs the usages in array order and returns the first ErrorState that is not Ok, so later
        /// usages do not run after a failure. An empty array returns a fresh Ok state.
        /// </summary>
        public ErrorState ExecuteConditions(ExecutionObjectUseArray array, string anOwner, AlfaNameValueCollection controlValues,
                                            AlfaReference baseRef, AlfaReference cntxRef, bool bTestMode = false)
        {
            ErrorState err;

            for (int i = 0; i < array.Count; ++i)
            {
                err = ExecuteCondition(array[i], anOwner, controlValues, baseRef, cntxRef, bTestMode );
                if (!err.IsOk)
                    return err;
            }

            err = new ErrorState();
            err.Error = AppError.Ok;

            return err;
        }

        /// <summary>
        /// A missing definition returns Ok after a warning, so it never blocks the caller. Outside
        /// test mode the same is true for Plan and Retired definitions; test mode skips only this
        /// state check.
        /// </summary>
        public ErrorState ExecuteCondition(AlfaExecObjectUsage usage, string anOwner, AlfaNameValueCollection controlValues,
                                            AlfaReference baseRef, AlfaReference cntxRef, bool bTestMode = false)
        {
            ErrorState err = new ErrorState();
            err.Error = AppError.Ok;

            AlfaConditionDef condDef = ViewManager.GetConditiontDef(usage.Name);
            if (condDef == null)
            {
                LogHelper.WriteWarning(LogSubjects.Conditions, string.Format(Tr.Translate("An attempt to fetch a non-existent {0} condition was made."), usage.Name));
                return err;
            }

            if (!bTestMode)
            {
                if (condDef.State == DefStates.Plan)
                {
                    LogHelper.WriteWarning(LogSubjects.Conditions, string.Format(Tr.Translate("Condition {0} is not active and cannot be executed."), condDef.Name));
                    return err;
                }
                else if (condDef.State == DefStates.Retired)
                {
                    LogHelper.WriteWarning(LogSubjects.Conditions, string.Format(Tr.Translate("Condition {0} is retired and cannot be executed."), condDef.Name));
                    return err;
                }
            }

            LogHelper.WriteDebug(LogSubjects.Conditions, string.Format(Tr.Translate("Execute Condition {0}"), condDef.Name));

            // Each branch gathers attribute values and evaluates the check. Report and Expression
            // then compare the outcome with ResultType: Positive fails when the check comes out
            // false or empty, and Negative fails when it comes out true or non-empty. A failure
            // sets the definition's Message on err.
            switch (condDef.Type)
            {
                //custom query
                case AlfaConditionDef.Types.Report:
                    {
                        // A missing report, or a report whose view cannot be built, returns Error.
                        // This differs from a missing condition, which returns Ok.
                        AlfaReport report = ReportManager.GetReport(condDef.Report);
                        if (report == null)
                        {
                            LogHelper.WriteWarning(LogSubjects.Conditions, string.Format(Tr.Translate("An attempt to fetch a non-existent report {0} was made."), condDef.Report));
                            err.Error = AppError.Error;
                            return err;
                        }

                        // The temporary view is used only to find the control matching each
                        // attribute's SQL parameter name, so that the control's value type can
                        // decide the quoting below.
                        AlfaViewDef viewDef = report.CreateTmpView(this);
                        if (viewDef == null)
                        {
                            LogHelper.WriteWarning(LogSubjects.Conditions, string.Format(Tr.Translate("Can't ceate view for report {0}."), condDef.Report));
                            err.Error = AppError.Error;
                            return err;
                        }


                        AlfaNameValueCollection attrValues = new AlfaNameValueCollection();
                        for (int i = 0; i < usage.Attributes.Count; ++i)
                        {
                            ExecutionObjecUseAttr attr = usage.Attributes[i];
                            if (!String.IsNullOrWhiteSpace(attr.Name))
                            {
                                string value = "";

                                // When ParameterRef is set, the value comes from the control
                                // values; otherwise the attribute's literal Value is used.
                                if (!String.IsNullOrWhiteSpace(attr.ParameterRef))
                                    value = controlValues[attr.ParameterRef];
                                else
                                    value = attr.Value;

                                // The value goes through GetSqlString first. A String-typed
                                // control then wraps it in single quotes, so abc becomes 'abc'.
                                value = AlfaSql.GetSqlString(value);

                                AlfaControlDef controlDef = viewDef.FindControlBySqlParamName(attr.Name);
                                if (controlDef != null)
                                {
                                    AlfaValueType valueType = controlDef.ValueType;
                                    if (valueType == AlfaValueType.String || valueType == AlfaValueType.String)
                                        value = "'" + value + "'";
                                }

                                // Blank values are left out, so the query receives no entry for
                                // that parameter name.
                                if (!String.IsNullOrWhiteSpace(value))
                                {
                                    attrValues.Add(attr.Name, value);
                                }
                            }
                        }

                        GeneralQueryExecutor qe = new GeneralQueryExecutor(this, AlfaDbRestrictedUserType.Report, report);
                        AlfaDataSet ds = qe.ExecuteQuery(report.Query, "", baseRef, cntxRef, attrValues);

                        // With Positive, a query that returns zero rows fails. With Negative, any
                        // returned row fails; for example, 3 rows under Negative sets the message.
                        if ((ds.Count == 0 && condDef.ResultType == AlfaConditionDef.ResultTypes.Positive)
                            || (ds.Count > 0 && condDef.ResultType == AlfaConditionDef.ResultTypes.Negative))
                        {
                            err.SetError(condDef.Message);
                        }
                        break;
                    }

                    //expression
                case AlfaConditionDef.Types.Expression:
                    {
                        AlfaNameValueCollection attrValues = new AlfaNameValueCollection();
                        // @BASE and @CONTEXT are written into the caller's controlValues, so
                        // attributes can pick them up through ParameterRef. The caller also sees
                        // these entries after the call.
                        if (!baseRef.IsEmpty)
                        {
                            controlValues.Add("@BASE", baseRef.ToSqlString());
                        }

                        if (!cntxRef.IsEmpty)
                        {
                            controlValues.Add("@CONTEXT", cntxRef.ToSqlString());
                        }

                        for (int i = 0; i < usage.Attributes.Count; ++i)
                        {
                            ExecutionObjecUseAttr attr = usage.Attributes[i];
                            // The lookup in attrValues keeps the first attribute with a given name
                            // and skips later ones with the same name. The report branch has no
                            // such check.
                            if (!String.IsNullOrWhiteSpace(attr.Name) && attrValues[attr.Name] == null)
                            {
                                string value = "";

                                if (!String.IsNullOrWhiteSpace(attr.ParameterRef))
                                    value = controlValues[attr.ParameterRef];
                                else
                                    value = attr.Value;

                                if (!String.IsNullOrWhiteSpace(value))
                                {
                                    attrValues.Add(attr.Name, value);
                                }
                            }
                        }

                        AlfaConditionExpression ae = new AlfaConditionExpression(condDef, anOwner);
                        // Parse yields the tokens in postfix order, and Evaluate consumes them
                        // together with the collected attribute values.
                        List<AEMF_ExprToken> postfix = ae.Parse();

                        bool bResult = ae.Evaluate(postfix, attrValues);
                        if ((!bResult && condDef.ResultType == AlfaConditionDef.ResultTypes.Positive)
                            || (bResult && condDef.ResultType == AlfaConditionDef.ResultTypes.Negative))
                        {
                            err.SetError(condDef.Message);
                        }

                        break;
                    }

                //code
                case AlfaConditionDef.Types.Method:
                    {
                        // Attribute values are gathered the same way as in the expression branch,
                        // including writing @BASE and @CONTEXT into the caller's controlValues.
                        AlfaNameValueCollection attrValues = new AlfaNameValueCollection();
                        if (!baseRef.IsEmpty)
                        {
                            controlValues.Add("@BASE", baseRef.ToSqlString());
                        }

                        if (!cntxRef.IsEmpty)
                        {
                            controlValues.Add("@CONTEXT", cntxRef.ToSqlString());
                        }

                        for (int i = 0; i < usage.Attributes.Count; ++i)
                        {
                            ExecutionObjecUseAttr attr = usage.Attributes[i];
                            if (!String.IsNullOrWhiteSpace(attr.Name) && attrValues[attr.Name] == null)
                            {
                                string value = "";

                                if (!String.IsNullOrWhiteSpace(attr.ParameterRef))
                                    value = controlValues[attr.ParameterRef];
                                else
                                    value = attr.Value;

                                if (!String.IsNullOrWhiteSpace(value))
                                {
                                    attrValues.Add(attr.Name, value);
                                }
                            }
                        }

                        // Init is called before OnExecute. The executor's ErrorState becomes the
                        // result directly, so ResultType is not applied here. DisposeCodeExecutor
                        // runs only if OnExecute returns normally.
                        AlfaConditionCodeExecutor ce = new AlfaConditionCodeExecutor(this, condDef);
                        ce.Init();
                        err = ce.OnExecute(attrValues);
                        ce.DisposeCodeExecutor();

                        break;
                    }
            }

            return err;
        }

        /// <summary>
        /// The task is added to RunningTask before Start, so it is listed before it can finish. The
        /// continuation has no options, so it removes the task however the task ends, whether
        /// completed, faulted or cancelled.
        /// </summary>
        public void RunTask(Action action)
        {
            Task t = new Task(action);
            AddTask(t);
            t.Start();
            t.ContinueWith(task => RemoveTask(task));
        }
        private void AddTask(Task t)
        {
            lock (RunningTask)
            {
                RunningTask.Add(t);
            }
        }

        private void RemoveTask(Task t)
        {
            lock (RunningTask)
            {
                RunningTask.Remove(t);
            }
        }
        /// <summary>
        /// Returns null for a null or empty name. The paths come from AlfaRunTimeEnv. Width and
        /// height are filled only when IconManager returns an icon that has an image; otherwise
        /// they keep their defaults.
        /// </summary>
        public DSIconInfo GetIconInfoByIconName(string anIconName, AlfaIconType anIconType)
        {
            if (anIconName.IsEmptyOrNull())
                return null;
            var iconInfo = new DSIconInfo()
            {
                picName = anIconName,
                picPath = AlfaRunTimeEnv.GetGalleryIconFullPath(anIconName, anIconType),
                picPhysPath = AlfaRunTimeEnv.GetGalleryIconPhysPath(anIconName, anIconType)
            };
            var icon = IconManager.GetIcon(anIconName, anIconType);
            if (icon?.Image != null)
            {
                iconInfo.height = icon.Image.Height;
                iconInfo.width = icon.Image.Width;
            }
            return iconInfo;
        }



        /// <summary>
        /// GetInstanceIcons yields DictionaryEntry pairs of reference and icon name. Grouping by
        /// name resolves each distinct icon once, and the resulting info object is shared by every
        /// reference that uses that icon. A reference already in the result keeps its first entry.
        /// </summary>
        public IDictionary<AlfaReference, DSIconInfo> GetInstanceIconsInfo(IEnumerable<AlfaReference> refs, AlfaIconType anIconType)
        {
            var result = new Dictionary<AlfaReference, DSIconInfo>();
            var iconsHash = GetInstanceIcons(new AlfaRefArray(refs), bUseClassIconsIfNeeded: true).Cast<DictionaryEntry>();
            foreach (var iconRef in iconsHash.GroupBy(de => (string)de.Value))
            {
                var iconDS = GetIconInfoByIconName(iconRef.Key,
                    IconManager.GetIconType(iconRef.Key));
                foreach (var r in iconRef.Select(el => ((AlfaReference)el.Key)).Where(r => !result.ContainsKey(r)))
                    result.Add(r, iconDS);
            }

            return result;
        }
        public void RecreateVoiceSupportManager()
        {
            // Replaces the current voice support manager with a new one bound to this model
            // source.
            voiceSupportManager = new VoiceSupportManager(this);
        }
        /// <summary>
        /// Caches icon names keyed by class and stereotype name for the lifetime of one finder.
        /// </summary>
        private class ClassIconFinder
        {
            private AlfaModelSource ms;
            private IDictionary<string, string> iconsHash = new Dictionary<string, string>();

            internal ClassIconFinder(AlfaModelSource aSource)
            {
                ms = aSource;
            }
            internal string GetClassIconName(AlfaReference aRef)
            {
                string className = ms.GetClassAndStereotypeName(aRef);
                // A reference with no class name returns an empty string and is not cached.
                if (className.IsEmptyOrNull())
                    return string.Empty;
                string result;
                if (iconsHash.TryGetValue(className, out result))
                    return result;
                // A class with no settings icon caches an empty string, so the settings lookup
                // runs at most once per name.
                result = ms.GetSettingsIconNameForClass(className) ?? string.Empty;
                iconsHash[className] = result;
                return result;
            }
        }
        #region sessioning
        /// <summary>
        /// Does nothing unless the alias uses request-based connections. When a connection is
        /// already held it is kept, so repeated calls within a request reuse it.
        /// </summary>
        public virtual void EnterSessionRequest()
        {
            if (!Alias.UseRequestBasedConnection)
                return;

            if (_db.Connection != null) {
                return;
            }
            _db.GetConnectionFromPool();
        }

        /// <summary>
        /// Counterpart of EnterSessionRequest: with request-based connections on, it returns the
        /// connection to the pool, and otherwise it does nothing.
        /// </summary>
        public virtual void ExitSessionRequest()
        {
            if (!Alias.UseRequestBasedConnection)
                return;

            _db.ReleaseConnectionToPool();
        }

        #endregion
        /// <summary>
        /// Creates a model source with the constructor flag true and the given service provider,
        /// starts it with system-administrator login info for the master alias, and then creates an
        /// expand manager in Expand mode.
        /// </summary>
        public static AlfaModelSource OpenMasterDatabase(AlfaMSAlias masterAlias, IServiceProvider serviceProvider)
        {
            string fileName = AlfaGuid.New() + ".amm";
            string fullfileName = AlfaRunTimeEnv.GetRuntimePhysFileName(fileName);
            AlfaLoginInfo loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(masterAlias);
            AlfaModelSource ms = new AlfaModelSource(true) { ServiceProvider = serviceProvider };
            ms.Start(loginInfo, true, false, false);
            ms.CreateExpandManager(Design.DeveloperMode.Expand);
            return ms;
        }
        /// <summary>
        /// Rereads the multiple-config definitions from the database first, then has the view
        /// manager rescan the license.
        /// </summary>
        public void RescanLicense()
        {
            DefMultipleConfigManager.ReadFromDatabase();
            ViewManager.RescanLicense();
        }

        /// <summary>
        /// Builds a new database object from the current alias's driver, subtype and access, the
        /// ADIF execution timeout and the application's unique id, then opens it. The returned
        /// connection is separate from DB and belongs to the caller.
        /// </summary>
        public AlfaDatabase CreateSpecificDbConnectionForADIFExecution()
        {
            var applicationUniqueKeyStore = ServiceProvider.GetRequiredService<IApplicationUniqueIDProvider>();
            string applicationStateKey = applicationUniqueKeyStore.ApplicationUniqueID;
            int? timeOut = DB.Alias.ServerOptions.ADIFExecutionTimeout;
            AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(DB.Alias.DatabaseDriver,
                                                                DB.Alias.DatabaseDriverSubtype,
                                                                DB.Alias.DatabaseAccess,
                                                                timeOut,
                                                                applicationStateKey);
            db.Alias = DB.Alias;
            db.OpenBriritorConnection(false);
            
            string wsID = db.Id;

            // The audit row is written only when the opened connection has a non-empty id.
            if (wsID != "")
            {   
                string tableName = "ALFA_USER_AUDIT";
                string user = User.Name;
                // An empty user name is recorded as BRIRITOR.
                if (String.IsNullOrEmpty(user))
                    user = "BRIRITOR";

                int rp_count = db.ReopenCount;

                var tr = AlfaGuid.New();

                string sql = "";

                // On SQL Server the batch runs only if the audit table exists. It updates the row
                // keyed by the connection's unique identifier, or inserts one if none exists.
                // Single quotes in the user name are doubled.
                if (Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sql = @"IF OBJECT_ID('{0}', 'U') IS NOT NULL begin IF EXISTS (SELECT * FROM {0} WHERE ALFA_WSID = {6} )
BEGIN UPDATE {0} SET ALFA_TR = '{2}', ALFA_USER = '{3}', RP_COUNT = {5} WHERE ALFA_WSID = {6} END
ELSE INSERT INTO {0} (ALFA_WSID, ALFA_USER, ALFA_TR, CREATION_DATE, RP_COUNT) VALUES ({6},N'{3}','{2}',{4},{5}) end;";
                    sql = System.String.Format(sql, tableName, wsID, tr, user.Replace("'", "''"), AlfaSql.GetDateTimeSql(System.DateTime.Now, Alias.DatabaseDriver), rp_count, db.UniqueConnectionIdentifierInDatabase);
                }
                else
                {
                    // On other drivers a MERGE keyed by wsID runs inside EXECUTE IMMEDIATE.
                    // Because the user name sits inside a quoted dynamic string, each of its
                    // single quotes becomes four. The handler ignores SQLCODE -942 and re-raises
                    // any other error.
                    sql = @"BEGIN EXECUTE IMMEDIATE 'MERGE INTO {0} A1 USING (SELECT 1 FROM DUAL) ON (A1.ALFA_WSID = ''{1}'')
WHEN MATCHED THEN UPDATE SET ALFA_TR = ''{2}'', ALFA_USER = ''{3}'', RP_COUNT = {5} WHERE ALFA_WSID = ''{1}''
WHEN NOT MATCHED THEN INSERT (ALFA_WSID, ALFA_USER, ALFA_TR, CREATION_DATE, RP_COUNT) VALUES (''{1}'',''{3}'',''{2}'','{4}',{5})'; EXCEPTION WHEN OTHERS THEN    IF SQLCODE != -942 THEN       RAISE;    END IF; END;";
                    sql = System.String.Format(sql, tableName, wsID, tr, user.Replace("'", "''''"), AlfaSql.GetDateTimeSql(System.DateTime.Now, Alias.DatabaseDriver), rp_count);
                }

                db.ExecuteSql(sql);
                // The connection is flagged as having a prepared transaction once the audit
                // statement has run.
                db.AtLeastOneTransactionPrepared = true;
            }

            return db;
        }
    }
}
