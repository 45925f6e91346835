/*
 * Lets a user choose how to finish a workflow step: confirm it, refuse it or keep working on it.
 * OnEnterView loads the workflow and the step named by the view's base object. OnGetActions offers
 * only the choices the current action allows, preselects the first one offered and stores it in
 * the base object's Type. OnExitView builds a workflow event from Type and Message, has the
 * workflow check it and shows any error in the view.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class WF_CompleteStepEditor : AlfaExecutable
    {
        protected AlfaWorkflow workflow = null;
        protected AlfaWorkflowStep step = null;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference workflowRef = Cntx.GetRefValue(aView.BaseReference, "Workflow");
                workflow = AlfaWorkflow.ReadWorkflow(Cntx, workflowRef);

                AlfaReference stepRef = Cntx.GetRefValue(aView.BaseReference, "Step");
                step = workflow.ReadStep(stepRef);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Loads the list of actions that can be executed on the workflow step.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetActions(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaWorkflowInfo wfInfo = null;
            // Without an activating presentation object or action info, wfInfo stays null and all
            // three choices are offered.
            if(aView.Activator != null && aView.Activator is AlfaPresentationObject)
            {
                AlfaActionInfo actInfo = ((AlfaPresentationObject)aView.Activator).CurrentActionInfo;
                if(actInfo != null)
                {
                    wfInfo = actInfo.WorkflowInfo;
                }
            }

            //By using translated columns, we can change the language after the view is created
            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("Name", AlfaValueType.String);

            AlfaDataSetRow row1 = null;
            if (wfInfo == null || wfInfo.CanConfirm)
            {
                row1 = ds.AddEmptyRow();
                // Each row pairs the event type name with a translated caption.
                row1.Values[0].Set(new AlfaStrValue(AlfaWorkflowEvent.Types.StepConfirmed.ToString(), 
                    SolTr.Translate("Confirm the workflow step is complete")));
            }

            AlfaDataSetRow row2 = null;
            if (wfInfo == null || wfInfo.CanRefuse)
            {
                row2 = ds.AddEmptyRow();
                row2.Values[0].Set(new AlfaStrValue(AlfaWorkflowEvent.Types.StepRefused.ToString(),
                    SolTr.Translate("Refuse the workflow step")));            
            }

            AlfaDataSetRow row3 = null;
            if (wfInfo == null || wfInfo.CanContinue)
            {
                row3 = ds.AddEmptyRow();
                // Continuing uses the event type None, which OnExitView passes to the workflow
                // check like the other choices.
                row3.Values[0].Set(new AlfaStrValue(AlfaWorkflowEvent.Types.None.ToString(),
                    SolTr.Translate("Continue performing the workflow step")));            
            }

            // The first choice offered is preselected, in the order confirm, refuse, continue.
            // Type is set to it at once, so the base object matches the list even if the user
            // changes nothing; if no choice is offered, Type is left as it was.
            if (row1 != null)
            {
                row1.IsSelected = true;
                aCtrl.Data = AlfaWorkflowEvent.Types.StepConfirmed.ToString();
                Cntx.PutValue(aView.BaseReference, "Type", aCtrl.Data);
            }
            else if (row2 != null)
            {
                row2.IsSelected = true;
                aCtrl.Data = AlfaWorkflowEvent.Types.StepRefused.ToString();
                Cntx.PutValue(aView.BaseReference, "Type", aCtrl.Data);
            }
            else if (row3 != null)
            {
                row3.IsSelected = true;
                aCtrl.Data = AlfaWorkflowEvent.Types.None.ToString();
                Cntx.PutValue(aView.BaseReference, "Type", aCtrl.Data);
            }
            aCtrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }
            try
            {
                string msg = Cntx.GetStrValue(aView.BaseReference, "Message");
                AlfaWorkflowEvent.Types type;
                // The parse result is not checked; if Type holds no valid name, type keeps the
                // enum's default value of 0.
                Enum.TryParse<AlfaWorkflowEvent.Types>(Cntx.GetStrValue(aView.BaseReference, "Type"), out type);
                AlfaWorkflowEvent wfEvent = new AlfaWorkflowEvent();
                wfEvent.Message = msg;
                wfEvent.Type = type;
                // This only checks whether the step can be completed with this event, and any
                // error is reported through the view's error state.
                ErrorState es = workflow.CanCompleteStep(step, wfEvent);
                if (es.IsError)
                {
                    aView.ErrorState.SetError(es.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
    }
}
