using QuanoLix;
using AlfaCore;

namespace PrideRen.Expand
{
    public abstract partial class WebDesignerBase
    {
        /// <summary>
        /// Opens the editor anEditorName like CreateEditEvent(ev, aBtnName, anEditorName), in a
        /// transaction only when bOpenTransaction is set; the new temporary instance of the
        /// editor's view class is kept in tmpInstance.
        /// </summary>
        public void CreateEditEvent(PresentationEvent ev, string aBtnName, string anEditorName, bool bOpenTransaction)
        {
            ev.PendingEvent = new PresentationEvent(ev);
            ev.Stop = true;
            PresentationEvent editEvent = ev.PendingEvent;
            AlfaPresentationObject.CreateEditEvent(ms, editEvent, aBtnName, anEditorName, bOpenTransaction);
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
