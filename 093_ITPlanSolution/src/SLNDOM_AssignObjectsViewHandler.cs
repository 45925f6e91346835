/*
 * Fills a control with the use case names held by a DomainPlanManager, which is created on first
 * use and kept for later calls on this handler. The use case stored in the view's context is
 * selected, or the first name when none is stored. The list is sorted after the selection and
 * before it is handed to the control.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class SLNDOM_AssignObjectsViewHandler : AlfaExecutable
    {
        protected DomainPlanManager manager;
        protected Hashtable useCases;

        public SLNDOM_AssignObjectsViewHandler() { }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetUseCases(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (manager == null)
                    manager = new DomainPlanManager(Cntx);
                useCases = manager.UseCases;
                AlfaStrArray arr = new AlfaStrArray(useCases.Keys);
                AlfaDataSet ds = Cntx.CreateStringDataSet(arr, true, false, false);
                string selUA = Cntx.GetStrValue(aView.ContextReference, "UseCase");
                if (selUA == "" && arr.Count > 0)
                {
                    selUA = arr[0];
                }
                ds.Select(selUA, true);
                ds.Sort();
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
