/*
 * Lists the objects in the base object's Orchestration relation with their own name and their
 * business function's name, sorted by name. It also adds or removes entries of that relation. It
 * derives from AlfaExecutable, so these methods are plain methods marked with AlfaMethod rather
 * than overrides.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_Orchestration : AlfaExecutable
    {
        public BFN_Orchestration() : base() {}

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                AlfaRefArray refs = (AlfaRefArray)Cntx.GetRefArrayValue(anObject.BaseReference, "Orchestration");
                // With no entries the method returns and DataSet stays null.
                if (refs.Count == 0)
 return;

                // BusinessFunction.Name follows each entry's BusinessFunction reference, and both
                // columns get width 50.
                AlfaDataSet dataSet = Cntx.GetDataSet(refs, "Name,BusinessFunction.Name", "Name");
                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.ShowRowNumbers=false;

                dataSet.Info.CreateColInfo(Tr.Translate("Name"), dataSet.Columns.IndexOf("Name"), 50);
                dataSet.Info.CreateColInfo(Tr.Translate("Business Function"), dataSet.Columns.IndexOf("BusinessFunction.Name"), 50);
                anObject.DataSet = dataSet;
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.AddRelation(anObject.BaseReference, "Orchestration", anInfo.Reference);
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the relation entry is removed; the detached object itself is kept.
                Cntx.RemoveRelation(anObject.BaseReference, "Orchestration", anInfo.Reference);
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }
    }
}
