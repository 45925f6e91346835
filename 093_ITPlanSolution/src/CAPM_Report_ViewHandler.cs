/*
 * Prepares a report view: the context's Date defaults to today, and the object-state list leaves
 * out the retired state.
 */
namespace ITPlanSolution;

using QuanoLix;
using AlfaCore;
using PrideRen;
using System;


[AlfaClass("ViewHandler")]
public class CAPM_Report_ViewHandler : AlfaExecutable
{
    public CAPM_Report_ViewHandler()
    {
    }

    [AlfaMethod("ViewHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {
        try
        {
            // DateTime.MinValue counts as unset, so a date already chosen is kept when the view is
            // entered again.
            if (Cntx.GetDateTimeValue(aView.ContextReference, "Date") == DateTime.MinValue)
                Cntx.PutValue(aView.ContextReference, "Date", DateTime.Today);
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {

            AlfaStrArray names = ObjectStateManager.GetStateNames(Cntx);
            // The retired state name is removed before the list is built, so it cannot be chosen;
            // an empty saved ApplicationState selects nothing.
            names.Remove(ObjectStateManager.GetRetiredStateName(Cntx));
            AlfaDataSet dataSet = Cntx.CreateStringDataSet(names, false, true, false);

            CommonUtil.TranslateMMDataSet(dataSet);

            string state = Cntx.GetStrValue(aView.ContextReference, "ApplicationState", false);
            if (state != "")
                dataSet.Select(state, true);

            aCtrl.DataSet = dataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }
}
