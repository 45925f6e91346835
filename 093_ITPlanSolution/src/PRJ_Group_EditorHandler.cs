/*
 * Lets the user edit a group of projects passed in through the ProjectDataSet global. The same
 * data set instance is shown in the grid and, once confirmed, handed to UpdateGroupEditResult, so
 * the edits made in the grid are what get saved.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class PRJ_Group_EditorHandler : AlfaExecutable
  {
    private AlfaDataSet ds;

    public PRJ_Group_EditorHandler()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {
      try
      {
        // The cast throws if the global holds another type; that error is reported on the view.
        ds = (AlfaDataSet) aView.Globals["ProjectDataSet"];
        aView.CheckUniqueKey = false;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public virtual void OnGetDataSet(AlfaPresentationDataSet anObject)
    {
      try
      {
        anObject.DataSet = ds;

        // A non-empty caption on the data set is shown as an info caption bar.
        if (ds.Caption != "")
        {
          anObject.ObjectDef.HasCaptionBar = true;
          anObject.CaptionBarString = ds.Caption;
          anObject.CaptionBarType = CaptionBarType.Info;
        }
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
        ProjectManager prjMgr = new ProjectManager(Cntx);
        prjMgr.Init();
        prjMgr.UpdateGroupEditResult(ds);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
