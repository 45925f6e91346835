/*
 * Lets the user reorder bookmarks by drag and drop and stores the result as POSITION values.
 * OnEnterView takes the dataset from the view's "BookMarkDataSet" global, OnGetData binds that
 * same dataset to the presentation, OnMoveItem moves rows within it, and a confirmed exit writes
 * each row's index back to its instance. All the handlers share the ds field, so OnEnterView must
 * run before the others.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BMK_Sort_EditorHandler : AlfaExecutable
    {
        protected AlfaDataSet ds;
        public BMK_Sort_EditorHandler()
        {
        }

        #region EditorHandler

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // A global of another type makes the cast throw, and the exception is recorded on
                // the view.
                ds = (AlfaDataSet)aView.Globals["BookMarkDataSet"];
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.MultiSelect = false;
                anObject.ObjectDef.HasCaptionBar = true;
                anObject.CaptionBarString = SolTr.Translate("Use drag-and-drop to reorder the objects.");
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
                anObject.CaptionBarString = ex.Message;
            }
        }


        [AlfaMethod("EditorHandler", "OnMoveItem")]
        public void OnMoveItem(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The drop info's Row is the target row and anInfo.Row is the dragged row; a drop
                // onto the same row changes nothing.
                AlfaActionDropInfo info = (AlfaActionDropInfo)anInfo.Argument;
                if (info.Row == anInfo.Row)
                    return;

                if (AlfaDataSet.IsNullOrEmpty(ds))
                    return;

                int DragOverRow = info.Row;
                int DraggedRow = anInfo.Row;

                anObject.RunTimeSettings.Clear();
                // The row is kept before removal so it can be reinserted. For example, dragging
                // row 0 onto row 2 of [A,B,C,D] first gives [B,C,D] and then [B,C,A,D].
                AlfaDataSetRow DraggedBookmarkRow = ds[DraggedRow];

                ds.Rows.RemoveAt(DraggedRow);
                ds.Rows.Insert(DragOverRow, DraggedBookmarkRow);


                // Moves the selection to the row at its new place.
                ds.ClearSelect();
                ds.Select(DragOverRow, true);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            try
            {
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    return;

                // The class name is taken from the first row and used for every update, so all
                // rows are treated as one class.
                string className = Cntx.GetClassName(ds[0].Reference);
                for (int i = 0; i < ds.Count; ++i)
                {
                    // Each row gets POSITION equal to its current index; for example, [B,C,A,D]
                    // stores B=0, C=1, A=2 and D=3.
                    AlfaObjectUpdateSql SortOrderSql = new AlfaObjectUpdateSql(className, ds[i].Reference);
                    SortOrderSql.Update = "POSITION = " + i.ToString();

                    Cntx.ModelSource.ExecuteCommandSqlDirect(SortOrderSql, true);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion
    }
}
