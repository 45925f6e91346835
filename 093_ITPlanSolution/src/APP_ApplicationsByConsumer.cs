/*
 * Lists the applications that support an organisational unit. The unit comes from the context
 * field OrgaUnit, and the handler reads the BusinessSupport rows whose YObject holds it and whose
 * Object is an Application. The distinct application references are then reloaded with the
 * Application display and sort properties, and each column gets its alias as a header.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class APP_ApplicationsByConsumer : ObjectRelationDataSet
{
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            // Cleared first so every early return or exception leaves the view empty instead of
            // showing a previous result.
            anObject.DataSet = null;
            var orgaUnitRef = Cntx.GetRefValue(anObject.ContextReference, "OrgaUnit");
            if (orgaUnitRef.IsEmpty) { return; }
            ReadDefinition(anObject);
            var appClassId = Cntx.GetClassId("Application");
            var sql = new AlfaSql("BusinessSupport", "Object", "")
            {
                Where = "(AND YObject Contains '" + orgaUnitRef + "' Object TypeOf '" + appClassId + "')"
            };
            var resultDataSet = Cntx.GetDataSet(sql);
            var appRefArr = resultDataSet.GetColumnRefArray("Object");
            // One application can support the unit through several BusinessSupport rows, so
            // duplicates are removed before the second load.
            appRefArr.RemoveDuplications();
            if (appRefArr.Count == 0) { return; }
            var columns = vx.GetClassShowProps("Application");
            var sortProps = vx.GetClassSortProps("Application");
            resultDataSet = Cntx.GetDataSet(appRefArr, columns, sortProps);
            if (resultDataSet.Count == 0) { return; }
            // Column i is described by the alias of the property in column i, so header positions
            // follow the loaded column order.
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
