/*
 * Handles a solution data set whose rows come from the base ObjectRelationDataSet. It attaches a
 * BusinessProcessPlanManager taken from the page globals and uses it to create, unfreeze and check
 * in solution models. OnGetData must run before OnCreateInstance or OnExecuteAction, because only
 * it fills the manager field. If it has not run, those calls throw on a null manager, and the
 * error lands in ErrorState like any other.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRMD_SolutionsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Set on the first OnGetData call and reused by every later handler call on this instance.
        /// </summary>
        protected BusinessProcessPlanManager manager = null;

        public PRMD_SolutionsDataSet()
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (manager == null)
                {
                    manager = BusinessProcessPlanManager.GetFromGlobals(Cntx, anObject.Globals);
                }
                base.OnGetData(anObject);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);
                // Runs only after the base creation has returned without throwing, so a solution
                // model is built for the new instance under the base object only when that
                // creation succeeded.
                manager.CreateSolutionModel(anObject.BaseReference, anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "ChangeStatus":
                        // Only checks that at least one target status is available. The status is
                        // not changed here; the page is just refreshed.
                        if (Cntx.ReleaseStatusManager.GetChangeToReleaseStatuses(anInfo.Reference).Count == 0)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The status cannot be changed."));
                        }
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;
                    case "Unfreeze":
                        // The editable statuses arrive as one comma-separated string. The first
                        // entry becomes the status of the unfrozen model, and an empty set leaves
                        // the model untouched.
                        AlfaStrArray releaseStatuses = new AlfaStrArray(Cntx.ReleaseStatusManager.GetEditableStatusSet("SolutionBusinessProcessModel"), ',');
                        if (releaseStatuses.Count > 0)
                        {
                            manager.UnfreezeSolutionModel(anInfo.Reference, releaseStatuses[0]);
                        }
                        break;
                    case "CheckIn":
                        manager.CheckInSolution(anInfo.Reference);
                        anInfo.Message = SolTr.Translate("The solution has been successfully checked-in.");
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
