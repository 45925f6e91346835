/*
 * Handles show-view presentation events. Start is preprocessed, retyped to ShowView_Show with
 * ShowView_Close queued as the next event, and the view is created. ShowView_Close stops the
 * chain, and other types go to the base handler.
 */
using PrideRen.PresentationEventHandlers;
using System;
using QuanoLix;
using ObdaLix;
namespace PrideRen
{
    public class AlfaPresentationHandlerShow : AlfaPresentationHandler
    {
        public AlfaPresentationHandlerShow(AlfaPresentationManager aMngr)
            : base(aMngr, null)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;
            e.CurrentObject = presObject;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    PreprocessEvent(e);
                    e.Type = PresentationEventType.ShowView_Show;
                    e.CreateNextEvent(PresentationEventType.ShowView_Close);
                    CreateShowView(e);
                    // Set again after CreateShowView, so the event holds presObject as left by
                    // view creation.
                    e.CurrentObject = presObject;
                    break;
                case PresentationEventType.ShowView_Close:
                    e.Stop = true;
                    break;
                default:
                    base.HandleEvent(e);
                    break;
            }
        }
    }
}
