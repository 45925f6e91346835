/*
 * Lets a view pick one of a deployment's existing devices and, when the view closes with a
 * positive result, replaces it with the instance chosen in the edtSearchNew control. The device
 * list built for the control is kept in a field, and OnExitView reads its selection, so the data
 * callback has to run before the exit handler.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class DPL_ReplaceDevice_EditorHandler : AlfaExecutable
    {
        public DPL_ReplaceDevice_EditorHandler() : base()
        {
        }

        private AlfaDataSet? dsOldDevices;
        private DeploymentManager? dm;

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOldDevices(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The manager is created on first use by whichever handler runs first and is then
                // shared by both.
                if (dm == null)
                {
                    dm = new DeploymentManager(Cntx);
                }

                aCtrl.ClearData();
                var aRefList = dm.GetAllDeploymentDevices(aView.BaseReference);
                dsOldDevices = Cntx.GetDataSet(aRefList, "Name,SerialNumber", "Name,SerialNumber");

                // Preselecting the first row means a device is already chosen even if the user
                // never touches the list.
                if (dsOldDevices.Count > 0)
                    dsOldDevices.Select(0, true);

                aCtrl.DataSet = dsOldDevices;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            try
            {
                if (dm == null)
                {
                    dm = new DeploymentManager(Cntx);
                }

                var edt = aView.FindControl("edtSearchNew");
                if (edt == null)
                    return;

                // Nothing is replaced unless the user picked a new device and an old one is still
                // selected.
                if (edt.RefImage.IsEmpty)
                    return;

                var selRef = dsOldDevices!.Selection;
                if (selRef.Count == 0)
                    return;

                dm.SubstituteDevice(aView.BaseReference, selRef[0], edt.RefImage.Reference);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
