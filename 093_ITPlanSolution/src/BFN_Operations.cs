/*
 * Lists the operations linked to the base object through its Operations property and keeps that
 * relation current when operations are created or duplicated. A duplicate is linked first and then
 * filled by the business-function manager's CopyOperation from the source. Column order, sort
 * order, captions and widths come from the Operation entries of the read definition.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_Operations : ObjectRelationDataSet
    {
        public BFN_Operations() : base() {}


        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                AlfaRefArray refs = (AlfaRefArray)Cntx.GetRefArrayValue(anObject.BaseReference, "Operations");
                // With no operations, the method returns before reading the definition and DataSet
                // stays null.
                if (refs.Count == 0)
                    return;
                ReadDefinition(anObject);

                string cols = vx.GetClassShowProps("Operation");
                string orderby = vx.GetClassSortProps("Operation");

                AlfaDataSet dataSet = Cntx.GetDataSet(refs, cols, orderby);
                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
                dataSet.Info.ShowRowNumbers = false;

                for (int c = 0; c < dataSet.Columns.Count; c++)
                {
                    string columnName = dataSet.Columns[c];
                    // Each caption is the translated property alias, and each width is the default
                    // for that Operation property.
                    string propertyAlias = vx.GetClassPropertyAlias("Operation", columnName);
                    int cWidth = GetDataSetColDefaultWidth("Operation", columnName);
                    dataSet.Info.CreateColInfo(Tr.Translate(propertyAlias), dataSet.Columns.IndexOf(columnName), cWidth);
                }
                anObject.DataSet = dataSet;
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.AddRelation(anObject.BaseReference, "Operations", anInfo.Reference);
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }


        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Linking comes before copying, so if CopyOperation throws, the new operation
                // stays attached to the base object and the error goes to ErrorState.
                Cntx.AddRelation(anObject.BaseReference, "Operations", anInfo.Reference);
                var sof = SolutionFactory.CreateBusinessFunctionManager(Cntx);
                sof.CopyOperation(aSrcRef, anInfo.Reference);
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string actionKey = anInfo.Name;
       // Every action, whatever its name, is handled by the base class.
       base.OnExecuteAction(anObject, anInfo);
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }
    }
}
