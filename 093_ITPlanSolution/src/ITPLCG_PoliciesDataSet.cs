/*
 * Handles IT policy lists on top of ObjectRelationDataSet. After the base load, OnGetData creates
 * and initialises one ITPolicyManager per handler instance and lets it update the create button.
 * OnDuplicateInstance handles CreateAsCopy by copying policy content before the base duplicate
 * runs.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;



namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITPLCG_PoliciesDataSet : ObjectRelationDataSet
    {
        private ITPolicyManager itplcMngr;

        public ITPLCG_PoliciesDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            base.OnGetData(anObject);
            // Stops when the base load already failed, so the manager is never used on an errored
            // object.
            if (anObject.ErrorState.IsError) return;
            try
            {
                if (itplcMngr == null)
                {
                    itplcMngr = new ITPolicyManager(Cntx);
                    itplcMngr.Init();
                }
                itplcMngr.UpdateCreateButton(anObject, "");
            }
            catch (Exception E)
            {
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only CreateAsCopy is handled. Other duplicate actions reach neither the copy nor
                // the base handler.
                if (anInfo.Name == "CreateAsCopy")
                {
                    var srcInstance = Cntx.GetInstance(aSrcRef);
                    if(srcInstance == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                    }
                    ITPolicyManager.CreatePolicyAsCopy(Cntx, srcInstance, anInfo.Instance);
                    base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                }
            }
            catch (Exception E)
            {
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }
    }
}
