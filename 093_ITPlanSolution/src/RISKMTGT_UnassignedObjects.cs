/*
 * Assigns the selected grid rows to a category: on add, each selected object gets a Category
 * relation to the chosen instance.
 */
using System;
using System.Data;

using QuanoLix;
using AlfaCore;

using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKMTGT_UnassignedObjects : ObjectRelationDataSet
    {
        public RISKMTGT_UnassignedObjects()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaRefArray selection = (anObject as PageableDataSetBasedPO).DataSet.Selection;

                // One relation is added per selected row, and an empty selection does nothing. If
                // a call fails midway, earlier relations remain and the error is reported.
                for (int i = 0; i < selection.Count; i++)
                    Cntx.AddRelation(selection[i], "Category", anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
