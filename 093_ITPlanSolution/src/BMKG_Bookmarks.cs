/*
 * Shows the bookmarks of a group as a single-column matrix and keeps their stored order in step
 * with user actions. OnGetData loads the bookmarks and caches their references in orderedRefs.
 * Adding, detaching and moving change that list and write it back with
 * BookmarkGroupManager.UpdateBookmarksOrder, so they rely on OnGetData having filled it on the
 * same instance.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BMKG_Bookmarks : AlfaExecutable
    {
        private AlfaRefArray orderedRefs = new AlfaRefArray();
        #region Matrix1 specific
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaMatrix anObject)
        {
            try
            {
                AlfaDataSet dsBookmarks = BookmarkGroupManager.GetBookmarksDataSet(Cntx, anObject.BaseReference, "NAME");
                this.orderedRefs = dsBookmarks.GetRowsReferences();
                // The matrix has one column, a header at row 0 and one row per bookmark. Bookmark
                // i is placed at row i + 1 and labelled with its 1-based position.
                anObject.MatrixSize = new System.Drawing.Size(1, this.orderedRefs.Count + 1);
                anObject.CreateItem(0, 0, SolTr.Translate("Name")).BColor = System.Drawing.Color.Gainsboro;
                for (int i = 0; i < dsBookmarks.Count; i++)
                {
                    string sName = dsBookmarks.GetString(i, "NAME");
                    sName = (i + 1).ToString() + ". " + sName;
                    AlfaRefImage refImg = new AlfaRefImage(dsBookmarks[i].Reference, sName);
                    AlfaMatrixItem item = anObject.CreateItem(i + 1, 0, refImg);
                    item.CanDrag = true;
                    item.BColor = System.Drawing.Color.White;
                }
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (orderedRefs.Contains(anInfo.Reference))
                {
                    // attaching same instance double should not be possible
                    return;
                }
                // The new reference is appended at the end of the order, which is saved before the
                // relation is added.
                orderedRefs.Add(anInfo.Reference);
                BookmarkGroupManager.UpdateBookmarksOrder(Cntx, anObject.BaseReference, orderedRefs);
                Cntx.AddRelation(anObject.BaseReference, "Bookmarks", anInfo.Reference);
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The reference is taken out of the order, which is saved before the relation is
                // removed.
                orderedRefs.Remove(anInfo.Reference);
                BookmarkGroupManager.UpdateBookmarksOrder(Cntx, anObject.BaseReference, orderedRefs);
                Cntx.RemoveRelation(anObject.BaseReference, "Bookmarks", anInfo.Reference);
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
        public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Reference.IsEmpty)
                {
                    return;
                }
                // Dragging the header row, or dropping back on the same row, does nothing.
                if (anInfo.Row == 0)
                {
                    return;
                }
                AlfaActionDropInfo dropInfo = (AlfaActionDropInfo)anInfo.Argument;
                if (anInfo.Row == dropInfo.Row)
                {
                    return;
                }
                // Matrix rows sit one above list indexes, and a drop on the header clamps to index
                // 0. With A,B,C,D, dragging A (row 1) to row 3 gives index 2; after A is removed,
                // inserting at 2 yields B,C,A,D. A drop on row 4 gives index 3, which is past the
                // shortened list, so A is appended instead.
                int iDropIndex = dropInfo.Row - 1;
                if (iDropIndex < 0)
                {
                    iDropIndex = 0;
                }
                // Remove current ref from ordering
                orderedRefs.Remove(anInfo.Reference);
                if (iDropIndex < this.orderedRefs.Count)
                {
                    // Insert current reference at the dropped index
                    this.orderedRefs.Insert(iDropIndex, anInfo.Reference);
                }
                else
                {
                    orderedRefs.Add(anInfo.Reference);
                }
                BookmarkGroupManager.UpdateBookmarksOrder(Cntx, anObject.BaseReference, this.orderedRefs);
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        #endregion
    }
}
