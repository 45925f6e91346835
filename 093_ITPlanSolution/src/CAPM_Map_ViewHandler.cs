/*
 * Handles a capability map view. It hides the aspect control when the map has no aspects, and
 * fills the aspect, evaluation type, evaluation group and indicator flag controls. Each handler
 * checks the choice saved on the view's context object against the current list. The handlers are
 * virtual, and the summary view handler overrides the aspect list.
 */
namespace ITPlanSolution;

using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

[AlfaClass("ViewHandler")]
public class CAPM_Map_ViewHandler : AlfaExecutable
{
    public CAPM_Map_ViewHandler()
    {
    }

    [AlfaMethod("ViewHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {
        try
        {
            AlfaSql sql = new AlfaSql("CapabilityAspect", "Name");
            sql.Where = "CapabilityMap CONTAINS" + aView.BaseReference.ToSqlString();
            AlfaDataSet dataSet = Cntx.GetDataSet(sql);
            // When no aspect is linked to the map, the saved aspect is cleared and any control
            // bound to the Aspect property is hidden.
            if (dataSet == null || dataSet.Count == 0)
            {
                //Reset Aspect
                Cntx.ClearValue(aView.ContextReference, "Aspect");
                IAlfaControl ctrl = aView.FindControlByProperty("Aspect");
                if (ctrl != null)
                    ctrl.Visible = false;
            }

        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public virtual void OnGetAspects(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            ((AlfaControl)aCtrl).ClearData();

            // The control was cleared just above, so each early return leaves it empty rather than
            // stale.
            AlfaSql sql = new AlfaSql("CapabilityAspect", "Name");
            sql.Where = "CapabilityMap CONTAINS" + aView.BaseReference.ToSqlString();
            AlfaDataSet dataSet = Cntx.GetDataSet(sql);

            if (dataSet == null || dataSet.Count == 0)
            {
                Cntx.ClearValue(aView.ContextReference, "Aspect");
                return;
            }

            AlfaReference selectedAspect = Cntx.GetRefValue(aView.ContextReference, "Aspect");
            // A saved aspect that is missing or no longer listed is replaced by the first row, so
            // a map with aspects ends up with one selected.
            if (selectedAspect.IsEmpty || dataSet.Rows.IndexOf(selectedAspect) == -1)
            {
                Cntx.PutValue(aView.ContextReference, "Aspect", dataSet[0].Reference);
                dataSet.Select(0, true);
            }
            else
            {
                dataSet.Select(selectedAspect, true);
            }

            aCtrl.DataSet = dataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public virtual void OnGetEvaluationTypes(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            ((AlfaControl)aCtrl).ClearData();

            CapabilityEvaluationManager man = new CapabilityEvaluationManager(Cntx, aView.BaseReference);
            AlfaDataSet dataSet = man.GetAvaliableEvaluationTypes("Domain");
            if (dataSet == null || dataSet.Count == 0)
            {
                Cntx.ClearValue(aView.ContextReference, "EvaluationType");
                return;
            }

            // Unlike the aspect list, a saved type that is missing or unknown is cleared here
            // rather than replaced by a default.
            dataSet.InsertRow(0);
            AlfaReference eval = Cntx.GetRefValue(aView.ContextReference, "EvaluationType");
            if (eval.IsEmpty || dataSet.Rows.IndexOf(eval) == -1)
            {
                Cntx.ClearValue(aView.ContextReference, "EvaluationType");
            }
            else
            {
                dataSet.Select(eval, true);
            }

            aCtrl.DataSet = dataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public virtual void GetEvaluationGroups(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            ((AlfaControl)aCtrl).ClearData();

            AlfaRefArray refs = Cntx.GetRefArrayValue(aView.BaseReference, "EvaluationGroups");
            // Groups come from the map's own EvaluationGroups; a saved group not among them is
            // cleared, and no default is chosen.
            if (refs.Count == 0)
            {
                Cntx.ClearValue(aView.ContextReference, "EvaluationGroup");
                return;
            }

            AlfaDataSet dataSet = Cntx.GetDataSet(refs, "Name", "Name");
            AlfaReference selected = Cntx.GetRefValue(aView.ContextReference, "EvaluationGroup");
            if (!selected.IsEmpty && refs.Contains(selected))
            {
                dataSet.Select(selected, true);
            }
            else
            {
                Cntx.ClearValue(aView.ContextReference, "EvaluationGroup");
            }

            aCtrl.DataSet = dataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public virtual void GetIndicatorFlags(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            // Flag names come from the comma-separated Range of the control definition; the
            // translated titles Current, Plan and Difference are passed along with the data set to
            // TranslateStringDataSet.
            AlfaStrArray names = new AlfaStrArray(((AlfaControl)aCtrl).ControlDef.Range, ',');
            AlfaStrArray titles = new AlfaStrArray();
            titles.Add(SolTr.Translate("Current"));
            titles.Add(SolTr.Translate("Plan"));
            titles.Add(SolTr.Translate("Difference"));
            AlfaDataSet dataSet = Cntx.CreateStringDataSet(names, false, false, false);
            CommonUtil.TranslateStringDataSet(dataSet, titles);

            string selected = Cntx.GetStrValue(aView.ContextReference, "IndicatorFlag");
            // With no valid saved flag, Current is stored and row 0 is selected; the two agree
            // only if Range lists Current first.
            if (selected == "" || !names.Contains(selected))
            {
                Cntx.PutValue(aView.ContextReference, "IndicatorFlag", "Current");
                dataSet.Select(0, true);
            }
            else
                dataSet.Select(selected, true);

            aCtrl.DataSet = dataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }
}
