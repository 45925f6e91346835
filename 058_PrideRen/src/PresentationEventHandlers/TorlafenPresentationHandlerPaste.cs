/*
 * Handles a paste action as a two-step event flow. On Start, the handler checks the sender's
 * clipboard and preprocesses the event. It then either asks for confirmation through a modal
 * Yes/No message or runs the semantic action at once. When confirmation is asked, Message_Close
 * carries the answer and resumes from the saved modal event. Both paths run the action after
 * StartTransactionIfAny. If no edit step follows, the transaction is ended, indicators are
 * rescanned as configured and the event stops. Otherwise an edit event is built and handed to the
 * edit handler base class.
 */
namespace PrideRen.PresentationEventHandlers
{
    using QuanoLix;
    using MibeNor;
    using System;

    /// <summary>
    /// Derives from the edit handler so that a paste whose next operation is an edit can continue
    /// through base.HandleEvent with the event prepared by CreateEditEvent.
    /// </summary>
    public class AlfaPresentationHandlerPaste : AlfaPresentationHandlerEdit
    {
        public AlfaPresentationHandlerPaste(AlfaPresentationManager aMngr) : base(aMngr)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            this.curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    {
                        // An empty clipboard stops the event before any preprocessing, so no modal
                        // event or transaction is created.
                        if (((AlfaPresentationObject)e.Sender).Clipboard.Count == 0)
                        {
                            e.Stop = true;
                            return;
                        }

                        // The sub-type is set to Paste before PreprocessEvent runs, so
                        // preprocessing already receives it.
                        e.SubType = ButtonOperation.Paste;
                        this.PreprocessEvent(e);
                        // Confirmation is asked only when no follow-up event is queued on the
                        // manager. The event becomes a Yes/No question, is saved as the modal
                        // event, and processing resumes in the Message_Close case.
                        if (e.ActionInfo.ShowConfirmation && manager.NextEvent == null)
                        {
                            e.Type = PresentationEventType.Message_Show;
                            e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.YesNo);
                            this.SetModalEvent(e);
                            return;
                        }

                        // A failed enable check is not a hard stop. Its exception message is shown
                        // as a Yes/No question, so a Yes answer in Message_Close still runs the
                        // action.
                        if (e.ActionInfo.Button != null && e.ActionInfo.Button.EnableAction)
                        {
                            try
                            {
                                this.EnableSemantcAction(e);
                            }
                            catch (ActionEnableException ex)
                            {
                                e.ActionInfo.Message = ex.Message;
                                e.Type = PresentationEventType.Message_Show;
                                e.EventMessage = new EventMessage(ex.Message, MessageType.Question, MessageBoxButtons.YesNo);
                                this.SetModalEvent(e);
                                break;
                            }
                        }

                        manager.NextEvent = null;
                        this.SetModalEvent(e);
                        // The transaction is started before the semantic action so that
                        // EndTransaction(true, false) below can close it once the action has run.
                        this.StartTransactionIfAny(e);
                        this.ExecuteSemanticAction(e);
                        // When the next operation is not an edit, the paste finishes here.
                        // Otherwise the transaction stays open and the edit flow takes over.
                        if (!e.ActionInfo.IsNextOperationEdit())
                        {
                            this.EndTransaction(true, false);
                            // Indicator and data quality rescans use the object list from the
                            // action info, and touch the sender only when it is an
                            // AlfaPresentationObject.
                            if (e.ActionInfo.RescanIndicators)
                            {
                                var refArray = e.ActionInfo.RescanIndicatorsForObjects;
                                if (refArray != null)
                                {
                                    var selObj = e.Sender as AlfaPresentationObject;
                                    if (selObj != null)
                                    {
                                        selObj.RescanIndicatorsFlexBaseObject(refArray);
                                        selObj.RescanDataQualityRulesBaseObject(refArray);
                                    }
                                }

                                // This runs whenever RescanIndicators is set, even when the object
                                // list is null or the sender is not a TorlafenPresentationObject.
                                AlfaCore.EvaluationManager.GenerateRescanIndicatorsFlexForObjects(ms.Context, e.ActionInfo.RescanIndicatorsForObjects);
                            }

                            this.SetNeedRescan(e);
                            this.RescanObject(e);
                            e.Stop = true;
                            return;
                        }
                        // CreateEditEvent prepares the event for the edit step, and the base edit
                        // handler then processes it.
                        this.CreateEditEvent(e);
                        base.HandleEvent(e);
                        return;
                    }

            case PresentationEventType.Message_Close:
                {
                    // The answer is read before e.Set(modalEvent, false) and written back
                    // afterwards together with the type, so it survives the restore of the saved
                    // modal event.
                    bool bRes = (bool)e.Arg;
                    e.Set(modalEvent, false);
                    e.Type = PresentationEventType.Message_Close;
                    e.Arg = bRes;
                    // Yes repeats the transaction, action and rescan steps of the Start case. No
                    // only clears the post operation and stops the event.
                    if (bRes)
                    {
                        this.StartTransactionIfAny(e);
                        this.ExecuteSemanticAction(e);
                        if (!e.ActionInfo.IsNextOperationEdit())
                        {
                            this.EndTransaction(true, false);
                            if (e.ActionInfo.RescanIndicators)
                            {
                                var refArray = e.ActionInfo.RescanIndicatorsForObjects;
                                if (refArray != null)
                                {
                                    var selObj = e.Sender as AlfaPresentationObject;
                                    if (selObj != null)
                                    {
                                        selObj.RescanIndicatorsFlexBaseObject(refArray);
                                        selObj.RescanDataQualityRulesBaseObject(refArray);
                                    }
                                }
                                AlfaCore.EvaluationManager.GenerateRescanIndicatorsFlexForObjects(ms.Context, e.ActionInfo.RescanIndicatorsForObjects);
                            }

                            this.SetNeedRescan(e);
                            e.Stop = true;
                            this.RescanObject(e);
                            return;
                        }
                        this.CreateEditEvent(e);
                        base.HandleEvent(e);
                        return;
                    }
                    this.ClearPostOperation(e);
                    e.Stop = true;
                    return;
                }
            // Any other event type is left to the edit handler base.
            default:
                {
                    base.HandleEvent(e);
                    break;
                }
            }
        }
    }
}
