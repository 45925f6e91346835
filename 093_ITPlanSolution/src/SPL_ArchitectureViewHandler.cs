/*
 * Supplies two lists for an architecture view: the lifecycle statuses defined for the Component
 * class and the component catalogs. Each list has the choice stored in the view's context
 * selected.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class SPL_ArchitectureViewHandler : AlfaExecutable
    {
        public SPL_ArchitectureViewHandler() { }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {

        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetComponentStatuses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The stored status is read first. It is selected only after the names are
                // translated and the data set is handed to the control.
                string selStatus = Cntx.GetStrValue(aView.ContextReference, "Status", false);
                AlfaStrArray arr = ObjectLifeCycleManager.GetClassLifeCycle(Cntx, "Component").GetStatusNames();
                AlfaDataSet ds = Cntx.CreateStringDataSet(arr, true, true, false);
                CommonUtil.TranslateMMDataSet(ds);
                aCtrl.DataSet = ds;
                ds.Select(selStatus, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetCatalogs(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaSql sql = new AlfaSql("ComponentCatalog", "Name", "Name");
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // An extra row is inserted at index 0, ahead of the catalogs. Selection happens
                // only when a CatalogRef is stored in the context; otherwise no row is explicitly
                // selected.
                ds.InsertRow(0);
                aCtrl.DataSet = ds;
                AlfaReference selRef = Cntx.GetRefValue(aView.ContextReference, "CatalogRef");
                if (!selRef.IsEmpty)
                {
                    ds.Select(selRef, true);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
