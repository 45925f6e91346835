using QuanoLix;

namespace PrideRen
    {
    public partial class AlfaPresentationPropertyGrid
        {
        /// <summary>
        /// Opens the dialog editor anEditorName for the property being edited: the current event
        /// is kept as a pending event and stopped, so that the editor opens first and the grid's
        /// work goes on through the pending event when the editor returns.
        /// </summary>
        public void CreateEditEvent(PresentationEvent ev, string aBtnName, string anEditorName, DefaultEditorType anEditorType = DefaultEditorType.Undefined, bool bOpenTransaction = true)
            {
            ev.PendingEvent = new PresentationEvent(ev);
            ev.Stop = true;
            CreateEditEvent(ms, ev.PendingEvent, aBtnName, anEditorName, bOpenTransaction, anEditorType);
            }
        }
    }
