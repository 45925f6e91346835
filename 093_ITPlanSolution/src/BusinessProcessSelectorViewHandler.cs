/*
 * Lists process models by name for a selector control and preselects the first.
 */
namespace ITPlanSolution;

using AlfaCore;
using PrideRen;
using System;

[AlfaClass("ViewHandler")]
public class BusinessProcessSelectorViewHandler : AlfaExecutable
{
    public BusinessProcessSelectorViewHandler()
    {
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetModels(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            AlfaSql processModelsSql = new AlfaSql("BusinessProcessModel", "Name", "Name");
            AlfaDataSet processModelsDataSet = Cntx.GetDataSet(processModelsSql);

            // With at least one model, the first row is selected and added to the context's Model
            // relation, so the control and the context start out the same; with none, the context
            // is left as it is.
            if (processModelsDataSet.Count > 0)
            {
                processModelsDataSet.Select(0, true);
                Cntx.AddRelation(aView.ContextReference, "Model", processModelsDataSet[0].Reference);
            }

            aCtrl.DataSet = processModelsDataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }
}
