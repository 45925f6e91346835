/*
 * Serves a data set of goals grouped by organisational unit, and lets the user link or unlink
 * objects on the base object. OnGetData reads a reference list from the base object, using the
 * presentation parameters as the property name, and builds the data set from it. It then captions
 * the data set for the base object's Year. OnAddInstance and OnDetachInstance use the same
 * parameters as the relation property name, so the configured parameter must name a reference
 * property. Each handler with a body reports exceptions through the object's error state instead
 * of throwing them.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class GoalsIputsOutputsDataSet : AlfaExecutable
    {
        public GoalsIputsOutputsDataSet() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                string parameters = anObject.Parameters;
                AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, parameters);
                anObject.DataSet = StrategyGoalManager.CreateGoalByOrgaUnitDataSet(Cntx, refs);
                // The caption call takes anObject.DataSet, so the data set must be assigned first;
                // the year it uses is read from the base object.
                int year = Cntx.GetIntValue(anObject.BaseReference, "Year");
                StrategyGoalManager.CreateStdGoalDataSetCaption(Cntx,anObject.DataSet, anObject.BaseReference, year);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference selection = anInfo.Reference;
                String refPropName = anObject.Parameters;
                Cntx.AddRelation(anObject.BaseReference, refPropName, selection);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference selection = anInfo.Reference;
                String refPropName = anObject.Parameters;
                Cntx.RemoveRelation(anObject.BaseReference, refPropName, selection);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

    }
}
