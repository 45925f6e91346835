/*
 * Shows the demands related to the displayed demand and keeps the create button current. A demand
 * created from this view receives a copy of every DemandArch link of the displayed demand. The new
 * demand is therefore tied to the same architecture elements.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_RedefinedDemandsDataSet : ObjectRelationDataSet
    {
        private DemandManager demMngr;

        public DEM_RedefinedDemandsDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            base.OnGetData(anObject);
            // If the base load reported an error, the button is not updated.
            if (anObject.ErrorState.IsError)
            {
                return;
            }
            try
            {
                // The manager is built once, on the first load, and reused for every later refresh
                // of this handler.
                if (demMngr == null)
                {
                    demMngr = new DemandManager(Cntx);
                    demMngr.Init();
                }
                demMngr.UpdateCreateButton(anObject, "");
            }
            catch (Exception err)
            {
                anObject.ErrorState.Set(err, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);
                // This reads every DemandArch row of the displayed demand. A new link to the same
                // Object is then created for the new demand, one per row. For example, 3 links
                // give 3 new DemandArch rows, and no links add none.
                AlfaSql sql = new AlfaSql("DemandArch", "Object");
                sql.Where = "Demand CONTAINS '" + anObject.BaseReference + "'";
                AlfaDataSet rslDs = Cntx.GetDataSet(sql);
                for (int i = 0; i < rslDs.Count; i++)
                {
                    AlfaInstance instanceH = Cntx.CreateInstance("DemandArch");
                    instanceH.PutValue("Demand", anInfo.Reference);
                    instanceH.PutValue("Object", rslDs.GetReference(i, "Object"));
                }
            }
            catch (Exception err)
            {
                anObject.ErrorState.Set(err, AppError.Error);
            }
        }
    }
}
