/*
 * Shows the X or Y axis items of the ITMap held in the presentation object's globals as a
 * single-column list that can be reordered. The list is built once into the ds field, and later
 * OnGetData calls reuse it. OnDetachInstance and OnMoveItem change only that cached data set, and
 * they do nothing until OnGetData has filled it.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMAP_Axis : AlfaExecutable
    {
        private AlfaDataSet ds = null;

        public ITMAP_Axis()
        { 
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // On the first call ds is still null, so the view is cleared until the list is
                // built below.
                anObject.DataSet = ds;

                // Om vi redan har ett dataset behöver inte navigera i trädet.
                if (ds != null) return;

                ITMap map = (ITMap)anObject.Globals["ITMap"];

                if (map == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Solution Error: The global variable ITMap is undefined."));
                }

                ds = Cntx.CreateDataSet("", "");
                ds.Info = new AlfaDataSetInfo();
                ds.Info.AllowReorder = true;
                ds.Info.CreateColInfo(" " ,0);
                ds.AddColumn("Item", AlfaValueType.String, false);

                AlfaDataSet list = null;
                bool moveable = true;

                // Only "XAxis" picks the X list; any other control parameter, including an empty
                // one, picks the Y list.
                if (anObject.ControlParameters == "XAxis")
                {
                    list = map.XObjects;
                    moveable = map.IsXObjectMoveable();
                }
                else
                {
                    list = map.YObjects;
                    moveable = map.IsYObjectMoveable();
                }

                ds.Info.AllowReorder = moveable;

                // With no axis list the cached data set stays empty, and later calls reuse it
                // unchanged.
                if (list == null)
                {
                    anObject.DataSet = Cntx.CreateDataSet();
                    anObject.DataSet.CopyFrom(ds);
                    return;
                }

                for (int i = 0; i < list.Count; i++)
                {
                    ds.AddEmptyRow(list[i].Reference);
                    // Row i is the row just added, because ds starts with no rows.
                    ds.PutValue(i, "Item", list.GetRefImage(i, " ").Image);
                }

                anObject.DataSet = Cntx.CreateDataSet();
                anObject.DataSet.CopyFrom(ds);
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
                if (ds == null) return;

                ds.RemoveRow(anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
        public void OnMoveItem(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaActionDropInfo dropInfo = (AlfaActionDropInfo)anInfo.Argument;

                // Detekterar drag&drop inom samma listbox
                if (dropInfo.Row == anInfo.Row) return;

                if (ds == null || ds.Count == 0) return;

                int toRow = dropInfo.Row;
                int fromRow = anInfo.Row;

                // Avgör om vi behöver ändra i den undferliggande objektstrukturen.
                AlfaDataSetRow row = ds[fromRow];

                // The row is removed and then inserted at the target index: with A, B, C, moving
                // row 0 to row 2 gives B, C, then A.
                ds.Rows.RemoveAt(fromRow);
                ds.Rows.Insert(toRow, row);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
