/*
 * Shows and maintains the BusinessFunctions relation of a base object as a grid. OnGetData reads
 * the related references and loads them with the columns and sort order that the view definition
 * gives for BusinessFunction. OnAddInstance and OnDetachInstance add and remove entries of that
 * same relation.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class FNMOD_Functions : ObjectRelationDataSet
    {
        public FNMOD_Functions() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that an empty relation or a failure leaves no stale rows in the
                // view.
                anObject.DataSet = null;
                AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "BusinessFunctions");
                if (refs.Count == 0) return;
                ReadDefinition(anObject);
                string mainCols = vx.GetClassShowProps("BusinessFunction");
                string sortBy = vx.GetClassSortProps("BusinessFunction");
                AlfaDataSet ds = Cntx.GetDataSet(refs, mainCols, sortBy);
                AlfaStrArray cols = new AlfaStrArray(mainCols, ',');
                ds.Info = new AlfaDataSetInfo();
                // The number of leading columns held fixed comes from the view definition.
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                // Each configured column gets a translated alias and a default width, and is bound
                // to the index where it landed in the loaded data set rather than to its position
                // in the configured list.
                for (int i = 0; i < cols.Count; i++)
                {
                    string sAlias = vx.GetClassPropertyAlias("BusinessFunction", cols[i]);
                    int width = GetDataSetColDefaultWidth("BusinessFunction", cols[i]);
                    ds.Info.CreateColInfo(Tr.Translate(sAlias), ds.Columns.IndexOf(cols[i]), width);
                }
                anObject.DataSet = ds;
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Every selected reference is related through its own AddRelation call.
                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                    Cntx.AddRelation(anObject.BaseReference, "BusinessFunctions", anInfo.RefBlock[i]);
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the single reference in anInfo.Reference is removed.
                Cntx.RemoveRelation(anObject.BaseReference, "BusinessFunctions", anInfo.Reference);
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }
    }
}
