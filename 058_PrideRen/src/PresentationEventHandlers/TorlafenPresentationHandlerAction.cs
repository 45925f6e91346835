/*
 * Handles action-button events. On Start it either shows a confirmation dialog or runs the action
 * at once. On Message_Close it runs the action only if the user confirmed. Running the action
 * means opening a transaction, executing the semantic action and then any configured class
 * operation. The flow then either ends the transaction and rescans the object, or builds an edit
 * event and passes it to the inherited edit handler. Async actions are finished by
 * AsyncOperation_Poll or AsyncOperation_Completed events through CompleteAsyncOperation. The modal
 * event stored at Start is restored by e.Set when the dialog closes, so Start must precede
 * Message_Close.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using Microsoft.Extensions.FileProviders;
using System;

namespace PrideRen.PresentationEventHandlers
{
    public class AlfaPresentationHandlerAction : AlfaPresentationHandlerEdit
    {
        public AlfaPresentationHandlerAction(AlfaPresentationManager aMngr) :
            base(aMngr)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    {
                        PreprocessEvent(e);
                        // The confirmation dialog appears only when the manager has no queued
                        // NextEvent. When one is queued, the action runs straight away and the
                        // else branch clears the queue.
                        if (e.ActionInfo.ShowConfirmation && manager.NextEvent == null)
                        {
                            // Runs before the dialog is built, so a confirm text supplied by the
                            // class operation can replace e.Message.
                            EvaluateClassOperationMessage(e);
                            e.Type = PresentationEventType.Message_Show;
                            e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.OKCancel,"")
                            {
                                ButtonNames = e.ActionInfo.Button.ButtonNames
                            };

                            if (!string.IsNullOrEmpty(e.ActionInfo.Button.PopupCpation))
                            {
                                e.EventMessage.Caption = e.ActionInfo.Button.PopupCpation;
                            }

                            // Stores this event as the modal event; the Message_Close case
                            // restores it with e.Set when the dialog closes.
                            SetModalEvent(e);
                            // For a Restore button the manager builds the follow-up event itself,
                            // and processing stops here instead of reaching the break.
                            if (e.ActionInfo.Button.Name == "Restore")
                            {
                                manager.CreateNextEventRestore(e);
                                e.Stop = true;
                                return;
                            }
                        }
                        else
                        {
                            // Clears the queued event that caused this branch to skip the
                            // confirmation.
                            manager.NextEvent = null;
                            SetModalEvent(e);
                            StartTransactionIfAny(e);
                            e.Tag = manager;
                            ExecuteSemanticAction(e);
                            ExecuteClassOperation(e);

                            // When no edit form follows the action, the transaction is ended here
                            // and the event stops.
                            if (!e.ActionInfo.IsNextOperationEdit())
                            {
                                EndTransaction(true, false);
                                // If the semantic action or class operation turned the event into
                                // an async start or poll, the rescan is left to
                                // CompleteAsyncOperation once the operation finishes.
                                if (e.Type != PresentationEventType.AsyncOperation_Start &&
                                    e.Type != PresentationEventType.AsyncOperation_Poll)
                                {
                                    SetNeedRescan(e);
                                    RescanObject(e);
                                }
                                e.Stop = true;
                                return;
                            }

                            // Otherwise an edit event is built and the inherited edit handler
                            // takes over; EndTransaction has not been called on this path.
                            CreateEditEvent(e);
                            base.HandleEvent(e);
                        }
                        break;
                    }

                case PresentationEventType.AsyncOperation_Completed:
                    {
                        // The async result is processed in its own transaction, which is ended
                        // before CompleteAsyncOperation rescans the object.
                        PreprocessEvent(e);
                        StartTransactionIfAny(e);
                        ExecuteSemanticAction(e);
                        EndTransaction(true, false);
                        CompleteAsyncOperation(e);
                    }
                    break;

                case PresentationEventType.AsyncOperation_Poll:
                    {
                        PreprocessEvent(e);
                        StartTransactionIfAny(e);
                        ExecuteSemanticAction(e);
                        EndTransaction(true, false);
                        // ExecuteSemanticAction may switch a poll to Completed. Only then is the
                        // operation finished; otherwise nothing more is done here.
                        if (e.Type == PresentationEventType.AsyncOperation_Completed)
                        {
                            CompleteAsyncOperation(e);
                        }
                    }
                    break;

                case PresentationEventType.Message_Close:
                    {
                        // Arg holds the dialog result as a bool. It is read before e.Set restores
                        // the stored modal event, and then Type and Arg are written back.
                        var confirmed = (bool)e.Arg;
                        e.Set(modalEvent, false);
                        e.Type = PresentationEventType.Message_Close;
                        e.Arg = confirmed;
                        if (confirmed)
                        {
                            StartTransactionIfAny(e);
                            e.Tag = manager;
                            ExecuteSemanticAction(e);
                            ExecuteClassOperation(e);
                            if (!e.ActionInfo.IsNextOperationEdit())
                            {
                                EndTransaction(true, false);
                                // Unlike the Start path, a confirmed close also rescans data
                                // quality and indicators for the base object.
                                RescanDataQualityAndIndicatorsForBaseObject();
                                SetNeedRescan(e);
                                e.Stop = true;
                                RescanObject(e);
                                return;
                            }
                            else
                            {
                                CreateEditEvent(e);
                                base.HandleEvent(e);
                            }
                        }
                        else
                        {
                            // Cancelled: the post operation is cleared and nothing is executed.
                            ClearPostOperation(e);
                            e.Stop = true;
                        }
                        break;
                    }

                default:
                    {
                        base.HandleEvent(e);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs the class operation attached to the action, if there is one. The base comes from
        /// presObject's base reference and the sources from ActionInfo.Tag. When the sender is a
        /// data set, a missing or empty source list falls back to its selection, and an empty base
        /// falls back to its base reference. A returned message turns the event into an OK info
        /// dialog. Otherwise a modeless operation with a view and a class name gets a temporary
        /// instance and sets NextOperation to Edit before the caller checks IsNextOperationEdit.
        /// </summary>
        private void ExecuteClassOperation(PresentationEvent e)
        {
            ClassOperation finalClassOpetation = e.ActionInfo.ClassOperation;
            if (finalClassOpetation != null)
            {

                var realBase = presObject?.BaseReference ?? AlfaReference.Empty;
                var sources = e.ActionInfo.Tag as AlfaRefArray;
                AlfaPresentationDataSet pds = e.Sender as AlfaPresentationDataSet;
                if (pds != null)
                {
                    if (sources == null || sources.Count == 0)
                    {
                        sources = pds.GetSelection();
                    }
                    if (realBase.IsEmpty)
                    {
                        realBase = pds.BaseReference;
                    }
                }
                var coep = new ClassOperationStartInfo(e.ActionInfo.ClassOperationOwner, finalClassOpetation)
                {
                    Base = realBase,
                    Sources = sources,
                    Instance = e.ActionInfo.Instance
                };
                e.ActionInfo.ClassOperationEndInfo = ms.Solution.ExecuteClassOperation(coep);
                if (e.ActionInfo.ClassOperationEndInfo.Message.IsDefined())
                {
                    e.EventMessage = new EventMessage(e.ActionInfo.ClassOperationEndInfo.Message, MessageType.Info, MessageBoxButtons.OK);
                    e.Type = PresentationEventType.Message_Show;
                }
                else
                {
                    if (e.ActionInfo.ClassOperation.View.IsDefined() && !string.IsNullOrWhiteSpace(e.ActionInfo.ClassName) && e.ActionInfo.ClassOperation.Type == ButtonOperation.Modeless)
                    {
                        AlfaClass myClass = ms.FindClassByName(e.ActionInfo.ClassName);
                        e.ActionInfo.Instance = ms.CreateTmpInstance(myClass);
                        e.ActionInfo.NextOperation = ButtonOperation.Edit;
                        e.ActionInfo.View = e.ActionInfo.ClassOperation.View;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves base and sources exactly as ExecuteClassOperation does, but only asks for the
        /// confirmation text. It replaces e.Message when a text is returned and leaves it unchanged
        /// otherwise.
        /// </summary>
        private void EvaluateClassOperationMessage(PresentationEvent e)
        {
            ClassOperation finalClassOpetation = e.ActionInfo.ClassOperation;
            if (finalClassOpetation != null)
            {

                var realBase = presObject?.BaseReference ?? AlfaReference.Empty;
                var sources = e.ActionInfo.Tag as AlfaRefArray;
                AlfaPresentationDataSet pds = e.Sender as AlfaPresentationDataSet;
                if (pds != null)
                {
                    if (sources == null || sources.Count == 0)
                    {
                        sources = pds.GetSelection();
                    }
                    if (realBase.IsEmpty)
                    {
                        realBase = pds.BaseReference;
                    }
                }
                var coep = new ClassOperationStartInfo(e.ActionInfo.ClassOperationOwner, finalClassOpetation)
                {
                    Base = realBase,
                    Sources = sources,
                    Instance = e.ActionInfo.Instance
                };
                (bool hasMessage, string message) = ms.Solution.EvaluateClassOperationConfirmMessage(coep);
                if (hasMessage)
                {
                    e.Message = message;
                }
            }
        }

        /// <summary>
        /// Shared ending for both async events: mark the event for rescan, rescan the object, then
        /// stop the event.
        /// </summary>
        private void CompleteAsyncOperation(PresentationEvent e)
        {
            SetNeedRescan(e);
            RescanObject(e);
            e.Stop = true;
        }
    }
}
