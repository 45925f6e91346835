/*
 * This handler overrides InitHeader to build the header of one evaluation step. It publishes the
 * Object and Aspect references as the CMPL_EvalObject and CMPL_EvalControl global variables. It
 * takes the step list from CMPL_Steps and writes the step caption and description into inherited
 * fields. Any exception is swallowed, so a failure part-way leaves the header fields as far as
 * they had been set.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class CMPL_UpdateControlObjectsEvalEditor : CMPL_UpdateObjectControlsEvalEditor
  {
    protected override void InitHeader(IAlfaView aView)
    {
      try
      {
        AlfaReference oRef = Cntx.GetRefValue(aView.BaseReference, "Object");
        string oType = GetObjectImage(oRef);

        ComplianceManager.AddGlobalVar(Cntx, "CMPL_EvalObject", oRef);

        string clsName = Cntx.GetClassName(oRef);

        steps = (AlfaRefArray)
                    ComplianceManager.GetGlobalVar(Cntx, "CMPL_Steps");

        AlfaReference attrRef = Cntx.GetRefValue(aView.BaseReference, "Aspect");
        baseObjectImage = GetObjectImage(attrRef);

        ComplianceManager.AddGlobalVar(Cntx, "CMPL_EvalControl", attrRef);
        clsName = CommonUtil.GetClassTrCaption(Cntx, clsName);
        // The index is one-based. For example, if the object is the third of five steps, IndexOf
        // gives 2 and the caption reads "Class 3 of 5 : 'image'".
        int index = steps.IndexOf(oRef) + 1;

        stepInfo = String.Format(SolTr.Translate("{0} {1} of {2} : '{3}'"),
                      clsName, index, steps.Count, oType);
        stepDescription = Cntx.GetStrValue(oRef, "Description");


      }
      catch { }

    }
  }
}
