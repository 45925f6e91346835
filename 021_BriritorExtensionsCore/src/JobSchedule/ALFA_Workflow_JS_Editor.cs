/*
 * Builds and saves a job schedule that runs workflow batch jobs, keeping one row per workflow
 * template in a shared data set. In edit mode, the first presentation fill turns the stored scheme
 * parameters back into rows. Each parameter carries a comma-separated list of template names, and
 * the parameter's name gives the batch job type. Rows are then added, detached and edited through
 * the panel's handlers. Edit values pass from OnBeforeEdit to OnAfterEdit through the panel's
 * Globals. OnExitView reads the bound rows back into parameters for the WorkflowCommandPrompt
 * scheme and registers the next run.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Linq;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EditorHandler")]
    public class ALFA_Workflow_JS_Editor : JSArtifactEditorHandler
    {
        private bool isEdit = false;
        /// <summary>
        /// This flag is set together with isEdit and cleared on the first expansion in
        /// OnGetWorkflowData, so stored parameters are turned into rows at most once per view.
        /// </summary>
        private bool isFEdit = false;
        private GaldaTochedule exJS;
        /// <summary>
        /// Column 0 holds the template name and caption, column 1 the batch job type, and column 2
        /// the rescan mode. Rows are found by template reference.
        /// </summary>
        private AlfaDataSet dsWorkflow;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            JSUtility.ShowDailyControls(aView,false);
            JSUtility.ShowWeeklyControls(aView, false);
            JSUtility.ShowMonthlyControls(aView, false);

            string jsName = Cntx.GetStrValue(aView.BaseReference, "Name");
            isEdit = Cntx.IsInstanceNew(aView.BaseReference) ? (!string.IsNullOrWhiteSpace(jsName)) : true;

            if (isEdit)
            {
                isFEdit = true;
                exJS = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                
                pexJS = exJS;//For Undo
            }

        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetWorkflowData(AlfaPresentationDataSet anObject)
        {
            // Created on first fill; later fills reuse the same rows, so adds and detaches survive
            // rebinding.
            if (dsWorkflow == null)
            {
                dsWorkflow = JSDataSetManager.CreateWorkflowConfigDataSet(Cntx);
            }
            AlfaDataSet dsWorkflowTemplate = JSUtility.GetWorkflowTemplateDataSet(Cntx);

            // The expansion also needs an empty data set, so rows already present are never
            // duplicated from the stored schedule.
            if (isFEdit && dsWorkflow.Count == 0)
            {
                isFEdit = false;
                foreach (var parameter in exJS.Arguments.SchemeParameters)
                {
                    // @RescanResponsibilityMode holds the mode, not workflow names. It is read
                    // below for the RescanResponsibility rows.
                    if (parameter.Name.Equals("@RescanResponsibilityMode"))
                    {
                        continue;
                    }

                    // A parameter whose value is "A,B" yields two rows, one per template name.
                    // Both get the batch job type derived from that parameter's name.
                    foreach (var workflowName in parameter.Value.Split(',').ToList())
                    {
                        var newRow = dsWorkflow.AddEmptyRow();
                        // Names are resolved against the template data set to get the reference
                        // that identifies the row.
                        var workflowRow = dsWorkflowTemplate.FindRowByValue("WorkflowTemplate", workflowName);
                        if (workflowRow == (AlfaDataSetRow)null)
                        {
                            continue;
                        }
                        newRow.Reference = workflowRow.Reference;

                        string templatename = Cntx.GetStrValue(workflowRow.Reference, "Name");
                        string templateCaption = Cntx.GetStrValue(workflowRow.Reference, "Caption");
                        var dataSetValue = new AlfaStrValue(templatename, templateCaption);
                        newRow[0].Set(dataSetValue);

                        string batchJobType = WorkflowBatchJobParams.GetAlfaBatchJobType(parameter.Name);
                        newRow[1].Set(GetBatchJobTypeString(batchJobType));

                        // Rows from @RescanResponsibility get the RescanMode category and the
                        // stored mode in column 2. UpdateWorkflowBatchJobType and
                        // UpdateWorkflowRescanMode leave a row in the same state after editing.
                        if (parameter.Name.Equals("@RescanResponsibility"))
                        {
                            newRow.Category = "RescanMode";
                            var modeParam = exJS.Arguments.SchemeParameters.FirstOrDefault(s => s.Name.Equals("@RescanResponsibilityMode"));
                            if (modeParam != null && !string.IsNullOrWhiteSpace(modeParam.Value))
                            {
                                newRow[2].Set(modeParam.Value);
                            }
                        }
                    }
                }
            }
            anObject.DataSet = dsWorkflow;
        }

        [AlfaMethod("EditorHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            var pWorkflowConfig = (AlfaPresentationDataSet)anObject;
            // A template already listed is ignored, so each reference appears at most once.
            if (dsWorkflow.Rows.FindRowByReference(anInfo.Reference) != (AlfaDataSetRow)null)
            {
                return;
            }

            // New rows get only name, caption and reference. Column 1 stays empty until a
            // SetWFType edit passes through UpdateWorkflowBatchJobType.
            var newRow = dsWorkflow.AddEmptyRow();
            string templatename = Cntx.GetStrValue(anInfo.Reference, "Name");
            string templateCaption = Cntx.GetStrValue(anInfo.Reference, "Caption");
            var dataSetValue = new AlfaStrValue(templatename, templateCaption);
            newRow[0].Set(dataSetValue);
            newRow.Reference = anInfo.Reference;
            pWorkflowConfig.DataSet = dsWorkflow;
        }

        [AlfaMethod("EditorHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            dsWorkflow.RemoveRow(anInfo.Reference);
            // Selections on both the data set and the panel are cleared so no selection stays on
            // the detached row.
            dsWorkflow.ClearSelect();

            var pWorkflowConfig = (AlfaPresentationDataSet)anObject;
            pWorkflowConfig.ClearSelect();
            pWorkflowConfig.DataSet = dsWorkflow;
        }

        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The action name selects which row value goes into Globals. OnAfterEdit reads those
            // keys back once the edit finishes.
            if (anInfo.Name.Equals("SetWFType"))
            {
                string type = dsWorkflow.Rows?.FindRowByReference(anInfo.Reference)?.GetString(1);
                if (!string.IsNullOrWhiteSpace(type))
                {
                    anObject.Globals["WorkflowBatchJobTypes"] = type;
                }
            }
            if (anInfo.Name.Equals("RescanMode"))
            {
                string modes = dsWorkflow.Rows?.FindRowByReference(anInfo.Reference)?.GetString(2);
                if (!string.IsNullOrWhiteSpace(modes))
                {
                    anObject.Globals["RescanModes"] = modes;
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            var pWorkflowConfig = (AlfaPresentationDataSet)anObject;
            // These globals are null after OnInitComplete and empty after an earlier edit. Both
            // count as blank, so no update runs.
            string workflowType = (string)anObject.Globals["WorkflowBatchJobTypes"];
            string rescanModes = (string)anObject.Globals["RescanModes"];

            if (!string.IsNullOrWhiteSpace(workflowType))
            {
                // A type change applies only to the edited row, which is found by the action's
                // reference.
                UpdateWorkflowBatchJobType(anInfo.Reference, workflowType);
            }

            if (!string.IsNullOrWhiteSpace(rescanModes))
            {
                // A mode change is offered to every bound row. UpdateWorkflowRescanMode keeps it
                // only on RescanResponsibility rows and clears column 2 on the others.
                for (var index = 0; index < pWorkflowConfig.DataSet.Count; index++)
                {
                    UpdateWorkflowRescanMode(pWorkflowConfig.DataSet.Rows[index].Reference, rescanModes);
                }
            }
            // Clearing both keys stops the next edit from reapplying a stale value.
            anObject.Globals["WorkflowBatchJobTypes"] = string.Empty;
            anObject.Globals["RescanModes"] = string.Empty;
        }

        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (isEdit)
            {
                JSUtility.InitializeOnEdit(aView, exJS);
            }
            var pWorkflowConfig = (AlfaControl)aView.FindControl("pWorkflowConfig");
            // The edit keys start out null, so OnAfterEdit sees them as blank until OnBeforeEdit
            // fills them.
            pWorkflowConfig.PresentationObject.Globals["WorkflowBatchJobTypes"] = null;
            pWorkflowConfig.PresentationObject.Globals["RescanModes"] = null;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);

            var pWorkflowConfig = (AlfaPresentationDataSet)((AlfaControl)aView.FindControl("pWorkflowConfig")).PresentationObject;
            // This local reads the data set bound to the panel and hides the field of the same
            // name. At least one row is required.
            var dsWorkflow = pWorkflowConfig.DataSet;
            if (dsWorkflow == null || dsWorkflow.Count == 0)
            {
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoWorkflow));
            }

            JSUtility.ValidateInput(Cntx, aView);

            var jobSchedule = new GaldaTochedule();

            jobSchedule.Name = Cntx.GetStrValue(aView.BaseReference, "Name");
            var recurrencePattern = JSUtility.GetRecurrencePattern(Cntx, aView);
            jobSchedule.RecurrencePattern = recurrencePattern;
            // The scheme name is fixed here; no scheme lookup is made.
            jobSchedule.ADIF_SCHEME_NAME = "WorkflowCommandPrompt";
            jobSchedule.REFSTR = aView.BaseReference;
            jobSchedule.Arguments.ArgumentType = ArgumentTypes.AlfaWorkflow;

            // The bound rows are turned back into scheme parameters, which are set only if at
            // least one results.
            var pList = JSUtility.ReadWorkflowParameters(dsWorkflow);
            if (pList.Count > 0)
            {
                jobSchedule.Arguments.SchemeParameters = pList;
            }

            JSUtility.UpdateCommonValues(Cntx, aView.BaseReference, jobSchedule);
            JSUtility.UpdateJobDependency(Cntx, aView);
            JSUtility.UpdateOnCompletionJobs(Cntx, aView);

            if (isEdit)
            {
                // When editing, the schedules already registered for this reference are cancelled
                // before the next run is registered.
                JSUtility.CancelAllSchedule(Cntx, aView.BaseReference);
            }

            JSUtility.UpdateNextRunAndRegisterWakeUp(Cntx, aView.BaseReference, jobSchedule);
        }

        private void UpdateWorkflowBatchJobType(AlfaReference workflow, string workflowType)
        {
            if (string.IsNullOrWhiteSpace(workflowType))
            {
                return;
            }
            var row = dsWorkflow.Rows.FindRowByReference(workflow);
            if (row == (AlfaDataSetRow)null)
            {
                return;
            }
            // The category is reset first, so a row switched away from RescanResponsibility loses
            // RescanMode.
            row.Category = null;
            row[1].Set(GetBatchJobTypeString(workflowType));
            if (workflowType.Equals("RescanResponsibility"))
            {
                row.Category = "RescanMode";
            }
        }

        private AlfaStrValue GetBatchJobTypeString(string workflowType)
        {
            // Only the five listed types produce a value; any other text returns null.
            AlfaStrValue value = null;
            switch (workflowType)
            {
                case "Auto":
                    value = new AlfaStrValue(workflowType);
                    value.TranslatedDatum = ExtensionsTr.Tr(WorkflowBatchJobType.AUTOTr);
                    break;
                case "Check":
                    value = new AlfaStrValue(workflowType);
                    value.TranslatedDatum = ExtensionsTr.Tr(WorkflowBatchJobType.CHECKTr);
                    break;
                case "DeleteFinished":
                    value = new AlfaStrValue(workflowType);
                    value.TranslatedDatum = ExtensionsTr.Tr(WorkflowBatchJobType.DELETEFINISHEDTr);
                    break;
                case "StepClosure":
                    value = new AlfaStrValue(workflowType);
                    value.TranslatedDatum = ExtensionsTr.Tr(WorkflowBatchJobType.STEPCLOSURETr);
                    break;
                case "RescanResponsibility":
                    value = new AlfaStrValue(workflowType);
                    value.TranslatedDatum = ExtensionsTr.Tr(WorkflowBatchJobType.RESCANRESPONSIBILITYTr);
                    break;
            }
            return value;
        }

        private void UpdateWorkflowRescanMode(AlfaReference workflow, string rescanModes)
        {
            if (string.IsNullOrWhiteSpace(rescanModes))
            {
                return;
            }
            var row = dsWorkflow.Rows.FindRowByReference(workflow);
            if (row == (AlfaDataSetRow)null)
            {
                return;
            }
            // Only rows whose column 1 reads RescanResponsibility keep a mode; on any other row
            // column 2 is cleared.
            string type = row.GetString(1);
            if (!"RescanResponsibility".Equals(type))
            {
                row[2].Clear();
                return;
            }
            row[2].Set(rescanModes);
        }
    }
}
