

/*
 * Drives a group edit session through presentation events. On Start the incoming event is
 * preprocessed, turned into an editor-show event with a chained Editor_Close event, and given the
 * group edit view's presentation object. On Editor_Close the event is stopped and the sender
 * rescans its object. All other event types go to the base handler. A private helper turns a group
 * editor's error state into an error message event.
 */
namespace PrideRen.PresentationEventHandlers
{
    /// <summary>
    /// Represents handler of page  events corresponding to editing objects 
    /// </summary>
    public class AlfaPresentationHandlerGroupEdit : AlfaPresentationHandler
    {
        #region Contructor
        /// <summary>
        /// Create instance of this facade <see cref="TorlafenPresentationHandlerGroupEdit"/>
        /// </summary>
        /// <param name="aMngr">Instance parent <see cref="TorlafenPresentationManager"/></param>
        public AlfaPresentationHandlerGroupEdit(AlfaPresentationManager aMngr) : base(aMngr)
        {
        }
        #endregion

        #region IPresentationEventHandler

        /// <summary>
        /// Handle of the edit events
        /// </summary>
        /// <param name="e">Event for handling <see cref="PresentationEvent"/></param>
        public override void HandleEvent(PresentationEvent e)
        {
            this.curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:

                    PreprocessEvent(e);
                    // The Start event itself is reused as the Editor_Show event rather than a new
                    // one, and an Editor_Close event is chained after it for the second case to
                    // handle.
                    e.Type = PresentationEventType.Editor_Show;
                    e.CreateNextEvent(PresentationEventType.Editor_Close);
                    CreateGroupEditView(e);
                    e.CurrentObject = this.presObject;
                    break;

                case PresentationEventType.Editor_Close:

                    // Stop ends this event's handling.
                    e.Stop = true;
                    e.Sender.RescanObject();
                    break;

                default:
                    base.HandleEvent(e);
                    break;
            }
        }

        #endregion

        #region Service Function

        private void CreateErrorEvent(AlfaPresentationGroupEditor aGroupEditor, PresentationEvent e)
        {
            e.Type = PresentationEventType.Message_Show;
            // Carries the editor's error message as an error message with only an OK button.
            e.EventMessage = new EventMessage(aGroupEditor.ErrorState.Message, MessageType.Error, QuanoLix.MessageBoxButtons.OK, "");
            // Clears the selection and then selects only the reference being edited.
            aGroupEditor.DataSet.ClearSelect();
            aGroupEditor.DataSet.Select(aGroupEditor.CurrentEditReference, true);
            // Resets the error state once the message has been built from it.
            aGroupEditor.ClearErrorState();
        }
        #endregion
    }
}
