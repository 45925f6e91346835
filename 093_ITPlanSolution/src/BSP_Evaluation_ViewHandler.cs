/*
 * Fills two controls of an evaluation view: a list of object states and a list of evaluation
 * types, each preselected from the view's context object. When no evaluation types are saved yet,
 * that handler also stores a default selection in the context.
 */
namespace ITPlanSolution;

using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

[AlfaClass("ViewHandler")]
public class BSP_Evaluation_ViewHandler : AlfaExecutable
{
    public BSP_Evaluation_ViewHandler()
    {
    }

    [AlfaMethod("ViewHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {

    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {

            AlfaStrArray names = ObjectStateManager.GetStateNames(Cntx);
            AlfaDataSet dataSet = null;
            // A ComboBox gets the data set built with the third flag set to true; other control
            // types get it with all three flags false.
            if (aCtrl.ControlDef.Type == "ComboBox")
                dataSet = Cntx.CreateStringDataSet(names, false, true, false);
            else
                dataSet = Cntx.CreateStringDataSet(names, false, false, false);

            CommonUtil.TranslateMMDataSet(dataSet);

            // An empty or missing state leaves nothing selected.
            string state = Cntx.GetStrValue(aView.ContextReference, "ObjectState", false);
            if (!string.IsNullOrEmpty(state))
                dataSet.Select(state, true);

            aCtrl.DataSet = dataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetEvaluationTypes(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            EvaluationManager evalMan = new EvaluationManager(Cntx);
            AlfaDataSet dataSet = evalMan.GetAvaliableEvaluationTypes("BusinessSupport");
            if (AlfaDataSet.IsNullOrEmpty(dataSet))
                return;

            // Profile filtering runs on a copy, not on the data set returned by the manager.
            AlfaDataSet clonedDataSet = Cntx.CreateDataSet();
            clonedDataSet.CopyFrom(dataSet);
            evalMan.FilterEvaluationTypesByUserProfiles(clonedDataSet);

            if (AlfaDataSet.IsNullOrEmpty(clonedDataSet))
                return;

            AlfaRefArray evalTypes = Cntx.GetRefArrayValue(aView.ContextReference, "EvaluationTypes");
            // With no saved types, every remaining type is selected and its references are saved,
            // so later calls restore that stored selection.
            if (evalTypes.Count > 0)
            {
                for (int i = 0; i < evalTypes.Count; ++i)
                    clonedDataSet.Select(evalTypes[i], true);
            }
            else
            {
                clonedDataSet.SelectAll(true);
                Cntx.PutValue(aView.ContextReference, "EvaluationTypes", clonedDataSet.GetRowsReferences());
            }

            aCtrl.DataSet = clonedDataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }
    
}
