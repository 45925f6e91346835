using System;
using QuanoLix;
using TorlafenCore;



namespace ZendeLin
{
  [TorlafenClass("EvenCodeHandler")]
  public class AEMF_MonitoringEvents_EventHandler : TorlafenExecutable
  {
    //-----------------------------------------------------------------------------------------



    [TorlafenMethod("EvenCodeHandler", "OnExecute")]
    public QuanoLix.ErrorState OnExecute(TorlafenCore.Events.AEMF_TaskEventArg arg)
    {
      TorlafenCore.TorlafenModelSource ms = Cntx.ModelSource;
      QuanoLix.ErrorState ret = new ErrorState();

      try
      {
        // When monitoring logging is disabled, both monitoring event schedules are stopped, so
        // this handler will not keep firing and returns an error.
        if (!ms.Alias.LogConfig.IsEnabled(LogSubjects.CurrentUserMonitoring))
        {
          LogHelper.WriteInfo(LogSubjects.CurrentUserMonitoring, Tr.Translate("The monitoring event is disabled."));

          ret.SetError(Tr.Translate("The monitoring event is disabled."));

          ms.EventManager.StopEvents("MonitoringEventSingle");
          ms.EventManager.StopEvents("MonitoringEventCyclic");

          return ret;
        }


        LogHelper.WriteInfo(LogSubjects.CurrentUserMonitoring, Tr.Translate("Begin Executing Monitoring Event"));

        // An empty reference signals that creation failed; the update and delete steps are then
        // skipped.
        QuanoLix.TorlafenReference instRef = QuanoLix.TorlafenReference.Empty;


        try
        {
          LogHelper.WriteInfo(LogSubjects.CurrentUserMonitoring, Tr.Translate("Creating Test TORLAFEN_EVENT_MONITORING"));
          // Each step runs in its own transaction, so a failed update still lets the delete run
          // and remove the test record.
          ms.StartInMemoryTransaction(true);

          TorlafenCore.TorlafenInstance instanceObj = ms.Context.CreateInstance("TORLAFEN_EVENT_MONITORING");
          ms.Context.PutValue(instanceObj, "NAME", "Monitoring Event " + DateTime.Now.ToUniversalTime().ToString());

          ms.EndInMemoryTransaction(true, false);
          // The reference is taken only after the commit succeeds; if commit throws it stays
          // empty.
          instRef = instanceObj.Reference;
        }
        catch (System.Exception e)
        {
          LogHelper.WriteError(LogSubjects.CurrentUserMonitoring, e.Message);
          // Rollback on failure keeps a half-created record from being left in memory.
          ms.EndInMemoryTransaction(false, false);
        }

        //*****************************

        try
        {
          if (!instRef.IsEmpty)
          {
            LogHelper.WriteInfo(LogSubjects.CurrentUserMonitoring, Tr.Translate("Updating Test TORLAFEN_EVENT_MONITORING"));
            ms.StartInMemoryTransaction(true);

            TorlafenCore.TorlafenInstance instanceObj = ms.GetInstanceForUpdate(instRef);
            ms.Context.PutValue(instanceObj, "NAME", "Monitoring Event " + DateTime.Now.ToUniversalTime().ToString());

            ms.EndInMemoryTransaction(true, false);
          }
        }
        catch (System.Exception e)
        {
          LogHelper.WriteError(LogSubjects.CurrentUserMonitoring, e.Message);
          ms.EndInMemoryTransaction(false, false);
        }

        //*****************************
        try
        {
          if (!instRef.IsEmpty)
          {
            LogHelper.WriteInfo(LogSubjects.CurrentUserMonitoring, Tr.Translate("Deleting Test TORLAFEN_EVENT_MONITORING"));
            ms.StartInMemoryTransaction(true);

            ms.DeleteInstance(instRef);

            ms.EndInMemoryTransaction(true, false);
          }
        }
        catch (System.Exception e)
        {
          LogHelper.WriteError(LogSubjects.CurrentUserMonitoring, e.Message);
          ms.EndInMemoryTransaction(false, false);
        }


        LogHelper.WriteInfo(LogSubjects.CurrentUserMonitoring, Tr.Translate("End Executing Monitoring Event"));


        // Step failures are only logged; the result is still OK, so callers see success even when
        // create, update or delete failed.
        ret.Error = AppError.OK;
        return ret;
      }//try
      catch (Exception e)
      {
        ret.Set(e, AppError.WARNING);
        return ret;
      }
    }
    //-----------------------------------------------------------------------------------------

  }

}
