/*
 * Lets the user pick one condition, fill in its parameters and either write the result back to a
 * property grid value or run the condition as a test. OnEnterView chooses the mode. When a
 * property grid opened the view, the handler edits the grid's current value. Otherwise it takes
 * the usage from the view globals, sets bTestMode and shows the test controls. OnGetConditions and
 * OnGetParameterDS fill the condition list and the parameter table from the shared usage. OnTest
 * rebuilds the usage attributes from the table and executes the condition. OnExitView, outside
 * test mode, stores a freshly built usage in the grid. Every handler reads fields that OnEnterView
 * sets, so OnEnterView must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Xml.Serialization;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;


namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class PropGridConditionUseEditorHandler : EditorHandlerBase
    {
        /// <summary>
        /// Taken from the context in OnEnterView; the other handlers use it to look up conditions,
        /// reports and execution.
        /// </summary>
        protected AlfaModelSource ms;

        /// <summary>
        /// Null in test mode; OnExitView dereferences it only when bTestMode is false.
        /// </summary>
        protected AlfaPresentationPropertyGrid grid;

        /// <summary>
        /// Owner of the edited property; OnExitView writes the new value onto this object.
        /// </summary>
        protected AlfaObjDescriptor descriptor;

        /// <summary>
        /// Usage being edited, taken from the grid value or from the view globals. OnTest
        /// overwrites its attribute list in place.
        /// </summary>
        protected AlfaExecObjectUsage usage;

        /// <summary>
        /// Choice list for the Ref column; stays null when the selector yields no names, which
        /// hides that column's header.
        /// </summary>
        protected AlfaDataSet refNamesDS;

        protected AlfaControl testMsg;

        /// <summary>
        /// True when no property grid opened the view; it hides the Ref column and locks the
        /// condition list.
        /// </summary>
        protected bool bTestMode;

        public PropGridConditionUseEditorHandler()
        {
        }

        #region FTR ##### OnEnterView #####
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                ms = Cntx.ModelSource;

                grid = aView.Activator as AlfaPresentationPropertyGrid;

                if (grid != null)
                {
                    // Assumes the grid's current member is an AlfaObjPropDescriptor; any other
                    // type throws here and ends up in the view's error state.
                    descriptor = (AlfaObjDescriptor)((AlfaObjPropDescriptor)grid.CurrentMember).Owner;
                    // The "as" cast leaves usage null when the edited value is of another type.
                    usage = grid.CurrentEditedValue as AlfaExecObjectUsage;
                    AlfaStrArray objNames = descriptor.GetObjectsForSelector(grid.CurrentEditedProperty);

                    if (objNames != null && objNames.Count > 0)
                    {
                        // Built only for a non-empty name list, so refNamesDS stays null when
                        // there is nothing to reference.
                        refNamesDS = ms.Context.CreateStringDataSet(objNames, true, true, false);
                    }
                }
                else
                {
                    // Test path: the usage is passed in the view globals under the key
                    // "AlfaExecObjectUsage", and there is no grid or descriptor to write back to.
                    usage = aView.Globals["AlfaExecObjectUsage"] as AlfaExecObjectUsage;
                    bTestMode = true;
                }

                // btnTest, btnPanel and msg are shown only in test mode; a control the view lacks
                // is skipped.
                AlfaControl btn = aView.FindControl("btnTest") as AlfaControl;

                if (btn != null)
                {
                    btn.Visible = bTestMode;
                }
                btn = aView.FindControl("btnPanel") as AlfaControl;

                if (btn != null)
                {
                    btn.Visible = bTestMode;
                }
                testMsg = aView.FindControl("msg") as AlfaControl;

                if (testMsg != null)
                {
                    testMsg.Visible = bTestMode;
                }
            }
            catch (Exception ex)
            {
                // Errors are recorded in the view's error state and not rethrown, so the view
                // still opens.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion FTR ##### OnEnterView #####

        #region FTR ##### OnGetControlData #####
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetConditions(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Lists every condition name, filtered by the ExpandManager's IsExpand setting.
                AlfaStrArray conds = ms.ViewManager.Conditions.GetAllNames(ms.ExpandManager.IsExpand);
                aCtrl.DataSet = base.Cntx.CreateStringDataSet(conds, true, true, false);
                // Preselects the condition already stored in the usage, so the parameter table
                // starts with that condition.
                aCtrl.DataSet.Select(usage.Name, true);
                
                if (bTestMode)
                {
                    // In test mode the condition is fixed to the passed usage, so the list is
                    // read-only.
                    aCtrl.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion FTR ##### OnGetControlData #####

        #region FTR ##### OnGetPresentationData #####
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetParameterDS(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The parameter table follows the current choice in the "Condition" control; a
                // blank choice assigns no data set.
                string name = anObject.View.GetControlValue("Condition", true);

                if (!string.IsNullOrWhiteSpace(name))
                {
                    AlfaDataSet ds = ms.Context.CreateDataSet("Name,Value,Ref", "Name");

                    ds.Info = new AlfaDataSetInfo();
                    ds.Info.CreateColInfo(Tr.Translate("Parameter Name"), ds.GetColIndex("Name"));
                    ds.Info.CreateColInfo(Tr.Translate("Parameter Value"), ds.GetColIndex("Value"));
                    // The Ref header is added only when reference names exist and the handler is
                    // not in test mode.
                    if (refNamesDS != null && !bTestMode)
                    {
                        ds.Info.CreateColInfo(Tr.Translate("Parameter Value Reference"), ds.GetColIndex("Ref"));
                    }

                    AlfaConditionDef def = ms.ViewManager.Conditions.FindByName(name);

                    if (def == null)
                    {
                        // An unknown condition name returns before anObject.DataSet is assigned.
                        return;
                    }

                    switch (def.Type)
                    {
                        case AlfaConditionDef.Types.Report:

                            AlfaReport report = ms.ReportManager.GetReport(def.Report);

                            if (report != null)
                            {
                                // Report conditions take their parameters from the report's query
                                // parameter names.
                                AlfaStrArray parameters = report.GetQueryParamerterNames(ms);

                                for (int i = 0; i < parameters.Count; i++)
                                {
                                    string paramName = parameters[i];

                                    // Strips the prefix only for display. For example ":CustNo"
                                    // shows as "CustNo" while the Name cell keeps ":CustNo".
                                    // Replace removes every occurrence of the character, not just
                                    // the first.
                                    if (paramName.StartsWith(":"))
                                    {
                                        paramName = paramName.Replace(":", "");
                                    }
                                    else if (paramName.StartsWith("@"))
                                    {
                                        paramName = paramName.Replace("@", "");
                                    }

                                    AlfaDataSetRow row = ds.AddEmptyRow();
                                    row.Values[ds.GetColIndex("Name")].Set(parameters[i]).TranslatedDatum = paramName;

                                    // Attributes are keyed by the raw name with its prefix, the
                                    // same value OnTest and OnExitView store from the Name column.
                                    ExecutionObjecUseAttr attr = usage.Attributes[parameters[i]];

                                    if (attr != null)
                                    {
                                        row.Values[ds.GetColIndex("Value")].Set(attr.Value);
                                        row.Values[ds.GetColIndex("Ref")].Set(attr.ParameterRef);
                                    }

                                    // Cell settings for column 1 (Value) and, below, column 2
                                    // (Ref), given the column order Name, Value, Ref.
                                    row.CreateCellInfo(1, false);

                                    if (refNamesDS != null)
                                    {
                                        // In this branch the Ref value and its choice list are set
                                        // even in test mode; the expression branch skips both in
                                        // test mode.
                                        row.CreateCellInfo(2, refNamesDS);
                                    }
                                    else
                                    {
                                        row.CreateCellInfo(2, false);
                                    }
                                }
                            }
                            break;
                        case AlfaConditionDef.Types.Expression:

                            AlfaConditionExpression condExpr = new AlfaConditionExpression(def, "");
                            // Only PARAMETER tokens become rows. Each occurrence adds a row, so a
                            // parameter used twice in the expression is listed twice.
                            List<AEMF_ExprToken> list = condExpr.Parse();

                            for (int i_token = 0; i_token < list.Count; i_token++)
                            {
                                AEMF_ExprToken token = list[i_token];

                                if (token.Type == AEMF_ExprToken.TokenType.PARAMETER)
                                {
                                    string paramName = token.Value;

                                    if (paramName.StartsWith(":"))
                                    {
                                        paramName = paramName.Replace(":", "");
                                    }
                                    else if (paramName.StartsWith("@"))
                                    {
                                        paramName = paramName.Replace("@", "");
                                    }
                                    
                                    AlfaDataSetRow r = ds.AddEmptyRow();
                                    r.Values[ds.GetColIndex("Name")].Set(token.Value).TranslatedDatum = paramName;

                                    ExecutionObjecUseAttr attr = usage.Attributes[token.Value];

                                    if (attr != null)
                                    {
                                        r.Values[ds.GetColIndex("Value")].Set(attr.Value);

                                        if (!bTestMode)
                                        {
                                            r.Values[ds.GetColIndex("Ref")].Set(attr.ParameterRef);
                                        }
                                    }

                                    r.CreateCellInfo(1, false);

                                    if (refNamesDS != null && !bTestMode)
                                    {
                                        r.CreateCellInfo(2, refNamesDS);
                                    }
                                }
                            }
                            break;
                    }

                    // A condition type other than Report or Expression yields a table with headers
                    // and no rows.
                    anObject.DataSet = ds;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }

        }
        #endregion FTR ##### OnGetPresentationData #####

        #region FTR ##### OnButtonClick #####
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnTest(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                // Attributes are cleared and rebuilt from the table, so the test runs with exactly
                // what the grid currently shows.
                usage.Attributes.Clear();
                AlfaDataSet ds = aView.GetControlDataSet("Parameters");

                // With no parameter table nothing executes and no message is shown.
                if (ds != null)
                {
                    ErrorState es = null;

                    for (int i_row = 0; i_row < ds.Count; i_row++)
                    {
                        ExecutionObjecUseAttr attr = new ExecutionObjecUseAttr();

                        attr.Name = ds.GetString(i_row, "Name", false);
                        attr.Value = ds.GetString(i_row, "Value");
                        attr.ParameterRef = ds.GetString(i_row, "Ref");

                        usage.Attributes.Add(attr);
                    }

                    if (es == null)
                    {
                        // Executes the condition described by the usage, passing "Test", an empty
                        // name-value collection and two empty references.
                        es = ms.ExecuteCondition(usage, "Test", new AlfaNameValueCollection(), AlfaReference.Empty, AlfaReference.Empty, true);

                        // The message is replaced by the result itself: "True" when the condition
                        // holds, "False" otherwise.
                        es.Message = es.IsOk ? "True" : "False";
                    }

                    // Clears the msg control first, then shows the result as Info when IsOk,
                    // otherwise as Error.
                    ShowProcessingMessage("msg", "", aView, MessageType.None);

                    if (es.IsOk)
                    {
                        ShowProcessingMessage("msg", es.Message, aView, MessageType.Info);
                    }
                    else
                    {
                        ShowProcessingMessage("msg", es.Message, aView, MessageType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion FTR ##### OnButtonClick #####

        #region FTR ##### OnExitView #####
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Only a confirmed view writes back. In test mode nothing is stored, because OnTest
            // already changed the globals usage in place.
            if (bRes)
            {
                if (!bTestMode)
                {
                    try
                    {
                        // A fresh usage replaces the edited object, so attributes of parameters no
                        // longer in the table are dropped.
                        usage = new AlfaExecObjectUsage();
                        usage.Name = aView.GetControlValue("Condition", true);

                        AlfaDataSet ds = aView.GetControlDataSet("Parameters");

                        if (ds != null)
                        {
                            for (int i_row = 0; i_row < ds.Count; i_row++)
                            {
                                ExecutionObjecUseAttr attr = new ExecutionObjecUseAttr();

                                attr.Name = ds.GetString(i_row, "Name", false);
                                attr.Value = ds.GetString(i_row, "Value");
                                attr.ParameterRef = ds.GetString(i_row, "Ref");

                                usage.Attributes.Add(attr);
                            }
                        }

                        // Sets the value on the descriptor without an equality check, so the grid
                        // member receives the new object even when its content is unchanged.
                        grid.CurrentMember.SetValue_WithoutEqualCheck(descriptor, usage);
                    }
                    catch (Exception ex)
                    {
                        aView.ErrorState.Set(ex, AppError.Error);
                    }
                }
            }
        }
        #endregion FTR ##### OnExitView #####
    }
}
