/*
 * Shows a priority scheme for the base object in the Scheme control and writes the edited values
 * back on a confirmed exit.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class PRIOSCH_ArchitectureEditorHandler : AlfaExecutable
    {
        public PRIOSCH_ArchitectureEditorHandler()
        {
        }
        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetScheme(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // PrioScheme builds the scheme grid from the base reference, and the same grid
                // object is later read back from the control.
                AlfaDataSet sch = PrioScheme.CreateSchemeDataSet(Cntx, aView.BaseReference, false);
                aCtrl.DataSet = sch;
            }
            catch (System.Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }
        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // Nothing is saved on cancel, or when the Scheme control or its data set is
                // missing.
                if (!bRes)
                    return;
                IAlfaControl ctrl = aView.FindControl("Scheme");
                if (ctrl == null)
                    return;
                AlfaDataSet dsScheme = ctrl.DataSet;
                if (dsScheme == null)
                    return;
                PrioScheme.SetSchemeValues(Cntx, dsScheme, aView.BaseReference);
            }
            catch (System.Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }
    }
}
