/*
 * Runs a test cycle on the model source for the monitoring event. When monitoring logging is
 * enabled, it creates an ALFA_EVENT_MONITORING instance, renames it, then deletes it, each step in
 * its own in-memory transaction with log entries. The reference captured after creation links the
 * three steps; if creation fails it stays empty, and the update and delete are skipped. When the
 * subject is disabled, both monitoring events are stopped and an error state is returned instead.
 */
using System;
using QuanoLix;
using AlfaCore;



namespace ZendeLin
{
  [AlfaClass("EvenCodeHandler")]
  public class AEMF_MonitoringEvents_EventHandler : AlfaExecutable
  {
    //-----------------------------------------------------------------------------------------



    [AlfaMethod("EvenCodeHandler", "OnExecute")]
    public QuanoLix.ErrorState OnExecute(AlfaCore.Events.AEMF_TaskEventArg arg)
    {
      AlfaCore.AlfaModelSource ms = Cntx.ModelSource;
      QuanoLix.ErrorState ret = new ErrorState();

      try
      {
        // The enabled check for the MonitoringEvents log subject gates the whole run; stopping
        // both the single and the cyclic event keeps them from firing again while it is off.
        if (!ms.Alias.LogConfig.IsEnabled(LogSubjects.MonitoringEvents))
        {
          LogHelper.WriteInfo(LogSubjects.MonitoringEvents, Tr.Translate("The monitoring event is disabled."));

          ret.SetError(Tr.Translate("The monitoring event is disabled."));

          ms.EventManager.StopEvents("MonitoringEventSingle");
          ms.EventManager.StopEvents("MonitoringEventCyclic");

          return ret;
        }


        LogHelper.WriteInfo(LogSubjects.MonitoringEvents, Tr.Translate("Begin Executing Monitoring Event"));

        QuanoLix.AlfaReference instRef = QuanoLix.AlfaReference.Empty;


        try
        {
          LogHelper.WriteInfo(LogSubjects.MonitoringEvents, Tr.Translate("Creating Test ALFA_EVENT_MONITORING"));
          ms.StartInMemoryTransaction(true);

          AlfaCore.AlfaInstance instanceObj = ms.Context.CreateInstance("ALFA_EVENT_MONITORING");
          // The name carries the current UTC time, so the stored value shows when this run
          // happened.
          ms.Context.PutValue(instanceObj, "NAME", "Monitoring Event " + DateTime.Now.ToUniversalTime().ToString());

          ms.EndInMemoryTransaction(true, false);
          // The reference is read only after the commit, so it is set only when creation
          // succeeded.
          instRef = instanceObj.Reference;
        }
        catch (System.Exception e)
        {
          LogHelper.WriteError(LogSubjects.MonitoringEvents, e.Message);
          // Ends the transaction opened in this block, passing false where the success path passes
          // true; the error is only logged and the run goes on.
          ms.EndInMemoryTransaction(false, false);
        }

        //*****************************

        try
        {
          if (!instRef.IsEmpty)
          {
            LogHelper.WriteInfo(LogSubjects.MonitoringEvents, Tr.Translate("Updating Test ALFA_EVENT_MONITORING"));
            ms.StartInMemoryTransaction(true);

            // The instance is looked up again through the saved reference inside this new
            // transaction rather than reusing the object from the create step.
            AlfaCore.AlfaInstance instanceObj = ms.GetInstanceForUpdate(instRef);
            ms.Context.PutValue(instanceObj, "NAME", "Monitoring Event " + DateTime.Now.ToUniversalTime().ToString());

            ms.EndInMemoryTransaction(true, false);
          }
        }
        catch (System.Exception e)
        {
          LogHelper.WriteError(LogSubjects.MonitoringEvents, e.Message);
          ms.EndInMemoryTransaction(false, false);
        }

        //*****************************
        try
        {
          if (!instRef.IsEmpty)
          {
            LogHelper.WriteInfo(LogSubjects.MonitoringEvents, Tr.Translate("Deleting Test ALFA_EVENT_MONITORING"));
            ms.StartInMemoryTransaction(true);

            ms.DeleteInstance(instRef);

            ms.EndInMemoryTransaction(true, false);
          }
        }
        catch (System.Exception e)
        {
          LogHelper.WriteError(LogSubjects.MonitoringEvents, e.Message);
          ms.EndInMemoryTransaction(false, false);
        }


        LogHelper.WriteInfo(LogSubjects.MonitoringEvents, Tr.Translate("End Executing Monitoring Event"));


        // Ok is returned even when a step above failed, because those failures are only logged; an
        // exception thrown outside the inner try blocks, or from their catch handlers, reaches the
        // outer catch and yields a Warning.
        ret.Error = AppError.Ok;
        return ret;
      }//try
      catch (Exception e)
      {
        ret.Set(e, AppError.Warning);
        return ret;
      }
    }
    //-----------------------------------------------------------------------------------------

  }

}
