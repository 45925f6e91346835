/*
 * Runs a project action requested by an event. The parameters name a project reference and an
 * action, the project instance is loaded, and ExecuteProjectAction dispatches the action, with
 * CREATEBASELINE handing the project to ProjectScenarioManager. Any failure ends up in the
 * returned ErrorState instead of propagating.
 */
using System;

using QuanoLix;
using AlfaCore;
using AlfaCore.Events;

namespace ITPlanSolution
{
  [AlfaClass("EvenCodeHandler")]
  public class AEMF_ProjectEventHandler : AlfaExecutable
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
        AlfaDatabase db = Cntx.ModelSource.DB;

        string sval = "";
        AlfaReference aprjref = AlfaReference.Empty;
        Action actionId = Action.UNKNOWN;
        AlfaInstance aprjinst = null;

        if (arg.Parameters != null && (arg.Parameters.Count > 0))
        {
          if (arg.Parameters.ContainsKey("@Project"))
            sval = arg.Parameters["@Project"];
          // Empty, "0-0-0" and "NULL" count as no project. A string the AlfaReference constructor
          // rejects is swallowed and leaves the reference empty, so all three cases fail at the
          // check below.
          if (!string.IsNullOrEmpty(sval) && (sval != "0-0-0") && (sval != "NULL"))
          {
            try
            {
              aprjref = new AlfaReference(sval);
            }
            catch
            {
            }
          }

          if (aprjref.IsEmpty)
            throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Project", sval));

          // If "@Action" is absent, sval still holds the project string, which normally fails to
          // parse and is reported as the invalid action.
          if (arg.Parameters.ContainsKey("@Action"))
            sval = arg.Parameters["@Action"];
          // A failed parse sets actionId to its default, UNKNOWN. Parsing ignores case, so
          // "createbaseline" is accepted.
          Enum.TryParse(sval, true, out actionId);
          if (actionId == Action.UNKNOWN)
            throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Action", sval));

          aprjinst = Cntx.GetInstance(aprjref);
          if (aprjinst is null)
            throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Project",
              aprjref.ToRefString()));
        }
        else
          throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "@Project", sval));

        string messstr = SolTr.Translate(
          "An error occurred executing project action '{0}':\t{1}\tfor project:\t{2} ({3}).");
        // The inner catch adds the action, the project name and its reference to the message, and
        // the outer catch then turns it into the ErrorState.
        try
        {
          ExecuteProjectAction(aprjinst, actionId);
        }
        catch (Exception e1)
        {
          throw new Exception(string.Format(messstr, actionId.ToString(), e1.Message,
            Cntx.GetStrValue(aprjinst, "Name"), aprjref.ToString()));
        }
      }
      catch (Exception e)
      {
        mErrState = new ErrorState(e);
      }

      return mErrState;
    }

    private void ExecuteProjectAction (AlfaInstance aPrjInst, Action anAction)
    {
      if (anAction == Action.CREATEBASELINE)
      {
        ProjectScenarioManager spm = new ProjectScenarioManager(Cntx);
        spm.CreateActionBaseline(aPrjInst);
      }
    }

    public enum Action
    {
      UNKNOWN = 0,
      CREATEBASELINE
    }
  }
}
