/*
 * Edits an object's evaluation indicators in a grid. OnEnterView sets a caption from the object's
 * class name and Name, and turns off the unique-key check. OnGetEvaluationDataSet builds the
 * indicator data set and turns each ranged Value cell into a fixed choice list showing the stored
 * value. OnExitView takes a lock for the object and saves the grid through
 * ProjectEvaluationManager.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class PRJ_Evaluation_EditorHandler : AlfaExecutable
  {
    public PRJ_Evaluation_EditorHandler()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {
      try
      {
        string type = Cntx.GetClassName(aView.BaseReference.ClassId);
        aView.Caption = "Evaluation for " + type + " - " + Cntx.GetStrValue(aView.BaseReference, "Name");
        aView.CheckUniqueKey = false;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public virtual void OnGetEvaluationDataSet(AlfaPresentationDataSet anObject)
    {
      try
      {
        // First release the last data set.
        anObject.DataSet = null;

        // The data set was cleared just before this, so if building fails or returns null the view
        // is left empty rather than showing stale data.
        ProjectEvaluationManager EvalMgr = new ProjectEvaluationManager(Cntx);
        AlfaDataSet dsEval = EvalMgr.CreateIndicatorDataSet(anObject.BaseReference, false, null);
        if (dsEval == null)
          return;

        int iValInd = dsEval.GetColIndex("Value");
        if (iValInd >= 0)
        {
          for (int i = 0; i < dsEval.Count; i++)
          {
            AlfaDataSetCellInfo ci = dsEval.GetCellInfo(i, iValInd);
            // Cells with a range become fixed drop-down lists; the range's selection is cleared
            // and only the cell's current string value is selected.
            if (ci != null && ci.Range != null)
            {
              ci.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
              ci.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
              AlfaValue val = dsEval[i].Values[iValInd];
              if (val != null && val.Defined())
              {
                ci.Range.SelectAll(false);
                if (val is AlfaStrValue)
                {
                  AlfaStrValue strVal = (AlfaStrValue)val;
                  ci.Range.Select(strVal.Datum, true);
                }
              }
            }
          }
        }

        dsEval.RemoveColInfo("UpdateTime");
        anObject.DataSet = dsEval;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public virtual void OnExitView(IAlfaView aView, bool bRes)
    {
      if (!bRes)
        return;

      try
      {
        AlfaDataSet ds = aView.GetControlDataSet("EvaluationDataSet");
        // The lock key joins the evaluation lock prefix with the object reference, so two users
        // saving the same object collide. The clash arrives as AlfaLockException and is turned
        // into a translated retry message.
        Cntx.SetTrLock(EvaluationManager.LockString + " " + aView.BaseReference);
        ProjectEvaluationManager projEvalMgr = new ProjectEvaluationManager(Cntx);
        projEvalMgr.UpdateEvaluation(aView.BaseReference, ds, true);
      }
      catch (AlfaLockException)
      {
        Exception e = new AlfaSolutionException(SolTr.Translate("Another user is currently changing the same data. Try to save again later, or close the dialog box by clicking the Cancel button."));
        aView.ErrorState.Set(e, AppError.Error);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
