/*
 * Runs the SQL text given in the event's "@Query" parameter directly against the model source and
 * reports the outcome as an ErrorState.
 */
using System;

using QuanoLix;
using AlfaCore;
using AlfaCore.Events;

namespace ITPlanSolution
{
  [AlfaClass("EvenCodeHandler")]
  public class SqlExecutor_EventScriptHandler : AlfaExecutable
  {
    [AlfaMethod("EvenCodeHandler", "OnExecute")]
    public ErrorState OnExecute (AEMF_TaskEventArg arg)
    {
      ErrorState mErrState = new ErrorState();
      mErrState.Error = AppError.Ok;
      mErrState.Message = SolTr.Translate("Event processed.");

      try
      {
        AlfaModelSource s = Cntx.ModelSource;
        var db = Cntx.ModelSource.DB;

        // With no parameters at all nothing runs and the default success state is returned.
        // Parameters without "@Query" produce an error state instead.
        if (arg.Parameters != null && (arg.Parameters.Count > 0))
        {
          if (arg.Parameters.TryGetValue("@Query", out string str))
            s.ExecuteNativeSqlDirect(str);
          else
            throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not found"), "@Query"));
        }
      }
      catch (Exception e)
      {
        mErrState = new ErrorState(e);
      }

      return mErrState;
    }
  }
}
