/*
 * Handles a platform's editor. On entry it remembers the status and ICT object; it fills the
 * release-status combo from the statuses allowed for the object; and on a confirmed exit it
 * validates dates and the status change, writes the chosen catalog id and applies an ICT object
 * change.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class PlatformEditorHandler : AlfaExecutable
    {
        private string releaseStatus = "";
        private AlfaReference ictObject = AlfaReference.Empty;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Kept from entry so the status check at exit can compare against the status the
                // object had when opened.
                releaseStatus = Cntx.GetStrValue(aView.BaseReference, AttributeName.Status, false);
                ictObject = Cntx.GetRefValue(aView.BaseReference, AttributeName.ICTObject);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Cancelled);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetRelaseStatuses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray statuses = Cntx.ReleaseStatusManager.GetObjectStatusSet(aView.BaseReference);
                AlfaDataSet ds = Cntx.CreateStringDataSet(statuses, false, true, false); // all possible release statuses have a string value
                CommonUtil.TranslateMMDataSet(ds);
                string currStatus = Cntx.GetStrValue(aView.BaseReference, AttributeName.Status, false);
                // Dataset rows sit one position after the status list, so status index 2 selects
                // row 3; an unknown status leaves nothing selected.
                int currStatusIndex = statuses.IndexOf(currStatus);
                if (currStatusIndex >= 0)
                    ds.Select(currStatusIndex + 1, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Cancelled);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes) return; // nothing to do
            try
            {
                CommonUtil.CheckDates(Cntx, aView, AttributeName.StartDate, AttributeName.EndDate);
                if (Cntx.GetStrValue(aView.BaseReference, AttributeName.ObjectID) == "")   //nového layoutu bude mít ObjectID nastavené až v handleru OnAddObject
                    CommonUtil.CheckReleaseStatus(Cntx, aView.BaseReference, releaseStatus);
                // catalog
                try
                { 
                    AlfaReference catalogRef;
                    catalogRef = AlfaReference.Empty;
                    // The first selected catalog is stored as a string, and no selection clears
                    // CatalogID. Errors in this block are caught, so the ICT object step below
                    // still runs.
                    AlfaRefArray refs = aView.GetControlDataSet("cmbCatalog").Selection;
                    if (refs.Count != 0)
                        catalogRef = refs[0];
                    AlfaReference baseRef = aView.BaseReference;
                    AlfaInstance instObj = Cntx.GetInstanceForUpdate(baseRef);
                    if (!catalogRef.IsEmpty)
                        instObj.PutValue(AttributeName.CatalogID, catalogRef.ToString());
                    else
                        instObj.PutValue(AttributeName.CatalogID, "");
                }
                catch {}
                // Handle potential ICTObject changes
                AlfaReference newICTObject = Cntx.GetRefValue(aView.BaseReference, AttributeName.ICTObject);
                // ChangeICTObject runs only when the reference differs from the one read at entry.
                if (!ictObject.Equals(newICTObject))
                    ICTObjectVersionManager.ChangeICTObject(Cntx, aView.BaseReference, newICTObject);
            }
            catch (Exception e) 
            {
                aView.ErrorState.Set(e, AppError.Cancelled);
            }
        }
    }
}
