/*
 * Lists the risks that belong to one risk set and attaches each newly created risk to that set.
 */
using System;

using QuanoLix;

using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution 
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKSET_Risks : AlfaExecutable
    {
        public RISKSET_Risks() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                AlfaSql anSql = new AlfaSql("Risk", "Position,Name,Description,Mitigation", "Position,Name");
                anSql.Where = "RiskSet CONTAINS '" + anObject.BaseReference + "'";
                // Column info comes from the query itself through AutoDSInfo.
                anSql.AutoDSInfo = true;

                AlfaDataSet aDS = this.Cntx.GetDataSet(anSql);
                // Position is used only for ordering; removing it after the query keeps the sorted
                // order.
                aDS.RemoveColumn("Position");

                anObject.DataSet = aDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // BaseReference is the risk set being viewed, so new risks always land in it.
                anInfo.Instance.PutValue("RiskSet", anObject.BaseReference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
