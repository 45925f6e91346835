/*
 * Fills a control with the business services that share the view object's FunctionID and whose
 * ObjectID starts with the Application class id. They are listed by the owning object's name and
 * version, with those in the object's ConsumedServices preselected.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BusinessServiceForProcess : GeneralEditorHandler
    {
        public BusinessServiceForProcess() { }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAppServices(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                String functionId = Cntx.GetStrValue(aView.BaseReference, "FunctionID");
                int appClassId = Cntx.GetClassId("Application");

                var sql = new AlfaSql("BusinessService", "Name,FunctionID", "");
                // Single quotes in FunctionID are doubled; with an Application class id of 12 the
                // second condition reads ObjectID like '12-%'.
                sql.Where = "(AND FunctionID = '" + functionId?.Replace("'", "''") + "' ObjectID like '" + appClassId + "-%')";

                AlfaDataSet busServices = Cntx.GetDataSet(sql);
                // Only a non-empty result is re-read by reference to show the owning object's name
                // and version.
                if (busServices.Count > 0)
                {
                    var bsObjRefs = busServices.GetRowsReferences();
                    busServices = Cntx.GetDataSet(bsObjRefs, "Object.Name,Object.Version", "Object.Name,Object.Version");
                }

                AlfaRefArray consumedServicesRef = Cntx.GetRefArrayValue(aView.BaseReference, "ConsumedServices");
                for (int i = 0; i < consumedServicesRef.Count; ++i)
                {
                    busServices.Select(consumedServicesRef[i], true);
                }
                aCtrl.DataSet = busServices;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
