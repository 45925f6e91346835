/*
 * Duplicates a skill request template. The source instance is copied onto the new target. Then
 * every SkillRequest whose Template contains the source is cloned, and each clone is pointed at
 * the new template.
 */
using System;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass(AlfaPresentationObjectHandler.SClassName)]
  public class CONF_SkillRequestTemplates : ObjectRelationDataSet
  {
    public CONF_SkillRequestTemplates() : base() { }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, AlfaPresentationObjectHandler.MOnDuplicateInstance)]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        AlfaInstance source = Cntx.GetInstance(aSrcRef);

        // Without a source instance nothing is copied and no skill requests are cloned.
        if(source == null)
          return;

        AlfaInstance target = anInfo.Instance;
        Cntx.ModelSource.CopyInstance(source, target, "");

        AlfaSql sql = new AlfaSql("SkillRequest");
        // Finds the source template's skill requests by matching its reference inside their
        // Template value.
        sql.Where = "Template CONTAINS '" + aSrcRef + "'";
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        
        for(int r = 0; r < ds.Count; r ++)
        {
          var oldInstance = Cntx.GetInstance(ds[r].Reference);
          if(oldInstance != null)
          {
            var newInstance = Cntx.CreateInstance("SkillRequest");
            AlfaStrArray propNamesForCopying = newInstance.Class.GetGlobalPropertiesNames();
            // Template and Project are left out of the copy; Template is set to the new target
            // just below, and Project keeps whatever CreateInstance gave it.
            propNamesForCopying.Remove("Template");
            propNamesForCopying.Remove("Project");
            Cntx.ModelSource.CopyInstance(oldInstance, newInstance, propNamesForCopying.ToCommaString());
            Cntx.PutValue(newInstance, "Template", target.Reference);
          }
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

  }
}
