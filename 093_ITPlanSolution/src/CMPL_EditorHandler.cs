/*
 * For a compliance control, this handler records IndicatorType on entry, after the base handler
 * has run. On a confirmed exit, once the base exit is done, it calls ChangeControlSetIndicatorType
 * if the value differs from the one recorded. The indicator type control lists the types available
 * for ComplianceControl and preselects the current one. When none is set, it selects the first
 * type and stores it as a relation at once.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class CMPL_EditorHandler : ArtifactEditorHandler
  {
    private EvaluationManager evalMan;
    private ComplianceManager cmplMan;
    /// <summary>
    /// Holds the IndicatorType read at entry. It is compared on exit and used to preselect the
    /// control.
    /// </summary>
    private AlfaReference indType = AlfaReference.Empty;

    public EvaluationManager EvaluationMan
    {
      get
      {
        if (evalMan == null)
        {
          evalMan = new EvaluationManager(Cntx);
          evalMan.ManagerCompliance = true;
        }
        return evalMan;
      }
    }
    public ComplianceManager ComplianceMan
    {
      get
      {
        if (cmplMan == null) cmplMan = new ComplianceManager(Cntx);
        return cmplMan;
      }
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView)
    {
      try
      {
        base.OnEnterView(aView);

        indType = Cntx.GetRefValue(aView.BaseReference, "IndicatorType");
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }
    
    [AlfaMethod("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes)
    {
      if (!bRes) return;

      try
      {
        base.OnExitView(aView, bRes);

        AlfaReference newIndType = Cntx.GetRefValue(aView.BaseReference, "IndicatorType");
        // Example: entry recorded type A and the user picked B. A and B are not equal, so the
        // control set is switched to B. Picking A again changes nothing.
        if (! indType.Equals(newIndType))
          ComplianceMan.ChangeControlSetIndicatorType(aView.BaseReference, newIndType);
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetIndicatorTypes(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaDataSet ds = EvaluationMan.GetAvaliableIndicatorTypes(
                               "ComplianceControl", null);

        for (int i = 0; i < ds.Count; i++)
          if (ds[i].Reference.Equals(indType))
            ds.Select(i, true);

        // With no type set, the first available type is both selected and written to the object,
        // so IndicatorType is not empty once the list has rows.
        if (indType.IsEmpty && ds.Count > 0)
          {
            ds.Select(0, true);
            Cntx.AddRelation(aView.BaseReference, "IndicatorType", ds[0].Reference);
          }
        aCtrl.DataSet = ds;
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }
  }

}
