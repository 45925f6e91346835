/*
 * Shows the compliance policies of a control set with each policy's adjustment flags for the
 * current object. Init loads the manager, policy owner, all policies and the read-only state once.
 * OnGetData rereads the adjustment and the InheritPolicies flag on every call, updates the buttons
 * and builds a four-column table. OnExecuteAction either opens the adjustment editor, passing
 * adjustment and policies as globals, or resets the adjustment. Subclasses override Init to change
 * where the owner and status definition come from.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{

  [AlfaClass("PresentationObjectHandler")]
  public class CMPLC_PoliciesDataSet : AlfaExecutable
  {
    protected ComplianceManager cmplMan;
    protected CompliancePolicies allPolicies;
    protected CompliancePolicyAdjustment adjust;
    protected bool bReadOnly;
    protected bool bInheritPolicies;
    /// <summary>
    /// Stays Empty until Init reads the owner from the base object.
    /// </summary>
    protected AlfaReference policyOwner = AlfaReference.Empty;

    public CMPLC_PoliciesDataSet()
    {
    }
    
    protected virtual void Init(AlfaPresentationDataSet anObject)
    {
      cmplMan = SolutionFactory.CreateComplianceManager(Cntx);
      policyOwner = Cntx.GetRefValue(anObject.BaseReference, "ControlSet");
      allPolicies = new CompliancePolicies();
      allPolicies.Read(Cntx, policyOwner);
      
      AlfaReleaseStatusDef statusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("ComplianceControlSet");
      string strStatus = Cntx.GetStrValue(policyOwner, "Status", false);
      AlfaStrArray saStatus = new AlfaStrArray(statusDef.EditableStatusSet, ',');
      // Read-only only when the owner has a status outside the comma-separated editable set; an
      // empty status stays editable.
      bReadOnly = strStatus != "" && !saStatus.Contains(strStatus);
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public virtual void OnGetData(AlfaPresentationDataSet anObject)
    {
      try {

        // Init runs only on the first call; later calls reuse the loaded policies and read-only
        // state.
        if (cmplMan == null)
          Init(anObject);
        bInheritPolicies = Cntx.GetBoolValue(anObject.BaseReference, "InheritPolicies");
        adjust = cmplMan.GetPolicyAdjustment(anObject.BaseReference, allPolicies.References);
        // Must follow the InheritPolicies read, because the Reset button state depends on it.
        EnableButtons(anObject);

        ((PageableDataSetBasedPO)anObject).DataSet = null;
        AlfaDataSet ds = Cntx.CreateDataSet("","");
        ds.AddColumn("BaseUse", AlfaValueType.Boolean, false);
        ds.AddColumn("Update", AlfaValueType.Boolean, false);
        ds.AddColumn("Name", AlfaValueType.String, false);
        ds.AddColumn("Class", AlfaValueType.String, false);

        ds.Info = new AlfaDataSetInfo();
        ds.Info.CreateColInfo(SolTr.Translate("Base Use"), ds.Columns.IndexOf("BaseUse"), 30, true);
        ds.Info.CreateColInfo(SolTr.Translate("Update"), ds.Columns.IndexOf("Update"), 30, true);
        ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.Columns.IndexOf("Name"), 100, true);
        ds.Info.CreateColInfo(SolTr.Translate("Class"), ds.Columns.IndexOf("Class"), 100, true);

        for (int i = 0; i < allPolicies.Count; i++)
        {
          CompliancePolicy policy = allPolicies[i];
          CompliancePolicyAdjustEntry entry = adjust.FindByPolicy(policy.Reference);
          // Policies with no adjustment entry are left out of the table.
          if (entry != null)
          {
            AlfaDataSetRow row = ds.AddEmptyRow();
            row.Reference = policy.Reference;
            row.Values[ds.Columns.IndexOf("BaseUse")].Set(entry.BaseUse);
            row.Values[ds.Columns.IndexOf("Update")].Set(entry.Update);
            row.Values[ds.Columns.IndexOf("Name")].Set(policy.Name);
            row.Values[ds.Columns.IndexOf("Class")].Set(policy.ClassName);
          }
        }
        ((PageableDataSetBasedPO)anObject).DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e);            
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try {
        switch (anInfo.Name)
        {
          case "Edit":
            // The editor view reads these globals, so both must be stored before the navigation.
            ComplianceManager.AddGlobalVar(Cntx, "PolicyAdjustment",  adjust);
            ComplianceManager.AddGlobalVar(Cntx, "AllPolicies", allPolicies);
            // The editor opens on the same base object whose policies are listed here.
            anInfo.Reference = anObject.BaseReference;
            anInfo.NextOperation = ButtonOperation.Navigate;
            anInfo.View = "CMPLC_PolicyAdjustmentEditor";
          break;
          case "Reset":
            cmplMan.ResetPolicyAdjustment(anObject.BaseReference);
            // Refresh runs OnGetData again, which rereads the reset adjustment.
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Message = SolTr.Translate("Policies will be inherited.");
          break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e);            
      }
    }

    /// <summary>
    /// Edit is disabled when read-only; Reset also when policies are already inherited. Buttons
    /// missing from the view are ignored.
    /// </summary>
    protected void EnableButtons(AlfaPresentationObject anObject)
    {
      AlfaButton btn = anObject.FindButtonByName("Edit");
      if (btn != null)
        btn.Enabled = !bReadOnly;
      btn = anObject.FindButtonByName("Reset");
      if (btn != null)
        btn.Enabled = !bReadOnly && !bInheritPolicies;
    }
  }

}
