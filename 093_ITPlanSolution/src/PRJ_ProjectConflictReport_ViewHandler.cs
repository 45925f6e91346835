/*
 * Shows, in one control, the image of the project chosen for comparison in the conflict report,
 * taken from the view's SelectedProject global.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{   
    //=================================================================================
    // Project Conflict Report View Handler
    //==================================================================================
    [AlfaClass("ViewHandler")]
    public class PRJ_ProjectConflictReport_ViewHandler : AlfaExecutable
    {
        //-------------------------------------------------------------------------------
        // Get Comparing Solution
        //-------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetComparingSolution(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // When the stored reference is empty, the control's Data is left as it was; a
                // failed lookup or cast is recorded in the view's error state.
                AlfaReference   comparingSolutionRef = (AlfaReference)aView.Globals["SelectedProject"];

                if (!comparingSolutionRef.IsEmpty)
                {
                    aCtrl.Data = Cntx.ModelSource.GetRefImage(comparingSolutionRef).Image;
                }
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }
    } // PRJ_ProjectConflictReport_ViewHandler
} // ITPlanSolution
