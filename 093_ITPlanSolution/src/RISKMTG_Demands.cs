/*
 * Handles the demand list of a risk mitigation. Before loading, it sets up a DemandManager once
 * and uses it to update the create button. After the base create, it stores the mitigation in
 * Globals under CreateFromRiskMitigation. After the base add, it has RiskManager update the demand
 * architecture for the added demand.
 */
using System;

using QuanoLix;
using AlfaCore;

using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKMTG_Demands : ObjectRelationDataSet
    {
        private DemandManager demMngr;
        
        public RISKMTG_Demands()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The manager is created once per handler instance and reused on later loads.
            if (demMngr == null)
            {
                demMngr = new DemandManager(Cntx);
                demMngr.Init();
            }

            demMngr.UpdateCreateButton(anObject, "");
            
            base.OnGetData(anObject);
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnCreateInstance(anObject, anInfo);

            // The Globals entry is set after the base create and holds the base mitigation
            // reference under this key.
            anObject.Globals["CreateFromRiskMitigation"] = anObject.BaseReference;
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The base add runs outside the try; only the architecture update is reported through
            // this handler's error state.
            base.OnAddInstance(anObject, anInfo);
            
            try
            {
                RiskManager.UpdateDemandArchitecture(Cntx, anObject.BaseReference, anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
