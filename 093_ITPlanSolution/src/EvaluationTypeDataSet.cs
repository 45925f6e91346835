/*
 * Evaluation type list with two extra user-profile actions on the selected rows. AddUserProfiles
 * links every picked profile to each selected evaluation type. ClearUserProfiles removes all
 * profile relations from each selected type. Any other add or execute action goes to the base
 * class. Deletion runs the base delete and then resets EvaluationManager.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass(AlfaPresentationObjectHandler.SClassName)]
  public class EvaluationTypeDataSet : ObjectRelationDataSet
  {
    public EvaluationTypeDataSet() : base() { }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Any add action other than AddUserProfiles falls through to the base class behaviour.
        if (anInfo.Name == SolActions.AddUserProfiles)
        {
          var DS = ((AlfaPresentationDataSet)anObject).DataSet;
          for (int r = 0; r < DS.Count; r ++)
          {
            // Only selected rows are touched; each selected type receives every reference in
            // RefBlock.
            if (DS[r].IsSelected)
            {
              AlfaReference evalType = DS[r].Reference;
              for (int i = 0; i < anInfo.RefBlock.Count; i ++)
                Cntx.AddRelation(evalType, "UserProfiles", anInfo.RefBlock[i]);
            }
          }
        }
        else
          base.OnAddInstance(anObject, anInfo);
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

        [AlfaMethod(AlfaPresentationObjectHandler.SClassName, AlfaPresentationObjectHandler.MOnExecuteAction)]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.Name == SolActions.ClearUserProfiles)
        {
          var psoDs = ((AlfaPresentationDataSet)anObject).DataSet;
          for (int r = 0; r < psoDs.Count; r ++)
          {
            if (psoDs[r].IsSelected)
            {
              AlfaReference evalType = psoDs[r].Reference;

              // The current profile list is read first, and each entry is then unlinked, leaving
              // the type with no profiles.
              AlfaRefArray profiles = Cntx.GetRefArrayValue(evalType, "UserProfiles");
              for (int i = 0; i < profiles.Count; i ++)
                Cntx.RemoveRelation(evalType, "UserProfiles", profiles[i]);
            }
          }
        }
        else
          base.OnExecuteAction(anObject, anInfo);
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, "OnDeleteInstance")]
    public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        base.OnDeleteInstance(anObject, anInfo);
        // The reset runs only if the base delete did not throw.
        EvaluationManager.Reset(Cntx); ; //při každé manipulaci doresetuj
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
