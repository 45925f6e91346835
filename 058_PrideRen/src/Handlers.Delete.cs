/*
 * Handles a delete action as a two-phase exchange. On Start it either runs the action at once or
 * shows a Yes/No question and stores the event as the modal event. The matching Message_Close then
 * runs the action or clears the pending operation, depending on the answer. While a question is on
 * screen, IsValidEvent turns away every event except Message_Close, so nothing else can slip in
 * between the two phases.
 */
using PrideRen.PresentationEventHandlers;
using System;

using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public class AlfaPresentationHandlerDelete : AlfaPresentationHandler
    {
        public AlfaPresentationHandlerDelete(AlfaPresentationManager aMngr)
            : base(aMngr, null)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;

            switch (e.Type)
            {
                case PresentationEventType.Start:
                    PreprocessEvent(e);

                    // For buttons with an enable check, EnableSemantcAction decides the path: if
                    // it throws ActionEnableException, that exception's message becomes the
                    // question; if it returns normally, the action runs immediately with no
                    // question.
                    if (e.ActionInfo.Button != null && e.ActionInfo.Button.EnableAction)
                    {
                        try
                        {
                            EnableSemantcAction(e);
                        }
                        catch (ActionEnableException ex)
                        {
                            // This break exits the switch, so the code below that runs the action
                            // at once is skipped. The answer comes back later as a Message_Close
                            // event.
                            e.ActionInfo.Message = ex.Message;
                            e.Type = PresentationEventType.Message_Show;
                            e.EventMessage = new EventMessage(ex.Message, MessageType.Question, MessageBoxButtons.YesNo);

                            SetModalEvent(e);
                            break;
                        }

                        // Type and Arg are set the same way a confirmed dialog would set them, so
                        // ExecuteSemanticAction sees the same input on this direct path as after a
                        // Yes.
                        e.Type = PresentationEventType.Message_Close;
                        e.Arg = true;

                        ExecuteSemanticAction(e);

                        RescanObject(e);

                        e.Stop = true;
                    }
                    else
                    {
                        // Without an enable check, a non-empty e.Message is the confirmation text.
                        // An empty or null message means the delete runs with no question asked.
                        if (!String.IsNullOrEmpty(e.Message))
                        {
                            e.Type = PresentationEventType.Message_Show;
                            e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.YesNo);
                            e.CreateNextEvent(PresentationEventType.Message_Close);
                            SetModalEvent(e);
                        }
                        else
                        {
                            e.Type = PresentationEventType.Message_Close;
                            e.Arg = true;

                            ExecuteSemanticAction(e);

                            RescanObject(e);

                            e.Stop = true;
                        }
                    }
                    break;

                case PresentationEventType.Message_Close:
                    // Arg must hold a bool here; it is the dialog answer, and true means Yes.
                    bool confirm = (bool)e.Arg;

                    // Set restores the event from the stored modal event, which can overwrite Arg.
                    // For that reason the answer is read first and written back afterwards.
                    e.Set(modalEvent, false);
                    e.Type = PresentationEventType.Message_Close;
                    e.Arg = confirm;

                    try
                    {
                        if (confirm)
                        {
                            ExecuteSemanticAction(e);
                            RescanObject(e);
                        }
                        else
                            ClearPostOperation(e);
                    }
                    catch (Exception ex)
                    {
                        // A failure is not rethrown. It is turned into a pending Message_Show
                        // event carrying the exception, and the current event is still stopped
                        // below.
                        e.PendingEvent = new PresentationEvent(e.Sender, PresentationEventType.Message_Show);
                        e.PendingEvent.EventMessage = new EventMessage(ex);
                    }
                    
                    e.Stop = true;
                    break;
            }
        }

        public override bool IsValidEvent(PresentationEvent ev)
        {
            // While the current event is showing a question, any event other than its
            // Message_Close is rejected before the base checks run.
            if (curEvent != null && curEvent.Type == PresentationEventType.Message_Show && ev.Type != PresentationEventType.Message_Close)
                return false;

            return base.IsValidEvent(ev);
        }
    }
}
