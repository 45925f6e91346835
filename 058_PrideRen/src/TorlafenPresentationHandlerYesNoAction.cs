/*
 * Runs an action that may first need a yes/no confirmation. On Start it either turns the event
 * into a question message and keeps it as the modal event, or runs the action at once. When the
 * message closes, only a "yes" answer runs the action. Running the action starts a transaction if
 * there is one and executes the semantic action. If no edit follows, it ends the transaction,
 * marks the object for rescan, rescans it and stops the event; otherwise it creates an edit event
 * for the base edit handler. Other event types go straight to the base handler.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class AlfaPresentationHandlerYesNoAction : AlfaPresentationHandlerEdit
    {
        /// <summary>
        /// The comparer ignores case, so "Yes" and "YES" count as accepted answers too.
        /// </summary>
        private static readonly HashSet<string> _processableAnswers = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) { "yes" };

        public AlfaPresentationHandlerYesNoAction(AlfaPresentationManager aMngr)
            : base(aMngr)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    PreprocessEvent(e);
                    // A question is asked only when the action wants confirmation and no follow-up
                    // event is queued on the manager. Otherwise the action runs directly and the
                    // queued event is cleared.
                    if (e.ActionInfo.ShowConfirmation && manager.NextEvent == null)
                    {
                        e.Type = PresentationEventType.Message_Show;
                        e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.YesNo);
                        SetModalEvent(e);
                        // For a button named "Restore", a restore event is queued and this event
                        // is stopped right after the question is set up.
                        if (e.ActionInfo.Button.Name == "Restore")
                        {
                            this.manager.CreateNextEventRestore(e);
                            e.Stop = true;
                        }
                    }
                    else
                    {
                        this.manager.NextEvent = null;
                        SetModalEvent(e);
                        StartTransactionIfAny(e);
                        ExecuteSemanticAction(e);
                        if (!e.ActionInfo.IsNextOperationEdit())
                        {
                            EndTransaction(true);
                            SetNeedRescan(e);
                            RescanObject(e);
                            e.Stop = true;
                        }
                        else
                        {
                            CreateEditEvent(e);
                            base.HandleEvent(e);
                        }
                    }
                    break;
                case PresentationEventType.Message_Close:
                    bool isProcessableAnswer = _processableAnswers.Contains(e.Result);
                    e.Set(modalEvent, false);
                    // Type is set again after e.Set(modalEvent, false), so the event still reads
                    // as Message_Close whatever that call changed. Arg tells later handlers
                    // whether the answer was accepted.
                    e.Type = PresentationEventType.Message_Close;
                    e.Arg = isProcessableAnswer;
                    if (isProcessableAnswer)
                    {
                        StartTransactionIfAny(e);
                        ExecuteSemanticAction(e);
                        if (!e.ActionInfo.IsNextOperationEdit())
                        {
                            EndTransaction(true);
                            SetNeedRescan(e);
                            e.Stop = true;
                            RescanObject(e);
                        }
                        else
                        {
                            CreateEditEvent(e);
                            base.HandleEvent(e);
                        }
                    }
                    else
                    {
                        // Any answer other than "yes" drops the pending post operation and stops
                        // the event without running the action.
                        ClearPostOperation(e);
                        e.Stop = true;
                    }
                    break;
                default:
                    base.HandleEvent(e);
                    break;
            }
        }
    }
}
