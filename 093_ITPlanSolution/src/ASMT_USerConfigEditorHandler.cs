/*
 * Loads the current user's assignment options into three view controls when the editor opens, then
 * parses, range-checks and saves them when the view is confirmed. OnEnterView must run first,
 * because it creates the manager and the options object that OnExitView changes and writes back.
 * Any control missing from the view is skipped in both directions, and every error is reported
 * through the view's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass ("EditorHandler")]
  public class ASMT_USerConfigEditorHandler: AlfaExecutable
  {
    /// <summary>
    /// Created in OnEnterView and reused by OnExitView to write the options back.
    /// </summary>
    private AssignmentUserConfigManager manager;

    /// <summary>
    /// Options read in OnEnterView; OnExitView changes them in place before the single write.
    /// </summary>
    private AssignmentUserOptions uao;

    public ASMT_USerConfigEditorHandler ()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView (IAlfaView aView)
    {
      try
      {
        manager = new AssignmentUserConfigManager (Cntx);
        uao = manager.GetAssignmentOptions ();

        IAlfaControl ctrl = aView.FindControl ("ReminderPeriod");
        if (ctrl != null)
          ctrl.Data = uao.ReminderPeriod.ToString ();

        ctrl = aView.FindControl ("SentHighlightingPeriod");
        if (ctrl != null)
          ctrl.Data = uao.SentHighlightingPeriod.ToString ();

        ctrl = aView.FindControl ("ReminderNotifications");
        if (ctrl != null)
        {
          // The checkbox carries its value as the string "True" or "False", so it is reset to
          // "False" first and raised only when the option is set.
          ctrl.Data = "False";
          if (uao.ReminderNotifications)
            ctrl.Data = "True";
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public virtual void OnExitView (IAlfaView aView, bool bRes)
    {
      // A false bRes means the view was cancelled, so nothing is parsed or saved.
      if (bRes)
      {
        try
        {
          IAlfaControl ctrl = aView.FindControl ("ReminderPeriod");
          if (ctrl != null)
          {
            try
            {
              // Int32.Parse throws on empty text, non-digits and values outside the Int32 range;
              // every such failure is replaced by one translated message.
              int period = Int32.Parse (ctrl.Data);
              uao.ReminderPeriod = period;
            }
            catch
            {
              throw new AlfaSolutionException (SolTr.Translate ("The value you have specified could not be interpreted.") + "\r\n" + SolTr.Translate ("Enter an integer."));
            }

            try
            {
              // The date is discarded; AddDays throws ArgumentOutOfRangeException when today plus
              // the period falls outside the DateTime range (for example a period of 5000000
              // days). The option already holds the new value, but the write at the end is
              // skipped.
              System.DateTime d = System.DateTime.Today.AddDays (uao.ReminderPeriod);
            }
            catch (Exception ex)
            {
              throw new AlfaSolutionException (SolTr.Translate ("The value you have specified could not be interpreted.") + "\r\n" + SolTr.Translate ("Enter an appropriate integer.") + "\r\n(" + ex.Message + ")");
            }

          }

          ctrl = aView.FindControl ("SentHighlightingPeriod");
          if (ctrl != null)
          {
            try
            {
              int period = Int32.Parse (ctrl.Data);
              uao.SentHighlightingPeriod = period;
            }
            catch
            {
              throw new AlfaSolutionException (SolTr.Translate ("The value you have specified could not be interpreted.") + "\r\n" + SolTr.Translate ("Enter an integer."));
            }

            try
            {
              System.DateTime d = System.DateTime.Today.AddDays (uao.SentHighlightingPeriod);
            }
            catch (Exception ex)
            {
              throw new AlfaSolutionException (SolTr.Translate ("The value you have specified could not be interpreted.") + "\r\n" + SolTr.Translate ("Enter an appropriate integer.") + "\r\n(" + ex.Message + ")");
            }

          }

          ctrl = aView.FindControl ("ReminderNotifications");
          if (ctrl != null)
          {
            // Any control text other than exactly "True" turns the option off.
            uao.ReminderNotifications = false;
            if (ctrl.Data == "True")
              uao.ReminderNotifications = true;
          }

          // Reached only when every present control parsed and range-checked without an exception.
          manager.WriteAssignmentOptions (uao);
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set (ex, AppError.Error);
        }
      }
    }

  }
}
