/*
 * Shapes a project's object view when it is entered. After the base setup, it loads a
 * ProjectManager and the project instance. Baseline projects get read rights remembered.
 * Workspaces are then removed according to the manager's feature flags. Buttons and workspaces are
 * removed, or their captions and hints rewritten, according to the project's stereotype and the
 * stereotypes above and below it. The method stops early if the project or its stereotype cannot
 * be found.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;
using ObdaLix;
using MibeNor;

namespace ITPlanSolution
{
  [AlfaClass("ObjectViewHandler")]
  public class PRJ_ObjectView : ArtifactObjectView
  {
    public PRJ_ObjectView() : base()
    {
    }

    [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
    public override void OnEnter(AlfaObjectView anObjView)
    {
      base.OnEnter(anObjView);
      var mgr = new ProjectManager(Cntx);
      // Init runs before any ScenariosActive, BaselinesActive, SolutionsActive or stereotype
      // lookup on the manager.
      mgr.Init();
      var prj = Cntx.ModelSource.GetInstance(anObjView.BaseReference);
      // Without a project instance, the view keeps whatever the base OnEnter set up.
      if (prj == null)
        return;

      // Baseline projects get read access remembered for both the long-term and the short-term
      // rights.
      if (Cntx.GetStrValue(prj, "Type") == "Baseline")
      {
        Cntx.RightsManager.RememberLongTermRights(prj.Reference, AccessRights.Read);
        Cntx.RightsManager.RememberShortTermRights(prj.Reference, AccessRights.Read);
      }

      var solRef = Cntx.GetRefValue(prj, "SolutionOf");

      AlfaButton but = null;
      if (!mgr.ScenariosActive)
        anObjView.RemoveWorkspace("PRJ_WS_Scenarios");
      if (!mgr.BaselinesActive)
        anObjView.RemoveWorkspace("PRJ_WS_Baselines");
      // The solution assessment workspace goes when solutions are inactive or when the project has
      // a SolutionOf reference. The stereotype check below can remove it as well.
      if (!mgr.SolutionsActive || !solRef.IsEmpty)
        anObjView.RemoveWorkspace("PRJ_SolutionAssesment");

      string stereo = prj.StereotypeName;
      var pStereo = mgr.GetStereotype(stereo);
      // Every button rule below needs the stereotype, so an unknown stereotype removes the mandates
      // button and leaves all other remaining buttons as configured.
      if (pStereo == null)
      {
        but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("ObjectMandates");
        if (but != null)
          but.Parent.RemoveChildButton(but);
        return;
      }

      // Each architecture flag controls a pair of workspaces: the architecture itself and its
      // analysis.
      if (!pStereo.HasAsIsArchitecture)
      {
        anObjView.RemoveWorkspace("PRJ_AsIsArchitecture");
        anObjView.RemoveWorkspace("PRJ_AffectedArchitectureAnalysis");
      }

      if (!pStereo.HasToBeArchitecture)
      {
        anObjView.RemoveWorkspace("PRJ_ToBeArchitecture");
        anObjView.RemoveWorkspace("PRJ_ToBeArchitectureAnalysis");
      }

      if (!pStereo.HasSolutions)
        anObjView.RemoveWorkspace("PRJ_SolutionAssesment");

      if (!pStereo.HasCostCenters)
      {
        but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("PRJ_CostCenters");
        if (but != null)
          but.Parent.RemoveChildButton(but);
      }

      // The HasMonitoring flag governs both evaluation buttons.
      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("PRJ_Evaluation");
      if (but != null && !pStereo.HasMonitoring)
        but.Parent.RemoveChildButton(but);

      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("PRJ_EvaluationHistory");
      if (but != null && !pStereo.HasMonitoring)
        but.Parent.RemoveChildButton(but);

      // A null result from GetNextStereotypes means no lower level exists, so the sub-project
      // button is removed. If the plural caption is non-empty, caption and hint are rebuilt; a
      // plural "Work Packages" gives the caption "Subordinate Work Packages". An empty plural
      // keeps the configured texts.
      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("PRJ_SubProjects");
      if (but != null)
      {
        ProjectStereotypeArray pNextST = mgr.GetNextStereotypes(stereo);
        if (pNextST == null)
          but.Parent.RemoveChildButton(but);
        else
          if (pNextST.GetCaptionPlural() != "")
          {
            but.Caption = string.Format(SolTr.Translate("Subordinate {0}"), pNextST.GetCaptionPlural());
            but.Hint = string.Format(SolTr.Translate("Define subordinate {0} for the selected {1}."), pNextST.GetCaptionPlural(), Tr.TranslateMM(pStereo.Caption));
          }
      }

      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("PRJ_SubPrjDependencyMap");
      if (but != null)
      {
        // The next-level lookup is repeated here. In the second hint sentence, the first next
        // stereotype's caption fills both {0} placeholders.
        ProjectStereotypeArray pNextST = mgr.GetNextStereotypes(stereo);
        if (pNextST == null)
          but.Parent.RemoveChildButton(but);
        else
          if (pNextST.GetCaptionPlural() != "")
            but.Hint = string.Format(SolTr.Translate("Define the dependencies between the {0} defined for the selected {1}."), pNextST.GetCaptionPlural(), Tr.TranslateMM(pStereo.Caption))
            + "\r\n" + string.Format(SolTr.Translate("A dependency indicates that the completion of one {0} is a prerequisite for another {0}."), Tr.TranslateMM(pNextST[0].Caption), Tr.TranslateMM(pNextST[0].Caption));
      }

      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("PRJ_DependencyMap");
      // Both dependency hints are rewritten only when the stereotype has a non-empty plural
      // caption.
      if (but != null && pStereo.CaptionPlural != "")
        but.Hint = string.Format(SolTr.Translate("Define the project dependencies between the selected {0} and other {1} in a matrix view."), Tr.TranslateMM(pStereo.Caption), Tr.TranslateMM(pStereo.CaptionPlural))
            + "\r\n" + string.Format(SolTr.Translate("A dependency indicates that the completion of another {0} is a prerequisite for the selected {1}."), Tr.TranslateMM(pStereo.Caption), Tr.TranslateMM(pStereo.Caption));
      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("PRJ_Dependency");
      if (but != null && pStereo.CaptionPlural != "")
        but.Hint = string.Format(SolTr.Translate("Define the project dependencies between the selected {0} and other {1}."), Tr.TranslateMM(pStereo.Caption), Tr.TranslateMM(pStereo.CaptionPlural))
            + "\r\n" + string.Format(SolTr.Translate("A dependency indicates that the completion of another {0} is a prerequisite for the selected {1}."), Tr.TranslateMM(pStereo.Caption), Tr.TranslateMM(pStereo.Caption));

      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("PRJ_Parent");
      if (but != null)
      {
        // "Owning" uses the plural caption when more than one superior stereotype exists and the
        // singular when there is exactly one. With Count 2, for example, the plural is shown.
        ProjectStereotypeArray pPreST = mgr.GetPreviousStereotypes(stereo);

        if (pPreST == null)
          but.Parent.RemoveChildButton(but);
        else
          if (pPreST.GetCaptionPlural() != "")
          {
            but.Caption = string.Format(SolTr.Translate("Owning {0}"), pPreST.Count > 1 ? pPreST.GetCaptionPlural() : pPreST.GetCaption());
            but.Hint = string.Format(SolTr.Translate("Assign superior {0} for the selected {1}."), pPreST.Count > 1 ? pPreST.GetCaptionPlural() : pPreST.GetCaption(), Tr.TranslateMM(pStereo.Caption));
          }
      }

      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("PRJ_Deliverables");
      if (but != null && mgr.GetPreviousStereotypes(stereo) == null)
        but.Parent.RemoveChildButton(but);

      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("PRJ_Deliverables");
      if (but != null)
      {
        if (mgr.GetPreviousStereotypes(stereo) == null)
          but.Parent.RemoveChildButton(but);

        // If the project has a Parent, deliverables also need that parent to resolve to a known
        // stereotype with a to-be architecture. Otherwise the button is removed.
        var pRef = Cntx.GetRefValue(prj, "Parent");
        if (!pRef.IsEmpty)
        {
          ProjectStereotype pParentST = null;
          var pSup = Cntx.GetInstance(pRef);
          if (pSup != null)
            pParentST = mgr.GetStereotype(pSup.StereotypeName);
          if (pParentST == null || !pParentST.HasToBeArchitecture)
            but.Parent.RemoveChildButton(but);
        }
      }

      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("ObjectMandates");
      if (but != null)
      {
        // Mandates stay only when both the project class and the stereotype support them.
        if (!mgr.ProjectClass.HasMandates || pStereo == null || !pStereo.HasMandates)
          but.Parent.RemoveChildButton(but);
      }
    }
  }
}
