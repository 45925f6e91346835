/*
 * Edits an object's time-series evaluation. Entry creates the evaluation manager and sets the
 * caption, the presentation callback builds the indicator table through that manager, and a
 * confirmed exit writes the edited table back through the same manager.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class Object_TimeSeriesEvaluation_EditorHandler : ObjectEvaluationEditorHandler
    {
        private TimeSeriesEvaluationManager evMngr;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The manager is kept in a field because the presentation and exit handlers both
                // depend on it.
                evMngr = new TimeSeriesEvaluationManager(Cntx);
                string className = Cntx.ModelSource.GetClassAndStereotypeName(aView.BaseReference);
                aView.Caption = String.Format(SolTr.Translate("Time Series Evaluation for {0}"), CommonUtil.GetClassTrCaption(Cntx, className));
                // The view's unique key check is turned off.
                aView.CheckUniqueKey = false;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public override void OnGetEvaluationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The data set is cleared first so that it stays null if building the new one
                // throws.
                anObject.DataSet = null;
                bool isLocked = false;
                anObject.DataSet = evMngr.CreateIndicatorDataSet(anObject.BaseReference, false, ref isLocked);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            try
            {
                AlfaDataSet ds = null;
                // Nothing is saved when the EvaluationTable control is missing or its data set is
                // empty.
                AlfaControl evCtrl = (AlfaControl)aView.FindControl("EvaluationTable");
                if (evCtrl == null)
                    return;
                ds = ((AlfaPresentationDataSet)(evCtrl.PresentationObject)).DataSet;
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    return;

                // The edited rows go back to the manager together with the base reference.
                evMngr.UpdateEvaluation(aView.BaseReference, ds,true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
    }
}
