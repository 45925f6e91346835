/*
 * Manages the measure types linked to an object through its MeasureTypes relation. OnGetData
 * queries the linked VMMeasureType rows with their category name and sets captioned columns. The
 * add and create handlers add relation entries. Detaching removes the relation and deletes the
 * VMMeasure rows recorded for that object and type. Each handler records its errors on the
 * object's ErrorState.
 */
using System;
using System.Linq;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen;
using ZendeLin;
using ITPlanSolution;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class VMOBJ_MeasureTypes : AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // The data set is cleared before this read. An object with no linked types, or a
                // query that throws, therefore leaves the page empty instead of showing earlier
                // rows.
                AlfaRefArray mts = Cntx.GetRefArrayValue(
                    anObject.BaseReference, "MeasureTypes");

                if (mts.Count == 0)
                    return;

                AlfaSql sql = new AlfaSql("VMMeasureType", 
                    "VMMeasureType.Name," +
                    "VMMeasureType.Unit," +
                    "VMMeasureType.Description," +
                    "VMMeasureCategory.Name.", 
                    "VMMeasureType.Name");

                // The left join keeps measure types that have no category, whose category column
                // is then empty. The Where clause limits rows to the linked references.
                sql.Join = "LEFTJOIN VMMeasureCategory ON " +
                    "VMMeasureType.Category = " +
                    "VMMeasureCategory.REFSTR";

                sql.Where = "VMMeasureType.REFSTR IN " + mts.ToString_AQL();
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo();

                // Create nice captions for columns (full paths may be long)
                ds.Info.CreateColInfo(SolTr.Translate("Measure Type"),
                    ds.GetColIndex("VMMeasureType.Name"), 40);
                ds.Info.CreateColInfo(SolTr.Translate("Unit"),
                    ds.GetColIndex("VMMeasureType.Unit"), 20);
                ds.Info.CreateColInfo(SolTr.Translate("Description"),
                    ds.GetColIndex("VMMeasureType.Description"), 40);
                ds.Info.CreateColInfo(SolTr.Translate("Category"),
                    ds.GetColIndex("VMMeasureCategory.Name"), 20);

                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the Add action is handled. cs is updated as each reference is added, so a
                // reference that is already linked, or repeated within the same RefBlock, gets
                // only one relation.
                if (anInfo.Name == "Add")
                {
                    AlfaRefArray cs = Cntx.GetRefArrayValue(
                        anObject.BaseReference, "MeasureTypes");

                    for (int i = 0; i < anInfo.RefBlock.Count; i++)
                    {
                        if (!cs.Contains(anInfo.RefBlock[i]))
                        {
                        cs.Add(anInfo.RefBlock[i]);
                        Cntx.AddRelation(
                            anObject.BaseReference, "MeasureTypes", anInfo.RefBlock[i]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A newly created measure type is linked without a duplicate check, and only for
                // the CreateMeasureType action.
                if (anInfo.Name == "CreateMeasureType")
                {
                    Cntx.AddRelation(
                        anObject.BaseReference, "MeasureTypes", anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The relation is removed first. Then a prefix-notation AND filter deletes every
                // VMMeasure row whose MeasureType and Object match the detached type and this
                // object.
                Cntx.RemoveRelation(
                    anObject.BaseReference, "MeasureTypes", anInfo.Reference);

                AlfaDeleteSql sql = new AlfaDeleteSql("VMMeasure");
                sql.Where = "(AND MeasureType = " + anInfo.Reference.ToSqlString() +
                    " Object = " + anObject.BaseReference.ToSqlString() + ")";

                Cntx.ModelSource.ExecuteCommandSql(sql);
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }
    }
}
