/*
 * Extends IF_TechStructure with selectors for three buttons, chosen by anInfo.Button.Name:
 * candidate source interfaces, candidate target interfaces, and the applications of the host's
 * project. Each selector is a fixed data set with class selection turned off. When there are no
 * candidates, an AlfaSolutionException with a translated message is thrown, and the catch stores
 * it in the presentation object's error state. Any other button name leaves the selector
 * untouched.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class IF_SOL_TechStructure : IF_TechStructure
  {
    public IF_SOL_TechStructure() : base()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        var objRef = anObject.BaseReference;
        string textid = anInfo.Button.Name;
        switch (textid)
        {
          case "AddSourceInterface":
            {
              // Follows the same path as the target case below, differing only in the
              // "SourceInterface" argument and the message.
              var ds = InformationFlowManager.GetPotentialSourceTargetInterfaces(Cntx, objRef, "SourceInterface");
              if (ds == null || ds.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("The source application has no interface elements. Local components must be defined for the source application."));

              // Only LocalComponent and SolutionLocalComponent rows may be picked.
              anInfo.SelectorInfo.SelectableClasses.Set("LocalComponent,SolutionLocalComponent", ',');
              anInfo.SelectorInfo.HasClassSelection = false;
              anInfo.SelectorInfo.DataSet = ds;
              anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
              anInfo.SelectorInfo.Caption = "Select Source Interface";
            }
            break;
          case "AddTargetInterface":
            {
              var ds = InformationFlowManager.GetPotentialSourceTargetInterfaces(Cntx, objRef, "TargetInterface");
              if(ds == null || ds.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("The target application has no interface elements. Local components must be defined for the target application."));
              
              anInfo.SelectorInfo.SelectableClasses.Set("LocalComponent,SolutionLocalComponent", ',');
              anInfo.SelectorInfo.HasClassSelection = false;
              anInfo.SelectorInfo.DataSet = ds;
              anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
              anInfo.SelectorInfo.Caption = "Select Target Interface";
          }
            break;
          case "AddInterfaceApplications":
            {
              AlfaReference prjRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
              // As-is and to-be applications of the host's project are combined; an empty union is
              // reported as an error.
              AlfaRefArray res = ArchitecturePlanManager.GetAsIsApplications(Cntx, prjRef);
              res.Adjoin(ArchitecturePlanManager.GetToBeApplications(Cntx, prjRef));
              if (res.Count == 0)
              {
                throw new AlfaSolutionException(SolTr.Translate("The relevant applications to be used are not available."));
              }
              // Comments marks rows whose reference is of the SolutionApplication class as
              // "Solution New Application"; all other rows keep it empty.
              var ds = Cntx.GetDataSet(res, "Name,Version", "Name,Version");
              ds.AddColumn("Comments", AlfaValueType.String, false);
              int classId = Cntx.GetClassId("SolutionApplication");
              for (int i = 0; i < ds.Count; i++)
              {
                if (ds[i].Reference.ClassId == classId)
                  ds.SetValue(i, "Comments", "Solution New Application");
              }
              anInfo.SelectorInfo.DataSet = ds;
              anInfo.SelectorInfo.SelectableClasses.Set("Application,SolutionApplication", ',');
              anInfo.SelectorInfo.HasClassSelection = false;
              anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
              anInfo.SelectorInfo.Caption = "Select Interface Applications";
            }
            break;

        }
      }
      catch (System.Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
