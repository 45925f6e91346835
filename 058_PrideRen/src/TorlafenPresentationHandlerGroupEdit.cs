/*
 * Handles group-editor presentation events. A Start event is preprocessed, retyped to Editor_Show
 * with Editor_Close queued after it, and the group edit view is built and attached as the event's
 * current object. Editor_Close ends the chain and has the sender rescan its object; any other type
 * goes to the base handler.
 */
using PrideRen.PresentationEventHandlers;
using QuanoLix;
using AlfaCore;
using System;
using ObdaLix;

namespace PrideRen
{
    public class AlfaPresentationHandlerGroupEdit : AlfaPresentationHandler
    {
        public AlfaPresentationHandlerGroupEdit(AlfaPresentationManager aMngr)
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
                    e.Type = PresentationEventType.Editor_Show;
                    e.CreateNextEvent(PresentationEventType.Editor_Close);
                    CreateGroupEditView(e);
                    // Set after CreateGroupEditView, so the event carries presObject as it stands
                    // once the view exists.
                    e.CurrentObject = presObject;

                    break;

                case PresentationEventType.Editor_Close:
                    e.Stop = true;
                    e.Sender.RescanObject();
                    break;

                default:
                    base.HandleEvent(e);
                    break;
            }
        }

        /// <summary>
        /// Turns the event into an error message from the editor's error state, reselects only the
        /// reference being edited, then clears that state.
        /// </summary>
        private void CreateErrorEvent(AlfaPresentationGroupEditor aGroupEditor, PresentationEvent e)
        {
            e.Type = PresentationEventType.Message_Show;
            e.EventMessage = new EventMessage(aGroupEditor.ErrorState.Message, MessageType.Error);
            aGroupEditor.DataSet.ClearSelect();
            aGroupEditor.DataSet.Select(aGroupEditor.CurrentEditReference, true);
            aGroupEditor.ClearErrorState();
        }
    }
}
