/*
 * Fills a pageable list with the backups of the base object, as built by a
 * BusinessProcessPlanManager read from the page globals.
 */
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SLNPRMD_Backup : ObjectRelationDataSet
    {
        protected BusinessProcessPlanManager manager = null;

        public SLNPRMD_Backup()
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The manager is fetched once and then reused. A presentation object that is not a
                // PageableDataSetBasedPO fails the cast and reports through ErrorState.
                if (manager == null)
                {
                    manager = BusinessProcessPlanManager.GetFromGlobals(Cntx, anObject.Globals);
                }
                ((PageableDataSetBasedPO)anObject).DataSet = manager.CreateBackupDataSet(anObject.BaseReference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }
    }
}
