/*
 * Shows the demands whose requesting organization is the displayed object. It also links any
 * demand created or added from this view to that organization. It reuses the base handler's query
 * and its DemandArch linking, and replaces only the filter hook. The organization relation is
 * added after the base step has run.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_ORG_RequestedDemandsDataSet : DEM_ObjectRelevantDemandsDataSet
    {
        public DEM_ORG_RequestedDemandsDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnAddInstance(anObject, anInfo);
            // This points the added demand's RequestingOrganization at the displayed object, so
            // the demand matches the filter below on the next load.
            Cntx.AddRelation(anInfo.Reference, "RequestingOrganization", anObject.BaseReference);
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnCreateInstance(anObject, anInfo);
            Cntx.AddRelation(anInfo.Reference, "RequestingOrganization", anObject.BaseReference);
        }

        /// <summary>
        /// Unlike the base hook, this adds no DemandArch join. A demand therefore appears here
        /// through its RequestingOrganization field alone, even if it has no architecture link to
        /// the object.
        /// </summary>
        protected override void GetRelevantDemandForBaseObject(AlfaPresentationObject anObject, AlfaSql sql, ref string where)
        {
            where += " Demand.RequestingOrganization CONTAINS '" + anObject.BaseReference + "' ";
        }
    }
}
