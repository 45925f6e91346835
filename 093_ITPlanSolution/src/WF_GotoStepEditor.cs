/*
 * Offers the step templates of a workflow as choices for the step to go to. OnEnterView loads the
 * workflow named by the base object's Workflow value. OnGetNextSteps depends on that load and
 * fills the control with one row per template.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class WF_GotoStepEditor : AlfaExecutable
    {
        protected AlfaWorkflow workflow = null;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference workflowRef = Cntx.GetRefValue(aView.BaseReference, "Workflow");
                workflow = AlfaWorkflow.ReadWorkflow(Cntx, workflowRef);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Loads the list of step templates of the workflow.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetNextSteps(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDataSet ds = Cntx.CreateDataSet("", "");            
            ds.AddColumn("Name", AlfaValueType.String);
            for (int i = 0; i < workflow.Template.StepTemplates.Count; i++)
            {
                AlfaWorkflowStepTemplate wft = workflow.Template.StepTemplates[i];
                AlfaDataSetRow row1 = ds.AddEmptyRow();
                // The template object is kept on the row's Tag, so a chosen row leads back to its
                // template; the row pairs the template name with its translated caption.
                row1.Tag = wft;
                row1.Values[0].Set(new AlfaStrValue(wft.Name, Tr.TranslateMM(wft.Caption)));
            }
            aCtrl.DataSet = ds;
        }
    }
}
