/*
 * Lists the applications whose ICTObject is owned by the organisational unit in the context. A
 * first query collects the ICTObjects whose Owner contains the unit. Their references are then
 * joined into one ContainsOR filter on Application, and the result gets aliased column headers.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class APP_ApplicationsByOwner : ObjectRelationDataSet
{
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            anObject.DataSet = null;
            var orgaUnitRef = Cntx.GetRefValue(anObject.ContextReference, "OrgaUnit");
            if (orgaUnitRef.IsEmpty) { return; }
            ReadDefinition(anObject);
            // This query selects no display columns, because only the row references of the owned
            // ICTObjects are needed.
            var mainDS = new AlfaSql("ICTObject", "")
            {
                Where = "Owner Contains '" + orgaUnitRef + "'"
            };
            var resultDataSet = Cntx.GetDataSet(mainDS);

            var ictObjectRefArr = resultDataSet.GetRowsReferences();
            // With no owned ICTObject the ContainsOR list would be empty, so the handler stops
            // before building it.
            if (ictObjectRefArr.Count == 0) { return; }

            var columns = vx.GetClassShowProps("Application");
            var sortProps = vx.GetClassSortProps("Application");
            // ToCommaString joins the references into one quoted list, and ContainsOR matches an
            // application whose ICTObject holds any of them.
            mainDS = new AlfaSql("Application", columns, sortProps)
            {
                Where = "ICTObject ContainsOR '" + ictObjectRefArr.ToCommaString() + "'"
            };
            resultDataSet = Cntx.GetDataSet(mainDS);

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
