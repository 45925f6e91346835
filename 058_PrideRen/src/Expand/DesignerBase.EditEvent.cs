using QuanoLix;
using AlfaCore;

namespace PrideRen.Expand
{
    public abstract partial class WebDesignerBase
    {
        /// <summary>
        /// The temporary instance that the editor opened by CreateEditEvent edits (e.g. the text
        /// of the clipboard editor); null when the editor's view names no class.
        /// </summary>
        protected AlfaInstance tmpInstance;

        /// <summary>
        /// Opens the editor anEditorName as ExpandDesigner and the property grid do: the current
        /// event is kept as a pending event and stopped, so the editor opens first and the command
        /// goes on when it returns. The editor edits a new temporary instance of its view's class,
        /// kept in tmpInstance (inferred from the callers, which fill and read it).
        /// </summary>
        public void CreateEditEvent(PresentationEvent ev, string aBtnName, string anEditorName)
        {
            ev.PendingEvent = new PresentationEvent(ev);
            ev.Stop = true;
            PresentationEvent editEvent = ev.PendingEvent;
            AlfaPresentationObject.CreateEditEvent(ms, editEvent, aBtnName, anEditorName, true);
            tmpInstance = null;
            AlfaViewDef viewDef = ms.ViewManager.GetEditViewDef(anEditorName);
            AlfaClass editClass = viewDef != null ? ms.FindClassByName(viewDef.ClassName) : null;
            if (editClass != null)
            {
                tmpInstance = ms.CreateTmpInstance(editClass);
                editEvent.ActionInfo.Instance = tmpInstance;
            }
        }
    }
}
