/*
 * Handles a left-click action: on Start it runs the whole action in one pass, between
 * StartTransactionIfAny and EndTransaction(true), then rescans the object and stops the event; all
 * other event types go to the base handler.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen.PresentationEventHandlers
{
    /// <summary>
    /// Handler of button with left click action
    /// </summary>
    public class AlfaPresentationHandlerClick : AlfaPresentationHandler
    {
        public AlfaPresentationHandlerClick(AlfaPresentationManager aMngr) : base(aMngr)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;

            if (e.Type == PresentationEventType.Start)
            {
                StartTransactionIfAny(e);

                PreprocessEvent(e);

                ExecuteSemanticAction(e);

                EndTransaction(true);

                RescanObject(e);

                // Set last, after the rescan, so the event ends here.
                e.Stop = true;
            }
            else
            {
                base.HandleEvent(e);
            }
        }
    }
}
