/*
 * Lists the applications linked to the ICTObject in the context with one query on the ICTObject
 * property. It then labels each column with its Application property alias and fixes the
 * configured number of leading columns.
 */
using System;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class APP_ApplicationsByICTObject : ObjectRelationDataSet
{
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            anObject.DataSet = null;
            var referenceToObject = Cntx.GetRefValue(anObject.ContextReference, "ICTObject");
            // Without an ICTObject in the context there is nothing to filter on, and the dataset
            // stays null.
            if (referenceToObject.IsEmpty) { return; }
            ReadDefinition(anObject);
            var columns = vx.GetClassShowProps("Application");
            var sortProps = vx.GetClassSortProps("Application");
            // The reference is put between quotes inside the filter, so "Contains" matches
            // applications whose ICTObject property includes that reference.
            var sql = new AlfaSql("Application", columns, sortProps) { Where = "ICTObject Contains '" + referenceToObject + "'" };
            var resultDataSet = Cntx.GetDataSet(sql);

            // An empty result leaves DataSet null, so no header info is built for an empty table.
            if (resultDataSet.Count == 0) { return; }
            resultDataSet.Info = new AlfaDataSetInfo { FixedColCount = vx.NumberOfFixedColumns };
            for (var i = 0; i < resultDataSet.Columns.Count; i++)
            {
                var alias = vx.GetClassPropertyAlias("Application", resultDataSet.Columns[i]);
                resultDataSet.Info.CreateColInfo(alias, i);
            }
            anObject.DataSet = resultDataSet;
        }
        catch (Exception exc)
        {
            anObject.ErrorState.Set(exc);
        }
    }
}
