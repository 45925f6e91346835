/*
 * Extends the base artifact editor for business services. Entering the view runs the base logic
 * and, when the solution option BusinessServiceUniqueness is set, hides the control bound to
 * Caption. OnGetOperations lists the operations of the object's Function and preselects those
 * already in the object's Operations.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BSVC_EditorHandler : ArtifactEditorHandler
    {
        public BSVC_EditorHandler()
        {        
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Base initialization runs first, so a failure there skips the caption handling.
                base.OnEnterView(aView);
                SolutionOptions options = SolutionOptionsManager.GetOptions(Cntx);
		        if(options.BusinessServiceUniqueness == true)
		        {
			        IAlfaControl captionCtrl = aView.FindControlByProperty("Caption");
			        if (captionCtrl != null)
                    {
				        captionCtrl.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOperations(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference funRef = Cntx.GetRefValue(aView.BaseReference, "Function");

                AlfaRefArray refArray = Cntx.GetRefArrayValue(funRef, "Operations");

                AlfaDataSet funSet = Cntx.GetDataSet(refArray, "Name", "Name");

                AlfaRefArray opRefArr = Cntx.GetRefArrayValue(aView.BaseReference, "Operations");

                // Operations already related to this object are marked selected in the list built
                // from the Function's operations.
                funSet.Select(opRefArr, true);
                aCtrl.DataSet = funSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
  
    }
}
