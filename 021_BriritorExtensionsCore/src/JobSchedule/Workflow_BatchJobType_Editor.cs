/*
 * Two editor handlers that keep a multi-select list in step with a comma-separated string in the
 * view activator's Globals. One uses the key "WorkflowBatchJobTypes", the other "RescanModes".
 * OnInitComplete splits the stored string and selects each entry. OnExitView collects the selected
 * rows' first column, joins them with commas and stores the result, or an empty string when
 * nothing is selected. Because a comma separates the entries, a value that contains a comma would
 * not come back as the same entries.
 */
using System.Collections.Generic;
using ITPlanSolution;
using Briritor.Extensions.Helpers;
using PrideRen;
using AlfaCore;
using System.Data;
using System.Linq;
using QuanoLix;

namespace Briritor.Extensions.Core.JobSchedule
{

    #region Batch Job Editor
    [AlfaClass("EditorHandler", "")]
    public class Workflow_BatchJobType_Editor
    {
        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            // Each comma-separated entry of the stored string is selected on its own.
            string globalValue = aView.Activator.Globals["WorkflowBatchJobTypes"]?.ToString();
            if (!string.IsNullOrWhiteSpace(globalValue))
            {                
                AlfaControl cbBatchJobType = aView.FindControl(JSControlNames.cbWorkflowBatchJobType) as AlfaControl;
                foreach (var batchJobType in globalValue.Split(','))
                {
                    cbBatchJobType.DataSet.Select(batchJobType, true);
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetBatchJobType(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The list is replaced with WorkflowBatchJobType's data set on each request.
            aCtrl.DataSet = WorkflowBatchJobType.GetDataSet();
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            AlfaControl cbBatchJobType = aView.FindControl(JSControlNames.cbWorkflowBatchJobType) as AlfaControl;
            List<string> selectedBatchJobTypeList = new List<string>();
            string globalValue = string.Empty;
            // Goes through every row and keeps the first column of each selected one. For example,
            // if rows A and C are selected, the stored string is "A,C".
            for (int i = 0; i < cbBatchJobType.DataSet.Count; i++)
            {
                if (cbBatchJobType.DataSet.Rows[i].IsSelected)
                {
                    selectedBatchJobTypeList.Add(cbBatchJobType.DataSet.Rows[i].GetString(0, false));
                }
            }

            globalValue = string.Join(",", selectedBatchJobTypeList);
            // An empty or blank result is stored as string.Empty, so the next OnInitComplete
            // selects nothing.
            if (string.IsNullOrWhiteSpace(globalValue))
            {
                aView.Activator.Globals["WorkflowBatchJobTypes"] = string.Empty;
                return;
            }

            aView.Activator.Globals["WorkflowBatchJobTypes"] = globalValue;
        }
    }
    #endregion Batch Job Editor

    #region Rescan Mode Editor
    [AlfaClass("EditorHandler", "")]
    public class Workflow_RescanMode_Editor
    {
        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            // Reads the value that OnExitView below stored under "RescanModes".
            string globalValue = aView.Activator.Globals["RescanModes"]?.ToString();
            if (!string.IsNullOrWhiteSpace(globalValue))
            {
                string[] rescanModes = globalValue.Split(',');
                if (rescanModes == null)
                {
                    return;
                }
                AlfaControl cbBatchJobType = aView.FindControl(JSControlNames.clbWorkflowRescanMode) as AlfaControl;
                foreach(var rescanMode in rescanModes)
                {
                    cbBatchJobType.DataSet.Select(rescanMode, true);
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            AlfaControl cbBatchJobType = aView.FindControl(JSControlNames.clbWorkflowRescanMode) as AlfaControl;
            List<string> selectedRescanModes = new List<string>();
            string globalValue = string.Empty;
            for (int i = 0; i < cbBatchJobType.DataSet.Count; i++)
            {
                if (cbBatchJobType.DataSet.Rows[i].IsSelected)
                {
                    // Reads column 0 with true as the second argument, where the batch-job editor
                    // passes false.
                    selectedRescanModes.Add(cbBatchJobType.DataSet.Rows[i].GetString(0, true));
                }
            }

            globalValue = string.Join(",", selectedRescanModes);
            if (string.IsNullOrWhiteSpace(globalValue))
            {
                aView.Activator.Globals["RescanModes"] = string.Empty;
                return;
            }

            aView.Activator.Globals["RescanModes"] = globalValue;
        }
    }
    #endregion Rescan Mode Editor

}
