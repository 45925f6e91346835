/*
 * Handles create and add actions for the platform data set in a solution, tying each new platform
 * to the same Project as the object being shown. On a CreatePlatform action it runs the base
 * creation and then links the new instance to that Project. On a CopyPlatform action it adds a
 * standard platform under that Project, and any other add action goes to the base handler.
 * Exceptions are not rethrown; they are recorded on the presentation object's ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PLAT_SOL_PlatformDataSet : PLATCOM_PlatformDataSet
  {
    //---------------------------------------------------------------------------
    public PLAT_SOL_PlatformDataSet() { }
    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Only the CreatePlatform button is handled here; for any other button this override does
        // nothing and the base handler is not called.
        if (anInfo.Button.Name == "CreatePlatform")
        {
          base.OnCreateInstance(anObject, anInfo);
          // The Project comes from the object being shown (BaseReference), so the new platform
          // lands in the same project.
          AlfaReference projectRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
          Cntx.AddRelation(anInfo.Reference, "Project", projectRef);
        }
      }
      catch (Exception error)
      { anObject.ErrorState.Set(error, AppError.Error); }
    }
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.Button.Name == "CopyPlatform")
        {
          // Copying needs a platform to copy from, so an empty platformRef stops the action with a
          // translated error.
          if (platformRef.IsEmpty)
            throw new AlfaSolutionException(SolTr.Translate("The application/component platform has not been defined."));
          AlfaReference projectRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
          PlatformManager.AddStandardPlatform(Cntx, platformRef, anInfo.Reference, projectRef);
        }
        else
          base.OnAddInstance(anObject, anInfo);
      }
      catch (Exception error)
      { anObject.ErrorState.Set(error, AppError.Error); }
    }
    //---------------------------------------------------------------------------
    protected override AlfaDataSet GetPlatformComponents(AlfaPresentationObject anObject, AlfaStrArray showProps, AlfaStrArray sortProps)
    {
      // Limits the component list to the SolutionLocalComponent class, looked up against the
      // object being shown.
      return GetPlatformComponents("SolutionLocalComponent", anObject.BaseReference, showProps, sortProps, true);
    }
    //---------------------------------------------------------------------------
  }
}
