/*
 * Fills a control with the use case names of the BusinessProcessPlanManager taken from the view's
 * globals on first use and kept for later calls. The use case in the view's context is selected,
 * falling back to the first key. The names are not sorted, so they appear in the hashtable's key
 * order, which is unspecified.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class SLNPROC_AssignObjectsViewHandler : AlfaExecutable
    {
        protected BusinessProcessPlanManager manager;
        protected Hashtable useCases;

        public SLNPROC_AssignObjectsViewHandler() { }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetUseCases(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (manager == null)
                    manager = BusinessProcessPlanManager.GetFromGlobals(Cntx, aView.Globals);
                useCases = manager.UseCases;
                AlfaStrArray arr = new AlfaStrArray(useCases.Keys);
                AlfaDataSet ds = Cntx.CreateStringDataSet(arr, true, false, false);
                string selUA = Cntx.GetStrValue(aView.ContextReference, "UseCase");
                if (selUA == "" && arr.Count > 0)
                {
                    selUA = arr[0];
                }
                ds.Select(selUA, true);
                aCtrl.DataSet = ds;

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
