/*
 * Lists the objects linked to the base object through the view's configured relation, using the
 * view's display and sort properties. It adds a Type column filled with each top-level row's class
 * caption and also sorts by it.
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
    public class RISKMTGT_ThreatsDataSet : ObjectRelationDataSet
    {
        public RISKMTGT_ThreatsDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);
                AlfaRefArray objects = Cntx.GetRefArrayValue(anObject.BaseReference, vx.Relation);

                AlfaDataSet ds = Cntx.GetDataSet(objects, vx.ShowProps, vx.SortProps);
                vx.CreateDataSetInfo(ds, null);

                // The same literal is used as the column name and as the sort key.
                String columnTitle = "<ClassCaption>";
                ds.AddColumn(columnTitle, AlfaValueType.String, false);
                ds.SortColumns.Add(columnTitle);
                int classColumn = ds.GetColIndex(columnTitle);

                ds.Info.CreateColInfo(SolTr.Translate("Type"), classColumn, 20);

                for (int i = 0; i < ds.Rows.Count; i++)
                {
                    // Only level-0 rows get a class caption; nested rows leave the Type cell
                    // empty.
                    if (ds.Rows[i].Level == 0)
                        ds.Rows[i].SetClassCaptionByRowRef(Cntx.ModelSource, classColumn);
                }

                (anObject as PageableDataSetBasedPO).DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
