/*
 * Handles the list of solution domain projects, supplying check-out on duplication, check-in and a
 * status-change guard through a DomainPlanManager. The manager is created only in OnGetData, so
 * that call must come before the duplicate and action handlers. Failures in all handlers are
 * reported through ErrorState.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SLNDOM_ProjectsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Shared by the handlers of this instance once OnGetData has created it.
        /// </summary>
        private DomainPlanManager domMngr = null;

        public SLNDOM_ProjectsDataSet()
        {

        }

        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {

                if (domMngr == null)
                {
                    domMngr = new DomainPlanManager(Cntx);
                }
                base.OnGetData(anObject);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only a duplicate made by the CheckOut action is passed to the manager, together
                // with its source; other duplicates get no extra work.
                if (anInfo.Name == "CheckOut")
                {
                    domMngr.CheckOutProject(anInfo.Reference, aSrcRef);
                }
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
                    case "CheckIn":
                        // After a successful check-in, the user sees a confirmation and the page
                        // is refreshed.
                        domMngr.CheckIn(anInfo.Reference);
                        anInfo.Message = SolTr.Translate("The solution domain project has been successfully checked in.");
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;
                    case "ChangeStatus":
                        // Fails when no target status is available; otherwise it only asks the
                        // page to refresh.
                        if (Cntx.ReleaseStatusManager.GetChangeToReleaseStatuses(anInfo.Reference).Count == 0)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The status cannot be changed."));
                        }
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
