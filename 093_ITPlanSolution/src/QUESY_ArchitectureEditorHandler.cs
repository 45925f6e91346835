/*
 * Sets up an editor view for question-set weights. On entry it fills the view caption with the
 * class name. A control's data request gets a weights data set built from the view's base
 * reference. On a confirmed exit the edited "Scheme" data set is written back through the same
 * manager. Errors in every handler are recorded on the view rather than thrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class QUESY_ArchitectureEditorHandler : AlfaExecutable 
    {
        public QUESY_ArchitectureEditorHandler()
    	{
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
        {
			try
            {
                string s = "";
                AlfaClass aClass = Cntx.ModelSource.FindClassById(aView.BaseReference.ClassId);
                if (aClass != null)
                {
                    s = aClass.Name;
                    if (!string.IsNullOrEmpty(aClass.Caption))
                    {
                        s = Tr.TranslateMM(aClass.Caption);
                    }
                }
                // The existing caption serves as the format string, so a {0} in it receives the
                // translated class caption, else the class name, else an empty string when no
                // class matches.
                aView.Caption = string.Format(aView.Caption, s);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetScheme(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet aDataSet = QuestionnaireIndicatorManager.CreateQuestionSetWeightsDataSet(Cntx, aView.BaseReference, false);
                aCtrl.DataSet = aDataSet;

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // Weights are saved only when the view closes with a positive result and the
                // Scheme control still holds its data set.
                if (!bRes)
                {
                    return;
                }
                IAlfaControl ctrl = aView.FindControl("Scheme");
                if (ctrl == null)
                {
                    return;
                }
                AlfaDataSet aDs = ctrl.DataSet;
                if (aDs == null)
                {
                    return;
                }
                QuestionnaireIndicatorManager.SetQuestionSetWeightValues(Cntx, aDs);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
