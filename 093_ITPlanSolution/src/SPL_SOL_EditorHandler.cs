/*
 * Editor for a solution's standard platform. It offers the project's as-is ICT objects for
 * selection and, when a new instance is confirmed, copies content from its Base platform. Copying
 * runs only after the base artifact handler has finished its exit work without error.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SPL_SOL_EditorHandler : ArtifactEditorHandler
    {
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetICTObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference icTObjRef = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
                AlfaReference projRef = Cntx.GetRefValue(aView.BaseReference, "Project");
                // The current ICTObject is added to the list so that it stays selectable even when
                // it is not an as-is object of the project.
                AlfaRefArray ictObjects = ArchitecturePlanManager.GetAsIsICTObjects(Cntx, projRef);
                if (!icTObjRef.IsEmpty)
                {
                    ictObjects.Adjoin(icTObjRef);
                }
                AlfaDataSet ds = Cntx.GetDataSet(ictObjects, "Name", "Name");
                // A blank row at the top allows no selection.
                ds.InsertRow(0);
                ds.Select(icTObjRef);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // On cancel, neither the base exit logic nor the copy runs.
            if (!bRes)
            {
                return;
            }
            base.OnExitView(aView, bRes);
            // If the base exit logic reports an error, nothing is copied.
            if (aView.ErrorState.IsError)
            {
                return;
            }

            try
            {
                if (Cntx.IsInstanceNew(aView.BaseReference))
                {
                    AlfaReference baseRef = Cntx.GetRefValue(aView.BaseReference, "Base");
                    bool deleted = Cntx.GetBoolValue(aView.BaseReference, "Deleted");
                    if (!baseRef.IsEmpty && !deleted)
                    {
                        // The Updating flag chooses the updating copy; otherwise a plain copy is
                        // made. Deleted instances, or instances without a Base, get no copy.
                        if (Cntx.GetBoolValue(aView.BaseReference, "Updating"))
                        {
                            ArchitecturePlanManager.CopyUpdatingStandardPlatform(Cntx, baseRef, aView.BaseReference);
                        }
                        else
                        {
                            ArchitecturePlanManager.CopyStandardPlatform(Cntx, baseRef, aView.BaseReference);
                        }
                    }               
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
