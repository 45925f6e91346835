/*
 * Drives two linked controls through the BusinessProcessModel value in the view context: one lists
 * all business process models by name with the stored model selected, the other shows the process
 * tree of that stored model.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class AppViaProcessSelectorViewHandler : AlfaExecutable
    {
        public AppViaProcessSelectorViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetBusinessModels(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaSql objSpec = new AlfaSql("BusinessProcessModel",
                    "Name",
                    "Name");

                aCtrl.DataSet = Cntx.GetDataSet(objSpec);

                AlfaReference modelRef = Cntx.GetRefValue(aView.ContextReference, 
                    "BusinessProcessModel");
                aCtrl.DataSet.Select(modelRef, true);

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetBusinessProcesses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference modelRef = Cntx.GetRefValue(aView.ContextReference, "BusinessProcessModel");
                AlfaSql objSpec = new AlfaSql("BusinessProcess",
                    "LevelIDNum,LevelID,Name",
                    "LevelIDNum");
                // Only top-level processes qualify: those whose Model contains the stored model
                // and whose BelongsTo is empty. The stored reference is written into the condition
                // text as a quoted value.
                objSpec.Where = "(AND Model Contains '" + modelRef + "' BelongsTo IS NULL)";
                AlfaRefArray objRef = Cntx.GetDataSet(objSpec).GetRowsReferences();

                // The top-level references are the roots handed to CommonUtil.CreateTreeDataSet
                // together with the BusinessProcess class, the ConsistsOf relation, the
                // LevelID,Name columns and the LevelIDNum column.
                aCtrl.DataSet = CommonUtil.CreateTreeDataSet
                    (Cntx, "BusinessProcess", "ConsistsOf", "LevelID,Name",
                    "LevelIDNum", objRef);
            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

    }
} //namespace
