/*
 * Guards deletion of platform templates and maintains their Default flag. OnDeleteInstance refuses
 * to delete a template that a StandardPlatform, MasterPlatform, Platform or SolutionPlatform still
 * refers to, and signals the refusal by recording an exception in ErrorState. OnExecuteAction
 * handles only the SetToDefault action and writes the flag through SetPlatformTemplateDefault.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClassAttribute("PresentationObjectHandler")]
  public class PFTMPL_DataSet : ITPlanSolution.ObjectRelationDataSet
  {
    public PFTMPL_DataSet() : base() { }
    
    /// <summary>
    /// This method determines whether the platform template can be deleted. 
    /// If the template is used by some other object, an error message is shown and the platform template is not deleted.
    /// </summary>
    /// <param name="anObject"> Referenced platform template.</param>
    /// <param name="anInfo"> Action call information.</param>
    [AlfaMethodAttribute("PresentationObjectHandler", PrideRen.AlfaMethodName.OnDeleteInstance)]
    public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // check the existence of template in the StandartPlatform
        AlfaSql sql = new AlfaSql("StandardPlatform", "", "");       
        sql.Where = "PlatformTemplate contains '" + anInfo.Reference + "'";

        AlfaDataSet ds = Cntx.GetDataSet(sql);
        // A null result counts as no use; each hit throws, so the checks stop at the first class
        // where a match is found.
        if (ds != null && ds.Count > 0)
        {
          // The exception is caught at the end of this method and stored in ErrorState, which is
          // how the deletion is refused.
          throw new AlfaSolutionException(SolTr.Translate("The platform template cannot be deleted. It is already used by other objects."));
        }
        // check the existence of template in the MasterPlatform
        sql = new AlfaSql("MasterPlatform", "", "");
        sql.Where = "PlatformTemplate contains '" + anInfo.Reference + "'";

        ds = Cntx.GetDataSet(sql);
        if (ds != null && ds.Count > 0)
        {
          throw new AlfaSolutionException(SolTr.Translate("The platform template cannot be deleted. It is already used by other objects."));
        }
        // check the existence of template in the Platform
        sql = new AlfaSql("Platform", "", "");
        sql.Where = "PlatformTemplate contains '" + anInfo.Reference + "'";

        ds = Cntx.GetDataSet(sql);
        if (ds != null && ds.Count > 0)
        {
          throw new AlfaSolutionException(SolTr.Translate("The platform template cannot be deleted. It is already used by other objects."));
        }
        // check the existence of template in the SolutionPlatform (Target Integration Architecture)
        sql = new AlfaSql("SolutionPlatform", "", "");
        sql.Where = "PlatformTemplate contains '" + anInfo.Reference + "'";

        ds = Cntx.GetDataSet(sql);
        if (ds != null && ds.Count > 0)
        {
          throw new AlfaSolutionException(SolTr.Translate("The platform template cannot be deleted. It is already used by other objects."));
        }       
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    /// <summary>
    /// Writes Default as '1' or '0' on all given references in one update. The class name comes
    /// from the first reference only and is used for the whole batch. An empty array returns before
    /// anything is read.
    /// </summary>
    public static void SetPlatformTemplateDefault(IAlfaContext aCntx, AlfaRefArray refs, bool isDefault)
    {
      if (refs.Count == 0)
      {
        return;
      }
      string className = aCntx.GetClassName(refs[0]);
      string defStr = "";
      if (isDefault)
      {
        defStr = "Default = '1'";
      }
      else
      {
        defStr = "Default = '0'";
      }

      aCntx.ModelSource.ExecuteUpdateSql(className, refs, defStr);
    }

    [AlfaMethodAttribute("PresentationObjectHandler", PrideRen.AlfaMethodName.OnExecuteAction)]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaRefArray refs = anObject.GetSelection();
        // Any other action name is ignored.
        if (anInfo.Name == "SetToDefault")
        {
          bool isDefault = true;
          // The selection is marked default first; other default templates are cleared afterwards.
          SetPlatformTemplateDefault(Cntx, refs, isDefault);
          AlfaRefArray otherRefs = new AlfaRefArray();
          // An empty selection sets nothing and skips the clearing step.
          if (refs.Count > 0)
          {
            AlfaSql sql = new AlfaSql("PlatformTemplate", "", "");
            // Finds every template still flagged default except the one whose reference string
            // matches anInfo.Reference.
            sql.Where = "(AND Default = 1 RefStr NOT LIKE '" + anInfo.Reference + "')";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            // When none is found, there is nothing to clear and the method ends.
            if (ds == null || ds.Count == 0)
            {
              return;
            }
            for (int i = 0; i < ds.Count; i++)
            {
              otherRefs.Add(ds[i].Reference);
            }
            SetPlatformTemplateDefault(Cntx, otherRefs, false);
          }          

        }       
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }
  }
}
