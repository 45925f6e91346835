/*
 * Drives the client-side waiting for long-running operations. HandleAsyncOperationResponse
 * branches on the event type. Start shows a modal wait form, Poll adds a script that keeps the
 * client waiting, and Completed ends the wait and forwards any pending event. Start and Poll
 * switch off GUI rescans, while Completed requests one. The interval before the next poll comes
 * from the sender, with a five-second default.
 */
using System;
using QuanoLix;
using AlfaCore;
using TelbeVo;
using PrideRen;

namespace SolnoLor.Common
{
    public class AsyncOperationsManager
    {
        #region static members
        /// <summary>
        /// This value is used when the sender is not an AlfaPresentationObject or reports a zero
        /// wait time.
        /// </summary>
        private static System.TimeSpan defaultWaitTimeout = System.TimeSpan.FromSeconds(5);
        #endregion // static members

        #region public interface

        public static void HandleAsyncOperationResponse(PresentationEvent ev, ContentProvider anOwner)
        {
            // The client variable name is only used by the Poll and Completed scripts.
            var variableName = ev.XmlAttributes["js_var_name"];
            switch (ev.Type)
            {
                case PresentationEventType.AsyncOperation_Start:
                    
                    System.TimeSpan nextWaitTime = GetNextWaitTime(ev.Sender);
                    
                    // The wait form shows the event message and is tied to the sender id, so later
                    // polls refer to the same operation.
                    var acwf = new TelbeVo.WaitCompletionForm(anOwner, ev.Message, ev.SenderId, nextWaitTime);
                    acwf.CreateContent(true);

                    // ResetNeedRescan runs after the dialog is shown, so showing the wait form
                    // does not trigger a GUI rescan of this event.
                    TelbeVo.ModalDialogForm.ShowDialog(anOwner, acwf);
                    ResetNeedRescan(ev);
                    break;
                case PresentationEventType.AsyncOperation_Poll:
                    
                    var waitTime = GetNextWaitTime(ev.Sender);
                    TelbeVo.WaitCompletionForm.AddContinueWaitScript(anOwner, variableName, waitTime);
                    ResetNeedRescan(ev);
                    break;
                case PresentationEventType.AsyncOperation_Completed:
                    TelbeVo.WaitCompletionForm.AddEndWaitScript(anOwner, variableName);
                    // The pending event is handed to the presentation manager so that it is
                    // processed once waiting has ended.
                    if (ev.PendingEvent != null)
                    {
                        anOwner.PresentationManager.PendingEvent = ev.PendingEvent;
                    }
                    ev.NeedRescan = true;
                    break;
                // Other event types are ignored and leave NeedRescan untouched.
                default:
                    break;
            } // switch (ev.Type)
        }

        #endregion // public interface

        #region private stuff

        /// <summary>
        /// Clears the event's rescan flag and both rescan flags on its action info, if present.
        /// </summary>
        static private void ResetNeedRescan(PresentationEvent ev)
        {
            ev.NeedRescan = false;
            if(ev.ActionInfo != null)
                ev.ActionInfo.RescanGUIAfterExecution = ev.ActionInfo.RescanAfterExecution = false;
        }

        static private System.TimeSpan GetNextWaitTime(IPresentationObject aSender)
        {
            System.TimeSpan waitTime = defaultWaitTimeout;
            var po = aSender as AlfaPresentationObject;
            if (po != null)
            {
                waitTime = po.GetAsyncOperationWaitTime();
                // A zero time from the object counts as "not set" and is replaced by the default.
                if (waitTime == System.TimeSpan.Zero)
                    waitTime = defaultWaitTimeout;
            }
            return waitTime;
        }
        #endregion // private stuff
    }
}
