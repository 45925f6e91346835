using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public partial class AlfaPresentationAQLBuilder
    {
        /// <summary>
        /// Opens the dialog editor anEditorName (button aBtnName) for a builder command: the
        /// current event is kept as a pending event and stopped, so that the dialog opens first
        /// and the command goes on through the pending event when the dialog returns.
        /// </summary>
        private void CreateEditEvent(PresentationEvent ev, string aBtnName, string anEditorName)
        {
            ev.PendingEvent = new PresentationEvent(ev);
            ev.Stop = true;
            CreateEditEvent(ModelSource, ev.PendingEvent, aBtnName, anEditorName, true);
        }
    }
}
