/*
 * Runs batch maintenance over workflows stored in the database: starting automatic workflows,
 * checking step durations, closing steps automatically, deleting finished workflows, rescanning
 * step responsibility and clearing locks. Each batch method reads a comma-separated template-name
 * list from one key of the arguments' result collection, where a lone "*" means every template. It
 * logs names unknown to the workflow manager and narrows its query through GetWhereByNameSql. Most
 * methods switch on the manager's static collecting flags before working and flush the gathered
 * mails once at the end with SendCollectedEMais. Exceptions are logged and echoed to the console
 * rather than rethrown, and BEGIN/END lines bracket each run.
 */
using System;
using System.Collections.Specialized;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace BradaNex
{
  /// <summary>
  /// Holds the model source and the workflow manager and log writer taken from it once in the
  /// constructor, so every method works against the same context.
  /// </summary>
  public class WorkflowAdmin
  {
    AlfaModelSource ms;
    AlfaWorkflowManager wm;
    IAlfaLogWriter logWriter;
    public WorkflowAdmin(AlfaModelSource ms)
    {
      this.ms = ms;
      this.logWriter = ms.Context.LogWriter;
      this.wm = ms.WorkflowManager;
    }

    public void StartAutomaticalWorkflows(AlfaInterfaceArguments arguments)
    {
      // The "auto" argument holds the template names, for example "a,b" or "*".
      string wfname = ((NameValueCollection)arguments.ResultArguments)["auto"];
      // Reloads the templates so the name check and the loop below see the current
      // DesignTimeTemplates; the other methods use the templates as already loaded.
      wm.ReadFromDatabase();
      logWriter.WriteInfo("BEGIN: Start Automatic Workflows");
      AlfaRefArray selected = new AlfaRefArray();
      try
      {
        AlfaStrArray sts = new AlfaStrArray(wfname, ',');
        // A single "*" empties the list, and an empty list later matches every template: "*" gives
        // zero entries and starts all templates, while "a,b" gives two entries and starts only a
        // and b.
        if (sts.Count == 1 && sts[0].Equals("*"))
          sts.Clear();
        // Unknown names are only logged; the run continues with whatever names do match.
        for (int i = 0; i < sts.Count; i++)
          if (!wm.DesignTimeTemplates.Contains(sts[i]))
            logWriter.WriteError(string.Format(Tr.Translate("Specified workflow template {0} does not exist."), sts[i]));

        // Enables the collecting mode whose gathered mails SendCollectedEMais flushes after the
        // loop.
        AlfaWorkflowManager.CollectEMails = true;
        AlfaWorkflowManager.CollectValidatedTemplates = true;

        for (int i = 0; i < wm.DesignTimeTemplates.Count; i++)
        {
          AlfaWorkflowTemplate template = wm.DesignTimeTemplates[i];
          // Each template gets its own try, so one failing template does not stop the rest; the
          // same selected array is passed to every call.
          if (sts.Count == 0 || sts.Contains(template.Name))
            try
            {
              AlfaWorkflowManager.StartAutomaticalWorkflows(ms, template, logWriter, selected, true /* sends an email */, null);
            }
            catch (Exception e)
            {
              string msg = e.Message + "\r\n" + e.StackTrace;
              logWriter.WriteError(msg);
              Console.WriteLine(msg);
            }
        }

        // Reached only if the loop finishes without an exception escaping to the outer handler.
        AlfaWorkflowManager.SendCollectedEMais(ms);
      }
      catch (Exception e)
      {
        string msg = e.Message + "\r\n" + e.StackTrace;
        logWriter.WriteError(msg);
        Console.WriteLine(msg);
      }
      finally
      {
        string str = "END: Start Automatic Workflows.";
        logWriter.WriteInfo(str);
      }
    }

    public void CheckPerformance(AlfaInterfaceArguments arguments)
    {
      string wfname = ((NameValueCollection)arguments.ResultArguments)["check"];
      logWriter.WriteInfo("BEGIN: Check Performance Duration");
      AlfaStrArray sts = new AlfaStrArray(wfname, ',');
      if (sts.Count == 1 && sts[0].Equals("*"))
        sts.Clear();
      for (int i = 0; i < sts.Count; i++)
        if (!wm.DesignTimeTemplates.Contains(sts[i]))
          logWriter.WriteError(string.Format(Tr.Translate("Specified workflow template {0} does not exist."), sts[i]));

      AlfaWorkflowManager.CollectEMails = true;
      AlfaWorkflowManager.CollectValidatedTemplates = true;

      int eMailCount = 0;
      try
      {
        DateTime today = DateTime.Today;

        // Yields one row per pending step of a running workflow, with the step's due date and
        // reminder frequency. The prefix-form Where keeps steps that have no due date, a due date
        // before today, or a reminder frequency set.
        AlfaSql sql = new AlfaSql("Workflow", "Workflow.Name,WorkflowStep.DueDate,WorkflowStep.ReminderFrequence", "");
        sql.Join = "INNERJOIN WorkflowStep ON WorkflowStep.Workflow = Workflow.RefStr";
        sql.Where = "(AND Workflow.State LIKE '" + AlfaWorkflow.States.Running.ToString() + "' " +
          "WorkflowStep.State LIKE '" + AlfaWorkflowStep.States.Pending.ToString() + "'" + GetWhereByNameSql(wfname, true) +
          " (OR  WorkflowStep.DueDate IS NULL  WorkflowStep.DueDate < " + AlfaSql.GetDateSql(today, ms.DatabaseDriver) +
          " WorkflowStep.ReminderFrequence IS NOT NULL) )";

        AlfaDataSet dataSet = ms.GetDataSet(sql);
        // With no rows the collected mails are still flushed, and the finally block reports zero
        // notifications.
        if (dataSet.Count == 0)
        {
          AlfaWorkflowManager.SendCollectedEMais(ms);
          return;
        }
        if (logWriter.IsVerboseMode)
        {
          string str = string.Format(Tr.Translate("{0} workflows have been found to be checked."), dataSet.Count);
          logWriter.WriteInfo(str);
        }

        int cnt = 0;
        // Rows are handled in batches of at most 500; 1200 rows give batches of 500, 500 and 200.
        while (cnt < dataSet.Count)
        {
          AlfaRefArray selected = new AlfaRefArray();
          int i1 = Math.Min(dataSet.Count - cnt, 500);

          String fields;
          AlfaDataSet parDataSet;
          for (int i = cnt; i < cnt + i1; ++i)
          {
            DateTime dueDate = dataSet.GetDate(i, "WorkflowStep.DueDate");
            // An unset frequency reads as int.MinValue, so a row is selected when its step is past
            // due or has any reminder frequency.
            int frequency = dataSet.GetInt(i, "WorkflowStep.ReminderFrequence");
            // Check, which workflows need to be checked and read them from database to object  
            if (today > dueDate || frequency != int.MinValue)
              selected.Add(dataSet[i].Reference);
          }
          // cnt advances by the batch size even when nothing was selected, which ensures the loop
          // ends.
          cnt += i1;
          if (selected.Count != 0)
          {
            fields = AlfaWorkflow.GetAttributes(ms);
            // Read all required workflows from database
            sql = new AlfaSelectSql("Workflow", selected, fields);
            parDataSet = ms.GetDataSet(sql);
            for (int i = 0; i < parDataSet.Count; i++)
            {
              AlfaDataSetRow row = parDataSet.Rows[i];
              AlfaWorkflow wf = new AlfaWorkflow(ms);
              wf.SetAttributes(parDataSet, i);
              ErrorState es = AlfaWorkflowManager.CheckPerformanceDuration(ms, wf);
              // The check result is logged when verbose mode is on or when it is an error.
              if (logWriter.IsVerboseMode || es.IsError)
                logWriter.WriteInfo(es.Message);
            }
          }
        }


        // The count is read before sending so the finally block can report how many notifications
        // were generated.
        eMailCount = AlfaWorkflowManager.CollectedEMails.Count;
        AlfaWorkflowManager.SendCollectedEMais(ms);
      }
      catch (Exception e)
      {
        string msg = e.Message + "\r\n" + e.StackTrace;
        logWriter.WriteError(msg);
        Console.WriteLine(msg);
      }
      finally
      {
        string str = "END: Check Performance Duration. " + 
          string.Format(Tr.Translate("{0} Notification(s) generated."), eMailCount);
        logWriter.WriteInfo(str);
      }
    }


    public void AutoCloseStep(AlfaInterfaceArguments arguments)
    {
      string wfname = ((NameValueCollection)arguments.ResultArguments)["stepclosure"];
      logWriter.WriteInfo("BEGIN: Auto Step Closure");
      try
      {
        int i;
        AlfaStrArray sts = new AlfaStrArray(wfname, ',');
        if (sts.Count == 1 && sts[0].Equals("*"))
          sts.Clear();
        for (i = 0; i < sts.Count; i++)
          if (!wm.DesignTimeTemplates.Contains(sts[i]))
            logWriter.WriteError(string.Format(Tr.Translate("Specified workflow template {0} does not exist."), sts[i]));

        // Yields one row per pending step of a running workflow, filtered by the requested names.
        AlfaSql sql = new AlfaSql("Workflow", "Name", "Name");
        sql.Join = "INNERJOIN WorkflowStep ON WorkflowStep.Workflow = Workflow.RefStr";
        sql.Where = "(AND Workflow.State LIKE '" + AlfaWorkflow.States.Running.ToString() + "' WorkflowStep.State LIKE '" + AlfaWorkflowStep.States.Pending.ToString() + "'" + GetWhereByNameSql(wfname, true) + ")";
        AlfaDataSet set = ms.GetDataSet(sql);
        if (logWriter.IsVerboseMode)
        {
          string str = string.Format(Tr.Translate("{0} workflow step(s) found to be checked"), set.Count);
          logWriter.WriteInfo(str);
        }
        // Returns before the collecting flags are set; the finally block still logs END.
        if (set.Count == 0)
          return;

        i = 0;
        AlfaWorkflowManager.CollectEMails = true;
        AlfaWorkflowManager.CollectValidatedTemplates = true;
        while (i < set.Count)
        {
          // Create pool of works flows
          AlfaRefArray selected = new AlfaRefArray();
          // Batches of at most 500 rows, loaded with one attribute query per batch as in
          // CheckPerformance.
          int istop = Math.Min(set.Count - i, 500);
          for (int j = i; j < i + istop; ++j)
            selected.Add(set[j].Reference);
          i += istop;
          if (selected.Count != 0)
          {
            string retFields = AlfaWorkflow.GetAttributes(ms);
            // Read all required workflows from database
            sql = new AlfaSelectSql("Workflow", selected, retFields);
            AlfaDataSet parDataSet = ms.GetDataSet(sql);
            for (int j = 0; j < parDataSet.Count; j++)
            {
              AlfaDataSetRow row = parDataSet.Rows[j];
              AlfaWorkflow wf = new AlfaWorkflow(ms);
              wf.SetAttributes(parDataSet, j);
              // Each workflow is closed in its own try, so an exception in one only logs and the
              // batch continues.
              try
              {
                ErrorState es = AlfaWorkflowManager.AutoExitStep(ms, wf);
                if (es.IsError)
                  logWriter.WriteError(es.Message);
                else
                  logWriter.WriteInfo(es.Message);
              }
              catch (Exception e1)
              {
                logWriter.WriteError(e1);
              }
            }
          }
        }
        AlfaWorkflowManager.SendCollectedEMais(ms);
      }
      catch (Exception e)
      {
        string msg = e.Message + "\r\n" + e.StackTrace;
        logWriter.WriteError(msg);
        Console.WriteLine(msg);
      }
      finally
      {
        logWriter.WriteInfo("END: Auto Step Closure");
      }
    }



    public void DeleteFinished(AlfaInterfaceArguments arguments)
    {
      string wfname = ((NameValueCollection)arguments.ResultArguments)["deletefinished"];
      logWriter.WriteInfo("BEGIN: Delete finished Worklows");
      int i, delCount=0;
      try
      {
        AlfaStrArray sts = new AlfaStrArray(wfname, ',');
        if (sts.Count == 1 && sts[0].Equals("*"))
          sts.Clear();
        for (i = 0; i < sts.Count; i++)
          if (!wm.DesignTimeTemplates.Contains(sts[i]))
            logWriter.WriteError(string.Format(Tr.Translate("Specified workflow template {0} does not exist."), sts[i]));

        // Selects finished workflows matching the names; GetWhereByNameSql uses the unqualified
        // Name column because no join is involved.
        AlfaSql sql = new AlfaSql("Workflow", "", "");
        sql.Where = "(AND State = '" + AlfaWorkflow.States.Finished.ToString() + "' " + GetWhereByNameSql(wfname, false) + ")";
        AlfaDataSet set = ms.GetDataSet(sql);
        i = 0;
        while (i < set.Count)
        {
          // Works in batches of at most 100 references, so each generated OR clause stays bounded.
          int istop = Math.Min(set.Count - i, 100);
          string where = "";
          // Builds a clause such as "(OR REFSTR = r1 REFSTR = r2)" for the batch.
          for (int j = i; j < i + istop; ++j)
          {
            if (where == "")
              where = "(OR";
            where += " REFSTR = " + set[j].Reference.ToSqlString();
          }
          if (where == "")
            break;
          where += ")";
          AlfaDeleteSql delSql = new AlfaDeleteSql("Workflow");
          delSql.Where = where;
          ms.ExecuteCommandSqlDirect(delSql, true);

          where = where.Replace("REFSTR = ", "Workflow CONTAINS");
          delSql = new AlfaDeleteSql("WorkflowStep");
          delSql.Where = where;
          ms.ExecuteCommandSqlDirect(delSql, true);

          delSql = new AlfaDeleteSql("WorkflowEventTable");
          delSql.Where = where;
          ms.ExecuteCommandSqlDirect(delSql, true);

          // delCount adds the batch size, not the number of rows the delete statements reported.
          delCount += istop;
          i += istop;
        }
      }
      catch (Exception e)
      {
        string msg = e.Message + "\r\n" + e.StackTrace;
        logWriter.WriteError(msg);
        Console.WriteLine(msg);
      }
      finally
      {
        logWriter.WriteInfo(
          string.Format(Tr.Translate("{0} workflows have been deleted."), delCount));
        logWriter.WriteInfo("END: Delete finished Worklows");
      }
    }

    /// <summary>
    /// Returns no filter for an empty string or any string starting with "*". Otherwise it returns,
    /// for "a,b", "(OR Workflow.Name = 'a' Workflow.Name = 'b' )", or the same with a bare Name
    /// column when bAddClass is false. Callers append it inside their own AND clause.
    /// </summary>
    private string GetWhereByNameSql(string workflows, bool bAddClass)
    {
      if (workflows == "" || workflows.IndexOf("*") == 0)
        return "";
      AlfaStrArray names = new AlfaStrArray(workflows, ',');
      string where = "(OR ";
      for (int i = 0; i < names.Count; i++)
        if (bAddClass)
          where += "Workflow.Name = '" + EscapeSqlValue(names[i]) + "' ";
        else
          where += "Name = '" + EscapeSqlValue(names[i]) + "' ";
      where += ")";
      return where;
    }

    /// <summary>
    /// Doubles each single quote so the value stays inside its quoted literal, for example "a'b"
    /// becomes "a''b"; null is returned as null.
    /// </summary>
    private static string EscapeSqlValue(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Clears Locker on the workflow whose ID equals the "releaselock" argument; with no logging or
    /// catch, any exception reaches the caller.
    /// </summary>
    public void ReleaseWorkflowLock(AlfaInterfaceArguments arguments)
    {
      string wfid = ((NameValueCollection)arguments.ResultArguments)["releaselock"];
      AlfaUpdateSql sql = new AlfaUpdateSql("Workflow");
      sql.Where = "ID = '" + EscapeSqlValue(wfid) + "'";
      sql.Update = "Locker = NULL";
      ms.ExecuteCommandSqlDirect(sql, true);
    }

    /// <summary>
    /// Same as ReleaseWorkflowLock, but for a workflow step identified by the "sreleaselock"
    /// argument.
    /// </summary>
    public void ReleaseWorkflowStepLock(AlfaInterfaceArguments arguments)
    {
      string wfid = ((NameValueCollection)arguments.ResultArguments)["sreleaselock"];
      AlfaUpdateSql sql = new AlfaUpdateSql("WorkflowStep");
      sql.Where = "ID = '" + EscapeSqlValue(wfid) + "'";
      sql.Update = "Locker = NULL";
      ms.ExecuteCommandSqlDirect(sql, true);
    }

    public void RescanResponsibility(AlfaInterfaceArguments arguments)
    {
      string wfname = ((NameValueCollection)arguments.ResultArguments)["rescanresponsibility"];
      logWriter.WriteInfo("BEGIN: Rescan Responsibility");
      try
      {
        AlfaStrArray sts = new AlfaStrArray(wfname, ',');
        if (sts.Count == 1 && sts[0].Equals("*"))
          sts.Clear();
        for (int i = 0; i < sts.Count; i++)
          if (!wm.DesignTimeTemplates.Contains(sts[i]))
            logWriter.WriteError(string.Format(Tr.Translate("Specified workflow template {0} does not exist."), sts[i]));

        AlfaSql sql = new AlfaSql("Workflow", "Name", "Name");
        // Selects running workflows, one row per workflow, filtered by the requested names.
        sql.Where = "(AND State LIKE '" + AlfaWorkflow.States.Running.ToString() + "'" + GetWhereByNameSql(wfname, false) + ")";
        AlfaDataSet set = ms.GetDataSet(sql);

        if (logWriter.IsVerboseMode)
        {
          string str = string.Format(Tr.Translate("{0} workflows have been found to be checked."), set.Count);
          logWriter.WriteInfo(str);
        }

        if (set.Count == 0)
          return;

        // Without a RescanMode argument the mode stays SkipDelegatedSteps. An unparsable value
        // throws, and the outer handler ends the run before any workflow is rescanned.
        WorkflowRescanModes rescanMode = WorkflowRescanModes.SkipDelegatedSteps;
        String sRescanMode = ((NameValueCollection)arguments.ResultArguments)["RescanMode"];
        if (sRescanMode != null && !Enum.TryParse(sRescanMode, out rescanMode))
          throw new Exception(Tr.Translate("Invalid parameter value: ") + sRescanMode);

        AlfaWorkflowManager.CollectEMails = true;
        AlfaWorkflowManager.CollectValidatedTemplates = true;
        int stepCount = 0;
        for (int i = 0; i < set.Count; i++)
          try
          {
            int count = 0;
            // The manager reports through count how many steps it rescanned, and that number is
            // summed into stepCount.
            ErrorState es = AlfaWorkflowManager.RescanCurrentStepsResponsibility(ms, set[i].Reference, ref count, rescanMode);
            if (es.IsError)
              logWriter.WriteError(es.Message);
            else if (logWriter.IsVerboseMode)
              logWriter.WriteInfo(es.Message);
            stepCount += count;
          }
          catch (Exception e)
          {
            logWriter.WriteError(e);
          }

        // The mail count is read before SendCollectedEMais, so the summary reflects what is about
        // to be sent.
        string strOut = 
          string.Format(Tr.Translate("{0} workflow steps have been rescanned"), stepCount) + ", " + 
          string.Format(Tr.Translate("{0} email notifications have been created."), AlfaWorkflowManager.CollectedEMails.Count);
        logWriter.WriteInfo(strOut);

        AlfaWorkflowManager.SendCollectedEMais(ms);
      }
      catch (Exception e)
      {
        string msg = e.Message + "\r\n" + e.StackTrace;
        logWriter.WriteError(msg);
        Console.WriteLine(msg);
      }
      finally
      {
        logWriter.WriteInfo("END: Rescan Responsibility");
      }
    }


  }
}
