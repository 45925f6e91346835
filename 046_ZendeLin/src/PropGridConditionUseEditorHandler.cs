using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Xml.Serialization;
using TorlafenCore;
using QuanoLix;
using PrideRen;
using MibeNor;


namespace ZendeLin
{
    /// <summary>
    /// Editor for a single condition usage. Opened from a property grid it edits and saves the
    /// usage; opened without a grid it runs as a test view on a usage taken from the view globals.
    /// </summary>
    [TorlafenClass("EditorHandler")]
    public class PropGridConditionUseEditorHandler : EditorHandlerBase
    {
        protected TorlafenModelSource ms;

        protected TorlafenPresentationPropertyGrid grid;

        protected TorlafenObjDescriptor descriptor;

        protected TorlafenExecObjectUsage usage;

        protected TorlafenDataSet refNamesDS;

        protected TorlafenControl testMsg;

        protected bool bTestMode;

        public PropGridConditionUseEditorHandler()
        {
        }

        #region FTR ##### OnEnterView #####
        [TorlafenMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(ITorlafenView aView)
        {
            try
            {
                ms = Cntx.ModelSource;

                grid = aView.Activator as TorlafenPresentationPropertyGrid;

                if (grid != null)
                {
                    descriptor = (TorlafenObjDescriptor)((TorlafenObjPropDescriptor)grid.CurrentMember).Owner;
                    // In edit mode this is the grid's value; exit mode never writes back to it but
                    // builds a fresh usage instead.
                    usage = grid.CurrentEditedValue as TorlafenExecObjectUsage;
                    TorlafenStrArray objNames = descriptor.GetObjectsForSelector(grid.CurrentEditedProperty);

                    if (objNames != null && objNames.Count > 0)
                    {
                        refNamesDS = ms.Context.CreateStringDataSet(objNames, true, true, false);
                    }
                }
                else
                {
                    usage = aView.Globals["TorlafenExecObjectUsage"] as TorlafenExecObjectUsage;
                    // Test mode is decided solely by the absence of a grid, and only test mode
                    // shows the test button, its panel and the message control.
                    bTestMode = true;
                }

                TorlafenControl btn = aView.FindControl("btnTest") as TorlafenControl;

                if (btn != null)
                {
                    btn.Visible = bTestMode;
                }
                btn = aView.FindControl("btnPanel") as TorlafenControl;

                if (btn != null)
                {
                    btn.Visible = bTestMode;
                }
                testMsg = aView.FindControl("msg") as TorlafenControl;

                if (testMsg != null)
                {
                    testMsg.Visible = bTestMode;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion FTR ##### OnEnterView #####

        #region FTR ##### OnGetControlData #####
        [TorlafenMethod("EditorHandler", "OnGetControlData")]
        public void OnGetConditions(ITorlafenView aView, ITorlafenControl aCtrl)
        {
            try
            {
                TorlafenStrArray conds = ms.ViewManager.Conditions.GetAllNames(ms.ExpandManager.IsExpand);
                aCtrl.DataSet = base.Cntx.CreateStringDataSet(conds, true, true, false);
                // The current usage's name is preselected; in test mode the list is disabled so
                // the tested condition cannot change.
                aCtrl.DataSet.Select(usage.Name, true);
                
                if (bTestMode)
                {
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
        [TorlafenMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetParameterDS(TorlafenPresentationDataSet anObject)
        {
            try
            {
                // The parameter grid follows the chosen condition and is rebuilt from the
                // definition each time; with no condition chosen no data set is assigned.
                string name = anObject.View.GetControlValue("Condition", true);

                if (!string.IsNullOrWhiteSpace(name))
                {
                    TorlafenDataSet ds = ms.Context.CreateDataSet("Name,Value,Ref", "Name");

                    ds.Info = new TorlafenDataSetInfo();
                    ds.Info.CreateColInfo(Tr.Translate("Parameter Name"), ds.GetColIndex("Name"));
                    ds.Info.CreateColInfo(Tr.Translate("Parameter Value"), ds.GetColIndex("Value"));
                    // The reference column is hidden in test mode because a test run has no object
                    // to resolve references against.
                    if (refNamesDS != null && !bTestMode)
                    {
                        ds.Info.CreateColInfo(Tr.Translate("Parameter Value Reference"), ds.GetColIndex("Ref"));
                    }

                    TorlafenConditionDef def = ms.ViewManager.Conditions.FindByName(name);

                    if (def == null)
                    {
                        return;
                    }

                    switch (def.Type)
                    {
                        case TorlafenConditionDef.Types.Report:

                            TorlafenReport report = ms.ReportManager.GetReport(def.Report);

                            if (report != null)
                            {
                                TorlafenStrArray parameters = report.GetQueryParamerterNames(ms);

                                for (int i = 0; i < parameters.Count; i++)
                                {
                                    string paramName = parameters[i];

                                    if (paramName.StartsWith(":"))
                                    {
                                        paramName = paramName.Replace(":", "");
                                    }
                                    else if (paramName.StartsWith("@"))
                                    {
                                        paramName = paramName.Replace("@", "");
                                    }

                                    TorlafenDataSetRow row = ds.AddEmptyRow();
                                    row.Values[ds.GetColIndex("Name")].Set(parameters[i]).TranslatedDatum = paramName;

                                    ExecutionObjecUseAttr attr = usage.Attributes[parameters[i]];

                                    if (attr != null)
                                    {
                                        row.Values[ds.GetColIndex("Value")].Set(attr.Value);
                                        row.Values[ds.GetColIndex("Ref")].Set(attr.ParameterRef);
                                    }

                                    // Index 1 is the Value column of "Name,Value,Ref" and 2 is
                                    // Ref; these literal indices break if the column order in
                                    // CreateDataSet changes.
                                    row.CreateCellInfo(1, false);

                                    if (refNamesDS != null)
                                    {
                                        row.CreateCellInfo(2, refNamesDS);
                                    }
                                    else
                                    {
                                        row.CreateCellInfo(2, false);
                                    }
                                }
                            }
                            break;
                        case TorlafenConditionDef.Types.Expression:

                            TorlafenConditionExpression condExpr = new TorlafenConditionExpression(def, "");
                            List<AEMF_ExprToken> list = condExpr.Parse();

                            // Unlike the multi-condition editor, repeated parameters are not
                            // de-duplicated here, so a parameter used twice yields two rows and
                            // two attributes.
                            for (int i_token = 0; i_token < list.Count; i_token++)
                            {
                                AEMF_ExprToken token = list[i_token];

                                if (token.Type == AEMF_ExprToken.TokenType.Param)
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
                                    
                                    TorlafenDataSetRow r = ds.AddEmptyRow();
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
        [TorlafenMethod("EditorHandler", "OnButtonClick")]
        public void OnTest(ITorlafenView aView, ITorlafenControl aBtn)
        {
            try
            {
                // The tested usage's attributes are replaced by the grid contents, so the test
                // always runs on what is on screen.
                usage.Attributes.Clear();
                TorlafenDataSet ds = aView.GetControlDataSet("Parameters");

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
                        // The test runs with an empty value collection and empty references; the
                        // message is overwritten with "True" or "False", so any detail from the
                        // run is not shown.
                        es = ms.ExecuteCondition(usage, "Test", new TorlafenNameValueCollection(), TorlafenReference.Empty, TorlafenReference.Empty, true);

                        es.Message = es.IsOk ? "True" : "False";
                    }

                    // The message control is cleared before the result is shown, so a previous
                    // run's text does not remain.
                    ShowProcessingMessage("msg", "", aView, MessageType.Clear);

                    if (es.IsOk)
                    {
                        ShowProcessingMessage("msg", es.Message, aView, MessageType.Information);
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
        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
            if (bRes)
            {
                // A test view never writes back; it has no grid or descriptor to write to.
                if (!bTestMode)
                {
                    try
                    {
                        // A new usage is built from the controls rather than editing the one
                        // passed in, so the property always receives a fresh object and unchanged
                        // attributes of the old one are not carried over.
                        usage = new TorlafenExecObjectUsage();
                        usage.Name = aView.GetControlValue("Condition", true);

                        TorlafenDataSet ds = aView.GetControlDataSet("Parameters");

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
