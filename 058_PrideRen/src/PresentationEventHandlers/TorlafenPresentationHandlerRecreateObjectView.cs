/*
 * Rebuilds a view's object view when a Start presentation event arrives, using the view name from
 * the event's action info, and records that name in the view's creation info; other event types go
 * to the base handler.
 */
using MibeNor;

namespace PrideRen.PresentationEventHandlers
{
   public class AlfaPresentationHandlerRecreateObjectView : AlfaPresentationHandler
   {
      public AlfaPresentationHandlerRecreateObjectView(AlfaPresentationManager aMngr) : base(aMngr, null)
      {
      }

      public override void HandleEvent(PresentationEvent e)
      {
         curEvent = e;
         if (e.Type == PresentationEventType.Start)
         {
            AlfaView myView = null;
            // The view comes from the sender itself or from a presentation object's View.
            if (e.Sender is AlfaPresentationObject)
               myView = ((AlfaPresentationObject) e.Sender).View;
            else if (e.Sender is AlfaView)
               myView = (AlfaView) e.Sender;
            if (myView != null && myView.ObjectView != null)
            {
               myView.RecreateObjectView(e.ActionInfo.View);
               myView.CreationInfo.ViewName = e.ActionInfo.View;
               e.NeedRescan = true;
            }
            // The event is stopped even when no view was rebuilt, so the base handler never sees a
            // Start event.
            e.Stop = true;
            return;
         }
         base.HandleEvent(e);
      }
   }
}
