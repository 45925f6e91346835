/*
 * Reads data action definitions, and the rule details that link them to class operations, then
 * runs those actions against a base object. The lookup methods build SQL, load a dataset through
 * the model source and map each row into DataAction or DataActionRuleDetail objects with shared
 * row mappers. Execution walks the actions in execution order. Each action must first pass an
 * optional qualifying query, then it either registers a SqlExecutor event carrying its parsed
 * query or registers an event built from its template. Placeholders @BASE and :BASE in queries are
 * bound to the base object's reference before use.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.Events;
using System;
using System.Collections.Generic;
using System.Text;

namespace AlfaCore.DataActionRules
{
    public class DataActionRulesManager
    {
        /// <summary>
        /// Model source used for every query, direct SQL statement, class lookup and event
        /// registration in this class.
        /// </summary>
        private readonly AlfaModelSource _ms;

        public DataActionRulesManager(AlfaModelSource ms)
        {
            _ms = ms;
        }

        public List<DataAction> GetAllDataActions()
        {
            // Loads every DataAction row. DETAILREF is not selected here, so RuleDetailRef stays
            // unset on these results.
            AlfaSql dataActionsQuery = new AlfaSql("DataAction", "Name,Description,ActionType,QueryDefinition,EventTemplate,QualifyingQuery,IsAsynchronous");
            var ds = _ms.GetDataSet(dataActionsQuery);

            return GetDataActions(ds);
        }

        private List<DataAction> GetDataActions(AlfaDataSet ds)
        {
            List<DataAction> dataActions = new List<DataAction>();
            // Shared mapper for both the plain query and the joined rule queries. SQLQuery is
            // passed as the fallback for ActionType.
            for (int ix = 0; ix < ds.Rows.Count; ix++)
            {
                var rule = new DataAction
                {
                    Reference = ds.Rows[ix].Reference,
                    Name = ds.GetString(ix, "Name"),
                    Description = ds.GetString(ix, "Description"),
                    Type = ds.GetEnum<DataActionType>(ix, "ActionType", DataActionType.SQLQuery),
                    QueryDefinition = ds.GetString(ix, "QueryDefinition"),
                    EventTemplate = ds.GetString(ix, "EventTemplate"),
                    QualifyingQuery = ds.GetString(ix, "QualifyingQuery"),
                    IsAsynchronous = ds.GetBool(ix, "IsAsynchronous"),
                };

                // Only the rule joins alias DET.REFSTR as DETAILREF, so the link to the rule
                // detail is filled only for actions fetched per class operation or per property.
                if (ds.Columns.Contains("DETAILREF"))
                {
                    rule.RuleDetailRef = ds.GetReference(ix, "DETAILREF");
                }

                dataActions.Add(rule);
            }

            return dataActions;
        }

        public List<DataActionRuleDetail> GetRuleDetails(AlfaReference ruleRef)
        {
            // Ordering by EXECUTIONORDER keeps the returned list in run order.
            string sql = $"SELECT * FROM DATAACTIONRULEDETAIL WHERE A_RULE={ruleRef.ToSqlString()} ORDER BY EXECUTIONORDER";
            var ds = _ms.GetDataSetSql(sql);

            return GetRuleDetails(ds);
        }

        private List<DataActionRuleDetail> GetRuleDetails(AlfaDataSet ds)
        {
            List<DataActionRuleDetail> ruleDetails = new List<DataActionRuleDetail>();
            for (int ix = 0; ix < ds.Rows.Count; ix++)
            {
                var detail = new DataActionRuleDetail
                {
                    RuleRef = ds.GetReference(ix, "A_RULE"),
                    ActionRef = ds.GetReference(ix, "ACTION"),
                    ExecutionOrder = ds.GetInt(ix, "EXECUTIONORDER")
                };

                ruleDetails.Add(detail);
            }

            return ruleDetails;
        }

        public void DeleteRuleDetails(AlfaReference ruleRef)
        {
            // Removes every detail row of the rule in one statement, which detaches all of its
            // actions.
            string sql = $"DELETE FROM DataActionRuleDetail WHERE A_RULE = {ruleRef.ToSqlString()}";
            _ms.ExecuteNativeSqlDirect(sql);
        }

        public AlfaClassArray GetSupportedClasses()
        {
            var classesNames = _ms.GetAllSubClassesNames("Artifact");
            AlfaClassArray acArray = new AlfaClassArray();
            foreach (string name in classesNames)
            {
                var cls = _ms.FindClassByName(name);
                // A subclass of Artifact is offered only if it has a table, is hidden and defines
                // at least one operation.
                if (cls.HasTable && cls.Visibility == Visibility.Hidden && cls.Operations.Count > 0)
                {
                    acArray.Add(cls);
                }
            }
            return acArray;
        }

        public void ExecuteDataActionRules(DataActionRulesExecutionInfo info)
        {
            foreach (var dataAction in info.DataActions)
            {
                // The first action that throws ends the loop. The remaining actions are skipped
                // and the exception is not passed on, because ExecuteDataAction has already logged
                // it.
                try
                {
                    ExecuteDataAction(dataAction, info.BaseObject);
                }
                catch (Exception)
                {
                    // The rule name is looked up through the failing action's detail reference,
                    // only for the log message.
                    string ruleName = GetDataActionRuleName(dataAction.RuleDetailRef);
                    LogHelper.WriteInfo(LogSubjects.General, $"Stopping execution of data actions for data action rule {ruleName}.");
                    return;
                }
            }
        }

        public void ExecuteDataActionRules(AlfaClass aClass, ClassOperation classOp, AlfaReference baseRef)
        {
            var dataActions = GetDataActionsForClassOperation(aClass.Name, classOp.Name);
            // This overload has no catch, unlike the info overload. A failing action stops the
            // loop and its exception reaches the caller.
            foreach (var action in dataActions)
            {
                ExecuteDataAction(action, baseRef);
            }
        }

        public List<DataAction> GetDataActionsForClassOperation(string className, string opName)
        {
            StringBuilder sb = new StringBuilder();
            // DET.REFSTR is aliased as DETAILREF so the mapper records which rule detail produced
            // each row. An action linked by several details comes back once per detail.
            sb.Append("SELECT DA.*, DET.REFSTR 'DETAILREF'");
            sb.Append(" FROM DATAACTIONRULE DAR");
            sb.Append(" JOIN DATAACTIONRULEDETAIL DET ON DET.A_RULE = DAR.REFSTR");
            sb.Append(" JOIN DATAACTION DA ON DA.REFSTR = DET.ACTION");
            // Only active rules bound to the whole operation match, not those bound to a property.
            // Quotes in the names are doubled by EscapeSql.
            sb.Append($" WHERE DAR.ISACTIVE = 1 AND DAR.TARGETCLASS = '{EscapeSql(className)}' AND DAR.TARGETCLASSOPERATION = '{EscapeSql(opName)}' AND DAR.TARGETCLASSPROPERTY IS NULL");
            sb.Append(" ORDER BY DET.EXECUTIONORDER");

            var ds = _ms.GetDataSetSql(sb.ToString());
            return GetDataActions(ds);
        }

        public List<DataAction> GetDataActionsForInlineEditing(string className, string propName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DA.*, DET.REFSTR 'DETAILREF'");
            sb.Append(" FROM DATAACTIONRULE DAR");
            sb.Append(" JOIN DATAACTIONRULEDETAIL DET ON DET.A_RULE = DAR.REFSTR");
            sb.Append(" JOIN DATAACTION DA ON DA.REFSTR = DET.ACTION");
            // For inline edits, any operation whose name starts with Edit matches, as long as the
            // rule targets the given property.
            sb.Append($" WHERE DAR.ISACTIVE = 1 AND DAR.TARGETCLASS = '{EscapeSql(className)}' AND DAR.TARGETCLASSOPERATION LIKE 'Edit%' AND DAR.TARGETCLASSPROPERTY = '{EscapeSql(propName)}'");
            sb.Append(" ORDER BY DET.EXECUTIONORDER");

            var ds = _ms.GetDataSetSql(sb.ToString());
            return GetDataActions(ds);
        }

        private void ExecuteDataAction(DataAction action, AlfaReference baseRef)
        {
            try
            {
                LogHelper.WriteInfo(LogSubjects.General, $"Starting execution of data action {action.Name} for object {baseRef}.");
                // An action whose qualifying query fails is skipped quietly and does not count as
                // an error.
                if (!IsQualifyingQuerySuccess(action, baseRef))
                {
                    LogHelper.WriteInfo(LogSubjects.General, $"Qualifying query failed for data action {action.Name} for object {baseRef}.");
                    return;
                }
                LogHelper.WriteInfo(LogSubjects.General, $"Qualifying query succeeded for data action {action.Name} for object {baseRef}.");

                // A type other than the two handled cases does nothing, but it is still logged as
                // successful.
                switch (action.Type)
                {
                    case DataActionType.SQLQuery:
                        ExecuteSqlDataAction(action, baseRef);
                        break;
                    case DataActionType.EventTemplate:
                        ExecuteEventTemplateDataAction(action, baseRef);
                        break;
                }
                LogHelper.WriteInfo(LogSubjects.General, $"Execution of data action {action.Name} for object {baseRef} successful.");
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfo(LogSubjects.General, $"Execution of data action {action.Name} for object {baseRef} not successful.");
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
                // Rethrowing after logging leaves it to the caller to decide whether later actions
                // run.
                throw;
            }
        }

        private bool IsQualifyingQuerySuccess(DataAction action, AlfaReference baseRef)
        {
            // With no qualifying query the action always qualifies. Otherwise it qualifies only
            // when the query returns at least one row, and a null dataset counts as failure.
            if (string.IsNullOrEmpty(action.QualifyingQuery)) return true;

            string parsedQuery = GetQueryStatement(action.QualifyingQuery, baseRef);

            var ds = _ms.GetDataSetSql(parsedQuery);
            if (ds == null || ds.Count == 0) return false;

            return true;
        }

        private void ExecuteSqlDataAction(DataAction action, AlfaReference baseRef)
        {
            string sql = action.QueryDefinition;
            // An action with no defined query definition registers nothing.
            if (!sql.IsDefined()) return;
            string parsedSql = GetQueryStatement(sql, baseRef);

            // The parsed statement reaches the SqlExecutor routine as its @Query argument, and the
            // rule detail is passed as the context object.
            var routineArgs = new Dictionary<string, string> { { "@Query", parsedSql } };
            EventRegisterInfo serviceInvocationDetail = new EventRegisterInfo("SqlExecutor")
            {
                TriggerType = EventTriggerTypes.DATA_ACTION,
                BaseObject = baseRef,
                CntxObject = action.RuleDetailRef,
                InternalArgs = routineArgs,
                CreateInDbDirect = true
            };

            // Synchronous actions are flagged to run immediately. Asynchronous ones leave the flag
            // at its default.
            if (!action.IsAsynchronous) serviceInvocationDetail.ExecuteImmediately = true;

            _ms.EventManager.RegisterEvent(serviceInvocationDetail);
        }

        private string GetQueryStatement(string query, AlfaReference baseRef)
        {
            NativeSqlParser _parser;
            _parser = new NativeSqlParser(_ms);
            _parser.Parse(query, false);
            NativeSqlParamArray _params = _parser.GetParams();
            for (int ix = 0; ix < _params.Count; ix++)
            {
                // Both the @BASE and :BASE placeholder forms are accepted and compared
                // case-insensitively, so @base also binds.
                if (_params[ix].Name.Equals("@BASE", StringComparison.InvariantCultureIgnoreCase)
                    || _params[ix].Name.Equals(":BASE", StringComparison.InvariantCultureIgnoreCase))
                {
                    // With an empty base reference, the parameter keeps whatever value the parser
                    // gave it.
                    if (!baseRef.IsEmpty)
                    {
                        _params[ix].Value = baseRef.ToSqlString();
                    }
                }
            }
            // The parameter values are substituted into a fresh AlfaNativeSql built from the raw
            // query, and its resulting statement is returned.
            AlfaNativeSql an = new AlfaNativeSql(query);
            _parser.SetVars(an, _params);
            return an.Statement;
        }

        private void ExecuteEventTemplateDataAction(DataAction action, AlfaReference baseRef)
        {
            // The event is named by the action's template. Unlike SQL actions, IsAsynchronous is
            // not consulted here.
            EventRegisterInfo detail = new EventRegisterInfo(action.EventTemplate)
            {
                BaseObject = baseRef,
                CntxObject = action.RuleDetailRef,
                TriggerType = EventTriggerTypes.DATA_ACTION,
                CreateInDbDirect = true
            };

            _ms.EventManager.RegisterEvent(detail);
        }

        public bool RuleExists(string className, string classOpName, string classPropName, AlfaReference baseRef)
        {
            // Counts rules that share the same target class and operation, so a duplicate binding
            // can be detected.
            string sql = $"SELECT COUNT(*) FROM DATAACTIONRULE WHERE TARGETCLASS = '{EscapeSql(className)}' AND TARGETCLASSOPERATION = '{EscapeSql(classOpName)}'";
            // A null or empty property matches rules bound to the whole operation, mirroring the
            // IS NULL filter used when fetching actions.
            if (string.IsNullOrEmpty(classPropName)) 
            { 
                sql += $" AND TARGETCLASSPROPERTY IS NULL";
            }
            else
            {
                sql += $" AND TARGETCLASSPROPERTY = '{EscapeSql(classPropName)}'";
            }

            // Excluding baseRef keeps a rule that is being saved from counting against itself. For
            // example, class Doc, operation Edit and no property returns true only if some other
            // rule targets Doc/Edit without a property.
            sql += $" AND REFSTR != '{baseRef}'";
            
            var ds = _ms.GetDataSetSql(sql);
            // COUNT(*) yields a single row, so its first cell holds the count.
            if (ds.Rows[0].GetInt(0) > 0) return true;
            return false;
        }

        private string GetDataActionRuleName(AlfaReference ruleDetailRef)
        {

            StringBuilder sb = new StringBuilder();
            // Follows the detail reference back to its rule to read the rule's technical name.
            sb.Append($"SELECT DAR.TECHNICALNAME FROM DATAACTIONRULE DAR");
            sb.Append(" JOIN DATAACTIONRULEDETAIL DRED ON DAR.REFSTR = DRED.A_RULE");
            sb.Append($" WHERE DRED.REFSTR = '{ruleDetailRef}'");

            var name =_ms.DB.ExecuteScalar(sb.ToString());
            // Returns null when the scalar result is null.
            return name?.ToString();
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal, for example
            // O'Brien becomes O''Brien. A null value stays null.
            return value?.Replace("'", "''");
        }
    }
}
