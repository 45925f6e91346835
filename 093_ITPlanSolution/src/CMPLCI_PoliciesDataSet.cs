/*
 * Reuses the policies view of CMPLC_PoliciesDataSet for control set instances, overriding only
 * Init: the owner is read from "CSInstance" and editability from the
 * "ComplianceControlSetInstance" release status definition.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class CMPLCI_PoliciesDataSet : CMPLC_PoliciesDataSet
  {
    AlfaReleaseStatusDef statusDef;
    
    public CMPLCI_PoliciesDataSet()
    {
    }
    
    protected override void Init(AlfaPresentationDataSet anObject)
    {
      cmplMan = SolutionFactory.CreateComplianceManager(Cntx);
      policyOwner = Cntx.GetRefValue(anObject.BaseReference, "CSInstance");
      allPolicies = new CompliancePolicies();
      allPolicies.Read(Cntx, policyOwner);

      statusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("ComplianceControlSetInstance");
      string strStatus = Cntx.GetStrValue(policyOwner, "Status", false);
      AlfaStrArray saStatus = new AlfaStrArray(statusDef.EditableStatusSet, ',');
      // An owner with no status stays editable.
      bReadOnly = strStatus != "" && !saStatus.Contains(strStatus);
    }
  }

}
