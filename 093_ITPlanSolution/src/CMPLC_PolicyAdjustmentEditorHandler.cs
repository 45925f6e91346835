/*
 * This handler shows a policy adjustment as a grid of check boxes and saves it. OnGetDataSet reads
 * the current adjustment and the full policy list from compliance global variables. It builds one
 * row for each policy that has an adjustment entry and keeps the resulting data set in the ds
 * field. On confirmation, OnExitView builds a fresh adjustment from that same ds, using each row's
 * reference and its two Boolean columns, and passes it to the compliance manager to save against
 * the edited object. OnGetDataSet must therefore run before a confirmed exit, because the exit
 * reads ds.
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
  public class CMPLC_PolicyAdjustmentEditorHandler : AlfaExecutable
  {
    protected EvaluationManager evalMan;
    protected ComplianceManager cmplMan;
    /// <summary>
    /// Filled by OnGetDataSet and read back by OnExitView. It carries the user's check box changes
    /// between the two calls.
    /// </summary>
    protected AlfaDataSet ds = null;
    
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
        // Created through SolutionFactory on first read and reused afterwards.
        if (cmplMan == null) cmplMan = SolutionFactory.CreateComplianceManager(Cntx);
        return cmplMan;
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetDataSet(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Both values are read from compliance global variables and cast to their types. A value
        // of a different type makes the cast throw, and the error is reported on the presentation
        // object.
        CompliancePolicyAdjustment adjustment = (CompliancePolicyAdjustment)ComplianceManager.GetGlobalVar(Cntx, "PolicyAdjustment");
        CompliancePolicies adjustedPolicies = (CompliancePolicies)ComplianceManager.GetGlobalVar(Cntx, "AllPolicies");
        
        // create a data set form adjusted policies
        this.ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("BaseUse", AlfaValueType.Boolean);
        ds.AddColumn("Update", AlfaValueType.Boolean);
        ds.AddColumn("Name", AlfaValueType.String);
        ds.AddColumn("Class", AlfaValueType.String);

        ds.Info = new AlfaDataSetInfo();
        // The two Boolean columns are 30 wide and the two text columns are 100 wide.
        ds.Info.CreateColInfo(SolTr.Translate("Base Use"), ds.Columns.IndexOf("BaseUse"), 30, false);
        ds.Info.CreateColInfo(SolTr.Translate("Update"), ds.Columns.IndexOf("Update"), 30, false);
        ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.Columns.IndexOf("Name"), 100, true);
        ds.Info.CreateColInfo(SolTr.Translate("Class"), ds.Columns.IndexOf("Class"), 100, true);

        for (int i = 0; i < adjustedPolicies.Count; i++)
        {
          CompliancePolicy policy = adjustedPolicies[i];
          // Policies without an entry in the adjustment get no row, so they are also left out of
          // the adjustment saved on exit.
          CompliancePolicyAdjustEntry entry = adjustment.FindByPolicy(policy.Reference);
          if (entry != null)
          {
            AlfaDataSetRow row = ds.AddEmptyRow();
            // The policy reference is stored on the row. OnExitView reads it back as entry.Policy.
            row.Reference = policy.Reference;
            row.Values[ds.Columns.IndexOf("BaseUse")].Set(entry.BaseUse);
            row.Values[ds.Columns.IndexOf("Update")].Set(entry.Update);
            row.Values[ds.Columns.IndexOf("Name")].Set(policy.Name);
            row.Values[ds.Columns.IndexOf("Class")].Set(policy.ClassName);
          }
        }

        anObject.DataSet = ds;
      }
      catch (Exception x)
      {
        anObject.ErrorState.Set(x, AppError.Error);
      }
    }
    
    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      if (! bRes) return;

      try
      {

        // ds reading
        CompliancePolicyAdjustment adjustment = new CompliancePolicyAdjustment();
        // One entry per grid row, in row order. Only BaseUse and Update are taken from the grid,
        // while Name and Class are display-only.
        for (int i = 0; i < ds.Count; i++)
        {
          CompliancePolicyAdjustEntry entry = new CompliancePolicyAdjustEntry();
          entry.Policy = ds[i].Reference;
          entry.BaseUse = ds.GetBool(i, "BaseUse");
          entry.Update = ds.GetBool(i, "Update");
          adjustment.Add(entry);
        }

        // save data
        ComplianceMan.SavePolicyAdjustment(aView.BaseReference, adjustment);

      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }
  }
  
}
