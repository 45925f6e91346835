/*
 * This editor handler works on an object that carries LevelID, BelongsTo, ControlSet and Classes
 * values. On entry it creates a LevelID when the stored one is empty. The class control offers the
 * classes of the BelongsTo parent or, when there is no parent, the classes of the ControlSet's
 * policies, with the object's own classes preselected. A confirmed, error-free exit updates the
 * level ID number.
 */
using System;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;
using ZendeLin;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class CMPLC_EditorHandler : AlfaExecutable
  {
    private EvaluationManager evalMan;
    private ComplianceManager cmplMan;
    /// <summary>
    /// Built on the first read and reused afterwards. ManagerCompliance is set before the first
    /// return.
    /// </summary>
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
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        // Only an exactly empty string triggers creation, so an existing LevelID is kept.
        if (Cntx.GetStrValue(aView.BaseReference, "LevelID") == "")
          CommonUtil.CreateLevelID(Cntx, aView.BaseReference);
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaStrArray selectedClasses = Cntx.GetStrArrayValue(aView.BaseReference, "Classes");
        AlfaStrArray availableClasses = new AlfaStrArray();

        AlfaReference cBelongsTo = Cntx.GetRefValue(aView.BaseReference, "BelongsTo");
        // When BelongsTo is empty, the ControlSet reference is read instead, and its policies are
        // loaded to supply the class list.
        if (!cBelongsTo.IsEmpty)
          availableClasses = Cntx.GetStrArrayValue(cBelongsTo, "Classes");
        else
        {
          cBelongsTo = Cntx.GetRefValue(aView.BaseReference, "ControlSet");
          CompliancePolicies policies = new CompliancePolicies();
          policies.Read(Cntx, cBelongsTo);
          availableClasses = policies.Classes;
        }

        // Each available class becomes one row, with the class string in column 0.
        AlfaDataSet ds = Cntx.CreateStringDataSet(availableClasses, false, false, false);
        for (int i = 0; i < ds.Count; i++)
        {
          string c = ds[i].GetString(0, true);
          // Rows whose class is already stored in the object's Classes are preselected.
          if (selectedClasses.Contains(c))
            ds.Select(i, true);
        }
        aCtrl.DataSet = ds;

      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // If an earlier step left the view in an error state, the level ID number is not updated,
      // even when the editor was confirmed.
      if (aView.ErrorState.IsError) return;
      if (! bRes) return;

      try
      {
        CommonUtil.UpdateLevelIDNum(Cntx, aView.BaseReference);
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }
  }
  
}
