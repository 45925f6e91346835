/*
 * Guards the delegation of a workflow step. On entry it disables the delegation controls the
 * current user may not use. On accept it requires at least one affected actor whenever that field
 * is shown.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class WF_DelegateStepEditor : AlfaExecutable
    {
        protected AlfaWorkflow workflow = null;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference wfStepRef = Cntx.GetRefValue(aView.BaseReference, "Step");
                // A user who is not signed on to the step cannot use DelegateDeleteCurrent, so
                // that control is disabled when the view has it.
                if(!Cntx.GetRefArrayValue(wfStepRef, "SignOnUsers").Contains(Cntx.ModelSource.User.Reference))
                {
                    IAlfaControl ctrlDelCurrent = aView.FindControlByProperty("DelegateDeleteCurrent");
                    if(ctrlDelCurrent != null)
                    {
                        ctrlDelCurrent.Enabled = false;
                    }
                }
                // When the step's last error is NoExecutionAllowed, both delegation options are
                // disabled.
                if (Cntx.GetStrValue(wfStepRef, "LastError").Equals(WorkflowErrors.NoExecutionAllowed.ToString()))
                {
                    IAlfaControl ctrlDelCurrent = aView.FindControlByProperty("DelegateDeleteCurrent");
                    if (ctrlDelCurrent != null)
                    {
                        ctrlDelCurrent.Enabled = false;
                    }
                    ctrlDelCurrent = aView.FindControlByProperty("DelegateAll");
                    if (ctrlDelCurrent != null)
                    {
                        ctrlDelCurrent.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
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
                // The check applies only when the AffectedActors control is available in the view;
                // the exception sends its message to the view's error state through the catch
                // below.
                if (CommonUtil.IsPropertyControlAvailable(aView, "AffectedActors"))
                {
                    if(Cntx.GetRefArrayValue(aView.BaseReference, "AffectedActors").Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Please select a person to delegate the workflow activity"));
                    }
                }

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
    }
}
