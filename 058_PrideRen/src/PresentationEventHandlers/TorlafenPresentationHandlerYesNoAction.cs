/*
 * Runs a semantic action that may first need a Yes/No confirmation. At Start, a requested
 * confirmation with no queued next event turns the event into a modal question. The answer comes
 * back as Message_Close, and only "yes" runs the action. Running opens a transaction if there is
 * one and executes the action. It then either commits and rescans, or continues into an edit event
 * that the base editor handles. Every other event type goes straight to the base handler.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using ObdaLix;
using PrideRen.NextGen;
using MibeNor;
using MibeNor.Model.Response;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc;
using QuanoLix.Cryptography;

namespace PrideRen.PresentationEventHandlers
{
    public class AlfaPresentationHandlerYesNoAction : AlfaPresentationHandlerEdit
    {
        //-----------------------------------------------

        public AlfaPresentationHandlerYesNoAction(AlfaPresentationManager aMngr) :
            base(aMngr)
        {
        }

        //-----------------------------------------------

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;

            switch (e.Type)
            {
                case PresentationEventType.Start:
                    PreprocessEvent(e);

                    // Confirmation is asked only when the action wants it and no next event is
                    // queued; otherwise the action runs at once.
                    if (e.ActionInfo.ShowConfirmation && manager.NextEvent == null)
                    {
                        e.Type = PresentationEventType.Message_Show;
                        e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.YesNo);
                        SetModalEvent(e);
                        // For the Restore button, the manager prepares the follow-up restore event
                        // and this event stops here.
                        if (e.ActionInfo.Button.Name == "Restore")
                        {
                            manager.CreateNextEventRestore(e);
                            e.Stop = true;
                            return;
                        }
                    }
                    else
                    {
                        manager.NextEvent = null; // избегаем подтверждения при сохранении
                        SetModalEvent(e);
                        StartTransactionIfAny(e);
                        ExecuteSemanticAction(e);

                        // When no edit follows, the transaction is committed, the object is
                        // rescanned and the event is stopped. Otherwise an edit event is created
                        // and passed to the base handler.
                        if (!e.ActionInfo.IsNextOperationEdit())
                        {
                            EndTransaction(true);
                            SetNeedRescan(e);
                            RescanObject(e);
                            e.Stop = true; // push scan
                            return; // kill event
                        }

                        CreateEditEvent(e);
                        base.HandleEvent(e);
                    }

                    break;
                case PresentationEventType.Message_Close:
                    // The answer text decides whether the action runs; Arg carries that decision
                    // on the retyped event.
                    bool doOperation = _processableAnswers.Contains(e.Result);
                    e.Set(modalEvent, false);
                    e.Type = PresentationEventType.Message_Close;
                    e.Arg = doOperation;
                    // A yes answer follows the same execute, commit or edit path as an unconfirmed
                    // Start.
                    if (doOperation)
                    {
                        StartTransactionIfAny(e);
                        ExecuteSemanticAction(e);

                        if (!e.ActionInfo.IsNextOperationEdit())
                        {
                            EndTransaction(true);
                            SetNeedRescan(e);
                            e.Stop = true; // push scan
                            RescanObject(e);
                            return; // kill event
                        }

                        CreateEditEvent(e);
                        base.HandleEvent(e);
                        return;
                    }
                    else
                    {
                        //обработка clear PostOpp
                        ClearPostOperation(e);
                    }
                    // After a declined answer, no action runs and the event stops.
                    e.Stop = true;
                    break;
                default:
                    base.HandleEvent(e);
                    break;
            }
        }
        
        //-----------------------------------------------

        private static readonly HashSet<string> _processableAnswers = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
        {
            "yes",
        };
    }
}
